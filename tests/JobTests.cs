/*
 * Each test passes Play a list of steps: strings are player commands, split at newlines, and
 * Action delegates run between commands in the order they appear. Steps serves those commands to
 * Player.Run one ReadLine at a time, while Console output is captured for the run and Screens cuts
 * it into one piece per show. Every Play in a test points persistentDataPath at the same random
 * temp folder, so a later Play in the same test acts as a restart that sees what earlier ones
 * saved. Console.SetOut and Application.persistentDataPath are process-wide, which is why parallel
 * test runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the menus, each driving the player's commands from a fresh
// persistentDataPath, then the rules those jobs rest on.
public class JobTests : IDisposable
{
	// The first start: the brightness screen, applied, leads to the main menu.
	const string First = "wait 2\nclick ApplyGamma";

	/// <summary>
	/// The folder is only named here, not created; xUnit builds a new instance for each test, so
	/// each test gets its own path.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	/// <summary>
	/// The existence check covers tests whose runs never write anything to the folder.
	/// </summary>
	public void Dispose() { if (Directory.Exists(data)) Directory.Delete(data, true); }

	// Runs the player on commands and, between them, the test's own calls; gives what it printed.
	string Play(params object[] steps)
	{
		// This is set again before every run, so a second Play in the same test reads what the
		// first one saved.
		Application.persistentDataPath = data;
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		// The finally block puts the real console back even when Player.Run throws, or when an
		// assertion inside an Action step fails.
		Console.SetOut(output);
		// Only strings are split, so First becomes the two lines "wait 2" and "click ApplyGamma",
		// while each Action stays a single element of the queue.
		try { Player.Run(new Steps(steps.SelectMany(s => s is string c ? c.Split('\n') : new[] { s }))); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	class Steps : TextReader
	{
		readonly Queue<object> steps;
		public Steps(IEnumerable<object> s) { steps = new Queue<object>(s); }
		public override string ReadLine()
		{
			// Queued actions run only when the player asks for its next line, so each runs after
			// the command before it has finished. Several actions in a row all run before the next
			// command, and actions at the end run before null signals the end of input.
			while (steps.Count > 0)
			{
				object s = steps.Dequeue();
				if (s is Action call) call(); else return (string)s;
			}
			return null;
		}
	}

	// What each show printed, with the lines that followed it.
	static string[] Screens(string output) { return Regex.Split(output, @"(?m)^(?=scene \w+, time scale)").Skip(1).ToArray(); }

	/// <summary>
	/// The name leads to a Button below that object and then to the Text below the button; when
	/// called after Play returns, it reads whatever scene the run left behind.
	/// </summary>
	static string Label(string name) { return GameObject.Find(name).GetComponentInChildren<Button>().GetComponentInChildren<Text>().text; }

	static MenuManager Menu() { return GameObject.Find("MenuManager").GetComponent<MenuManager>(); }

	// Opens the tab on a first start and clicks the button n times, noting its label after each click.
	static object[] Clicks(List<string> labels, string tab, string button, int n)
	{
		// Repeat yields the same two-element array n times, and SelectMany flattens it to click,
		// note, click, note; labels collects across calls in call order.
		return new object[] { First, "click Options", "click " + tab }
			.Concat(Enumerable.Repeat(new object[] { "click " + button, (Action)(() => labels.Add(Label(button))) }, n).SelectMany(c => c)).ToArray();
	}

	[Fact]
	public void StartUpShowsBrightnessOnlyOnTheFirstRun()
	{
		// On the first run the brightness screen appears in the Init scene between 1.9 and 2.1
		// seconds and is still there 5 seconds later; once applied, a second run on the same
		// folder goes straight to MainMenu.
		string[] first = Screens(Play("wait 1.9", "show", "wait 0.2", "show", "wait 5", "show", "click ApplyGamma", "show"));
		Assert.DoesNotContain("ApplyGamma", first[0]);
		Assert.Contains("[ApplyGamma]", first[1]);
		Assert.StartsWith("scene Init", first[2]);
		Assert.StartsWith("scene MainMenu", first[3]);
		string[] later = Screens(Play("wait 1.9", "show", "wait 0.2", "show"));
		Assert.StartsWith("scene Init", later[0]);
		Assert.StartsWith("scene MainMenu", later[1]);
		Assert.DoesNotContain("ApplyGamma", later[1]);
	}

	[Fact]
	public void BrightnessSetsGammaAtOnceAndApplySavesIt()
	{
		// A gamma of 1.5 reaches GammaCamera before anything is applied; Cancel returns to
		// OptionsPage, and only the later 1.2 that was applied survives the restart.
		string[] s = Screens(Play(First, "click Options", "click Brightness", "slide Gamma 1.5", "show", "click CancelGamma", "show",
			"click Brightness", "slide Gamma 1.2", "click ApplyGamma"));
		Assert.Contains("camera GammaCamera gamma 1.5", s[0]);
		Assert.DoesNotContain("OptionsPage", s[0]);
		Assert.Contains("OptionsPage", s[1]);
		Assert.DoesNotContain("GammaCorrection", s[1]);
		Assert.Contains("Gamma: 1.2", Screens(Play("wait 2.1", "click Options", "click Brightness", "show"))[0]);
	}

	[Fact]
	public void CamerasDrawWithTheGammaInRangeOnly()
	{
		// The applied 1.4 reaches MainCamera in the game, while sliding to 3 leaves both cameras
		// drawing at 1.
		string[] s = Screens(Play("wait 2", "slide Gamma 1.4", "click ApplyGamma", "click NewGame", "wait 0.1", "show",
			"key Escape", "click Options", "click Brightness", "slide Gamma 3", "show"));
		Assert.Contains("camera MainCamera gamma 1.4\n", s[0]);
		Assert.Contains("camera GammaCamera gamma 1\n", s[1]);
		Assert.Contains("camera MainCamera gamma 1\n", s[1]);
	}

	[Fact]
	public void MenuBarStartsAndExits()
	{
		Assert.Contains("scene MainMenu", Play("click Start"));
		Assert.EndsWith("quit\n", Play("click Exit"));
	}

	[Fact]
	public void MainMenuOpensOnItsPageAndStartsANewGame()
	{
		// Continue is disabled because no game has been saved yet, so the player refuses the click
		// and prints that refusal instead.
		string[] s = Screens(Play(First, "show", "click Continue", "click NewGame", "show"));
		Assert.Contains("MainPage", s[0]);
		Assert.Contains("[Continue] (disabled)", s[0]);
		Assert.Contains("no button to click: Continue", s[0]);
		Assert.StartsWith("scene Game", s[1]);
	}

	[Fact]
	public void PauseMenuStopsTimeAndFreesTheCursorUntilClosed()
	{
		// The Action locks the cursor the way gameplay would. A first Escape pauses and frees it,
		// a second restores the first screen exactly, and Resume does the same as that second
		// Escape.
		string[] s = Screens(Play(First, "click NewGame", "wait 0.1", (Action)(() => { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }),
			"show", "key Escape", "show", "key Escape", "show", "key Escape", "click Resume", "show"));
		Assert.Contains("time scale 1, cursor Locked hidden", s[0]);
		Assert.Contains("HUD", s[0]);
		Assert.Contains("time scale 0, cursor None visible", s[1]);
		Assert.DoesNotContain("HUD", s[1]);
		Assert.Contains("[Resume]", s[1]);
		Assert.Equal(s[0], s[2]);
		Assert.Equal(s[0], s[3]);
	}

	[Fact]
	public void PagesStackTabsReplaceAndUnappliedChangesAskFirst()
	{
		// Apply stays disabled until something changes. Back with unapplied changes shows
		// RemindApply over OptionsPage, and both Apply and Discard then go on to MainPage. The
		// discarded second Difficulty click leaves the stored 2 in place.
		string[] s = Screens(Play(First, "click Options", "click Gameplay", "click Graphics", "show", "click Gameplay", "click Difficulty", "show",
			"click Back", "show", "click Apply", "show", "click Options", "click Gameplay", "click Difficulty", "key Escape", "click Discard", "show"));
		Assert.Contains("GraphicsTab", s[0]);
		Assert.DoesNotContain("GameplayTab", s[0]);
		Assert.Contains("[ApplyGraphics] (disabled)", s[0]);
		Assert.Contains("[ApplyGameplay]\n", s[1]);
		Assert.Contains("RemindApply", s[2]);
		Assert.Contains("OptionsPage", s[2]);
		Assert.Contains("MainPage", s[3]);
		Assert.DoesNotContain("OptionsPage", s[3]);
		Assert.Contains("MainPage", s[4]);
		Assert.Equal(2, PlayerPrefs.GetInt("difficulty"));
	}

	[Fact]
	public void GameplaySettingsCycleAndSurviveARestart()
	{
		List<string> labels = new List<string>();
		// Six clicks wrap a cycle of five labels back to Calvary, and Hints is toggled off from
		// its default of on.
		Play(Clicks(labels, "Gameplay", "Difficulty", 6).Concat(new object[] { "toggle Hints", "click ApplyGameplay" }).ToArray());
		Assert.Equal("Calvary Suicide Nightmare Nap Adventure Calvary", string.Join(" ", labels));
		string s = Screens(Play("wait 2.1", "click Options", "click Gameplay", "show"))[0];
		Assert.Contains("[Calvary]", s);
		Assert.Contains("Hints: off", s);
		Assert.Contains("Subtitles: on", s);
	}

	[Fact]
	public void GraphicsApplyToTheEngineAndKeptOnesSurviveARestart()
	{
		string[] s = Screens(Play(First, "click Options", "click Graphics", "click Resolution", "toggle FullScreen", "click Quality", "toggle VSync",
			"click AntiAliasing", "click Anisotropic", "slide AnisotropicLevel 4", "click TextureLimit", "click ApplyGraphics", "show", "click Keep", "wait 11", "show"));
		// These are the values the player reports to the engine after the clicks above; Keep stops
		// the 10-second countdown, so 11 seconds later nothing has reverted.
		string applied = "display 800x600 windowed, quality 4, vsync 0, antialiasing 2, anisotropic ForceEnable level 4, texture limit 1";
		Assert.Contains(applied, s[0]);
		Assert.Contains("Reverting Settings in 10...", s[0]);
		Assert.Contains(applied, s[1]);
		Assert.DoesNotContain("Reverting", s[1]);
		string restarted = Screens(Play("wait 2.1", "click Options", "click Graphics", "show"))[0];
		Assert.Contains("[800x600]", restarted);
		Assert.Contains("[Half]", restarted);
	}

	[Fact]
	public void ControlsListRowsAndBindAKeyThatSurvivesARestart()
	{
		float[] ys = null;
		// The row positions are read while the Controls tab is open; they are 40 apart, running
		// from 100 down to -100.
		string[] s = Screens(Play(First, "click Options", "click Controls",
			(Action)(() => ys = new[] { "Forward", "Backward", "Left", "Right", "Jump", "Use" }.Select(r => GameObject.Find(r).transform.localPosition.y).ToArray()),
			"click Controls", "toggle InverseMouseY", "show", "click Jump", "show", "key W", "slide MouseSensitivity 5", "click ApplyControls"));
		Assert.Equal(new float[] { 100, 60, 20, -20, -60, -100 }, ys);
		Assert.Contains("[ApplyControls]\n", s[0]);
		Assert.Contains("Press any key to bind it with 'Jump'", s[1]);
		string restarted = Screens(Play("wait 2.1", "click Options", "click Controls", "show"))[0];
		Assert.Equal("W", Label("Jump"));
		Assert.Equal("Unassigned", Label("Forward"));
		Assert.Contains("MouseSensitivity: 5", restarted);
		Assert.Contains("1.5", restarted);
	}

	[Fact]
	public void QuitAsksFirstButNotInThePauseMenu()
	{
		// The third show never prints because Yes ends the run, which leaves two screens for three
		// shows.
		string output = Play(First, "click Quit", "show", "click No", "show", "click Quit", "click Yes", "show");
		string[] s = Screens(output);
		Assert.Equal(2, s.Length);
		Assert.Contains("[Yes]", s[0]);
		Assert.DoesNotContain("[Yes]", s[1]);
		Assert.EndsWith("quit\n", output);
		// From the pause menu, Quit ends the run without the Yes or No question.
		Assert.EndsWith("quit\n", Play("wait 2.1", "click NewGame", "key Escape", "click Quit"));
	}

	[Fact]
	public void BackToTheMainMenuStaysLeavesOrSavesFirst()
	{
		// Stay keeps the game paused at time scale 0. Leave clears the pause, restores time scale
		// 1 and the cursor, and leaves Continue disabled; only SaveAndLeave enables Continue,
		// which reopens Game.
		string[] s = Screens(Play(First, "click NewGame", "key Escape", "click MainMenu", "show", "click Stay", "show", "click MainMenu", "click Leave", "show", (Action)(() => Assert.False(GameSettings.paused)),
			"click NewGame", "key Escape", "click MainMenu", "click SaveAndLeave", "show", "click Continue", "show"));
		Assert.Contains("[SaveAndLeave]", s[0]);
		Assert.DoesNotContain("[Stay]", s[1]);
		Assert.StartsWith("scene Game, time scale 0", s[1]);
		Assert.StartsWith("scene MainMenu, time scale 1, cursor None visible", s[2]);
		Assert.Contains("[Continue] (disabled)", s[2]);
		Assert.Contains("[Continue]\n", s[3]);
		Assert.StartsWith("scene Game", s[4]);
		// GoMainMenuImmediately changes the scene without the question, which is checked here
		// through SceneManager once the run has ended.
		Play("wait 2.1", "click NewGame", (Action)(() => Menu().GoMainMenuImmediately()), "show");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ListenersAreCalledUntilRemoved()
	{
		int opened = 0, closed = 0;
		MenuManager.VoidDelegate open = () => opened++, close = () => closed++;
		// Four Escapes open, close, open and close the pause menu, giving 2 and 2; the two Escapes
		// after removal add nothing.
		Play(First, "click NewGame", (Action)(() => { Menu().AddEnableListener(open); Menu().AddDisableListener(close); }),
			"key Escape", "key Escape", "key Escape", "key Escape", (Action)(() => { Menu().RemoveEnableListener(open); Menu().RemoveDisableListener(close); }),
			"key Escape", "key Escape");
		Assert.Equal(2, opened);
		Assert.Equal(2, closed);
	}

	[Fact]
	public void GraphicsButtonsCycleThroughTheirLabels()
	{
		List<string> labels = new List<string>();
		// Five buttons clicked six times give 30 labels, and each wraps at its own length:
		// Resolution after 3, Quality after 6, AntiAliasing after 4, Anisotropic after 3,
		// TextureLimit after 5.
		Play("Resolution Quality AntiAliasing Anisotropic TextureLimit".Split().SelectMany(b => Clicks(labels, "Graphics", b, 6)).ToArray());
		Assert.Equal("800x600 1280x720 1920x1080 800x600 1280x720 1920x1080 Very High Ultra Very Low Low Medium High "
			+ "2x Multi Sampling 4x Multi Sampling 8x Multi Sampling Off 2x Multi Sampling 4x Multi Sampling "
			+ "Force Enabled Disabled Enabled Force Enabled Disabled Enabled Half Quarter Eighth Sixteenth Full Half", string.Join(" ", labels));
	}

	[Fact]
	public void AppliedGraphicsRevertAfterTenSecondsUnlessKept()
	{
		// An apply shows "in 1" at 9.5 seconds and has reverted to 1920x1080 by 10.5. A second
		// apply made 5 seconds into a new countdown still ends at 1920x1080, the value resolutionX
		// keeps.
		string[] s = Screens(Play(First, "click Options", "click Graphics", "click Resolution", "click ApplyGraphics", "wait 9.5", "show", "wait 1", "show",
			"click ApplyGraphics", "wait 5", "click Resolution", "click ApplyGraphics", "wait 11", "show"));
		Assert.Contains("display 800x600", s[0]);
		Assert.Contains("Reverting Settings in 1...", s[0]);
		Assert.Contains("display 1920x1080", s[1]);
		Assert.Contains("[ApplyGraphics]\n", s[1]);
		Assert.Contains("display 1920x1080", s[2]);
		Assert.Equal(1920, PlayerPrefs.GetInt("resolutionX"));
	}

	[Fact]
	public void BindingIgnoresTheCurrentKeyTakesEscapeMouseAndWheel()
	{
		// Space on Jump, which already holds it, leaves Apply disabled. Escape is bound instead of
		// closing the tab. Wheel down given to Backward is taken from Left, which becomes
		// Unassigned.
		string[] s = Screens(Play(First, "click Options", "click Controls", "click Jump", "key Space", "show",
			"click Use", "key Escape", "click Left", "wheel down", "click Backward", "wheel down", "click Forward", "wheel up", "click Right", "key Mouse0", "show"));
		Assert.Contains("[ApplyControls] (disabled)", s[0]);
		Assert.Equal("Space", Label("Jump"));
		Assert.Contains("ControlsTab", s[1]);
		Assert.Equal("Escape", Label("Use"));
		Assert.Equal("Mouse0", Label("Right"));
		Assert.Equal("Mouse Wheel Down", Label("Backward"));
		Assert.Equal("Unassigned", Label("Left"));
		Assert.Equal("Mouse Wheel Up", Label("Forward"));
	}
}
