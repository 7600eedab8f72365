// The player: does the engine's part for the scripts in src/. It builds the scenes Init, MainMenu
// and Game, runs frames and turns typed commands into clicks and input.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Player
{
	// The script whose serialized fields the builders below set.
	static MenuManager target;

	public static void Main() { Run(Console.In); }

	/// <summary>
	/// Reads one command per line from any reader. A rejected command prints its error and leaves
	/// the game as it was. Blank lines do nothing.
	/// </summary>
	public static void Run(TextReader input)
	{
		// Start loads build index 0 at once, so the Init scene is built and awake before the first
		// command is read. Each lambda passes its build-list index to Build.
		Engine.Start(("Init", () => Build(0)), ("MainMenu", () => Build(1)), ("Game", () => Build(2)));
		string line;
		// Stops when a command makes the game call Application.Quit, which sets Engine.quit, or
		// when the reader runs out of lines.
		while (!Engine.quit && (line = input.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			string error = words.Length > 0 ? Do(words) : null;
			if (error != null) Console.WriteLine(error);
		}
		if (Engine.quit) Console.WriteLine("quit");
	}

	// Runs one command and its frame, or says why it can't and changes nothing.
	static string Do(string[] words)
	{
		string arg = words.Length > 1 ? words[1] : null;
		float value = 0;
		// The number comes from the last word, so "slide Gamma 1.5" gives 1.5 and "wait 2" gives
		// 2. The invariant culture keeps the dot as the decimal mark whatever the machine's
		// locale.
		bool number = words.Length > 1 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		// Find returns the first object with that name that is active in its hierarchy, so a
		// hidden object with the same name is passed over.
		GameObject g = arg != null ? GameObject.Find(arg) : null;
		KeyCode key;
		switch (words[0])
		{
			case "click":
				// GetComponentInChildren looks at g first, then at its children, so the name can
				// be the button or an object holding one. Usable then refuses it if any
				// CanvasGroup above is closed.
				if (!Usable(g ? g.GetComponentInChildren<Button>() : null)) return "no button to click: " + arg;
				g.GetComponentInChildren<Button>().onClick.Invoke();
				break;
			case "toggle":
				if (!Usable(g ? g.GetComponent<Toggle>() : null)) return "no toggle to flip: " + arg;
				g.GetComponent<Toggle>().isOn = !g.GetComponent<Toggle>().isOn;
				break;
			case "slide":
				// Exactly three words with a numeric last word are required, so "slide Gamma" and
				// "slide Gamma x 1" both fail before anything changes.
				if (!Usable(g ? g.GetComponent<Slider>() : null) || words.Length != 3 || !number) return "no slider to set: " + string.Join(" ", words, 1, words.Length - 1);
				g.GetComponent<Slider>().value = value;
				break;
			case "key":
				// TryParse is case sensitive and also accepts numeric text, which can give a value
				// that no KeyCode member has. IsDefined rejects those values.
				if (!Enum.TryParse(arg, out key) || !Enum.IsDefined(key)) return "unknown key: " + arg;
				// The key is held for this frame only. The plain frame at the end of Do releases
				// it, so GetKeyDown is true exactly once.
				Engine.Frame(0, key);
				break;
			case "wheel":
				if (arg != "up" && arg != "down") return "wheel goes up or down";
				Engine.Frame(arg == "up" ? 0.1f : -0.1f);
				break;
			case "wait":
				if (!number) return "wait takes seconds";
				// The loop runs one frame fewer than asked, because the closing frame makes up the
				// last one. For wait 0.5, 0.5 × 60 rounds to 30, the loop runs 29 and the total is
				// 30 frames. Zero or negative seconds give only the closing frame.
				for (int i = 1; i < Math.Round(value * 60); i++) Engine.Frame();
				break;
			case "show":
				Show();
				break;
			default:
				return "unknown command: " + words[0];
		}
		// Every accepted command ends with one frame. Update and coroutines react to the command,
		// and any scene load it asked for happens before the next command.
		Engine.Frame();
		return null;
	}

	// As on the engine's screen: active, interactable, and every CanvasGroup above lets it through.
	static bool Usable(Selectable s)
	{
		// !s is true for null and for a destroyed object, through Object's bool conversion.
		if (!s || !s.interactable || !s.gameObject.activeInHierarchy) return false;
		for (Transform t = s.transform; t; t = t.parent)
		{
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			// A group blocks if it is either not interactable or not blocking raycasts. Pages made
			// by Group start that way, so their buttons can't be clicked until something opens the
			// group.
			if (group && !(group.interactable && group.blocksRaycasts)) return false;
		}
		return true;
	}

	static void Show()
	{
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name + ", time scale " + Time.timeScale
			+ ", cursor " + Cursor.lockState + (Cursor.visible ? " visible" : " hidden"));
		Console.WriteLine("display " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " full screen" : " windowed")
			+ ", quality " + QualitySettings.GetQualityLevel() + ", vsync " + QualitySettings.vSyncCount
			+ ", antialiasing " + QualitySettings.antiAliasing + ", anisotropic " + QualitySettings.anisotropicFiltering
			+ " level " + Texture.anisotropicMax + ", texture limit " + QualitySettings.masterTextureLimit);
		foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>())
			if (c.enabled)
				Console.WriteLine("camera " + c.gameObject.name + (c.targetTexture.drawnWith ? " gamma " + c.targetTexture.drawnWith.GetFloat("_Gamma") : ""));
		foreach (Canvas c in UnityEngine.Object.FindObjectsOfType<Canvas>()) Print(c.transform, "");
	}

	static void Print(Transform t, string indent)
	{
		GameObject g = t.gameObject;
		CanvasGroup group = g.GetComponent<CanvasGroup>();
		// Stops at an inactive object or a fully transparent group and skips its whole subtree, so
		// closed pages don't print. Inactive parents are already cut off by the recursion.
		if (!g.activeSelf || group && group.alpha == 0) return;
		Button b = g.GetComponent<Button>();
		Toggle toggle = g.GetComponent<Toggle>();
		Slider slider = g.GetComponent<Slider>();
		Text text = g.GetComponent<Text>();
		if (b)
		{
			// A button prints as its label in brackets, and its children are not walked, so the
			// label isn't printed twice. "(disabled)" marks a button that click would refuse.
			Console.WriteLine(indent + "[" + b.GetComponentInChildren<Text>().text + "]" + (Usable(b) ? "" : " (disabled)"));
			return;
		}
		Console.WriteLine(indent + (toggle ? g.name + (toggle.isOn ? ": on" : ": off") : slider ? g.name + ": " + slider.value : text ? text.text : g.name));
		for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), indent + "  ");
	}

	// The one builder for the build list: 0 Init, 1 MainMenu, 2 Game.
	static void Build(int scene)
	{
		// Engine.Load sets the active scene before calling the builder, so this prints the scene
		// being built.
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
		bool game = scene == 2;
		GameObject menuCamera = Obj("TQMenuCamera", null);
		menuCamera.AddComponent<Camera>();
		Effect(Obj("GammaCamera", menuCamera.transform));
		if (game) Effect(Obj("MainCamera", null));
		Transform canvas = Obj("Canvas", null).transform;
		canvas.gameObject.AddComponent<Canvas>();
		if (game) Widget<Text>(canvas, "HUD", null).text = "HUD";
		if (scene == 0)
		{
			MenuBar bar = Widget<MenuBar>(canvas, "MenuBar", null);
			Btn(bar, "Start", null, bar.StartGame);
			Btn(bar, "Exit", null, bar.Exit);
		}

		// target must be set here, before any Widget call that names a field, because Widget
		// writes that field into target.
		MenuManager m = target = Widget<MenuManager>(canvas, "MenuManager", null);
		Set(m, "menuType", game ? "Pause" : "Main");
		// The third argument names the MenuManager field that receives the group, or null for
		// none. GammaCorrection hangs on the MenuManager and every other page on Menu. All pages
		// start invisible and closed.
		CanvasGroup menu = Group(m, "Menu", "Menu"), main = Group(menu, "MainPage", "Main"), options = Group(menu, "OptionsPage", null),
			gameplay = Group(menu, "GameplayTab", null), graphics = Group(menu, "GraphicsTab", null), controls = Group(menu, "ControlsTab", null),
			remind = Group(menu, "RemindApply", "RemindApply"), choose = Group(menu, "ChooseQuit", "ChooseQuitGroup"),
			fallback = Group(menu, "FallbackDelayer", "FallbackDelayer"), binding = Group(menu, "KeyBinding", "KeyBinding"),
			gamma = Group(m, "GammaCorrection", "GammaCorrection");
		// These are declared here so the options buttons' lambdas can capture them. The lambdas
		// read the variables only when clicked, and by then the variables hold the apply buttons
		// made below.
		Button applyGameplay = null, applyGraphics = null, applyControls = null;

		if (game)
		{
			Btn(main, "Resume", null, m.Disable);
			Btn(main, "Options", null, () => m.TryOpenSubmenu(options));
			Btn(main, "MainMenu", null, m.TryGoMainMenu);
			Btn(main, "Quit", null, m.QuitGameImmediately);
		}
		else
		{
			Btn(main, "Continue", "ContinueButton", () => m.ContinueGame(false));
			Btn(main, "NewGame", null, () => m.StartNewGame(false));
			Btn(main, "Options", null, () => m.TryOpenSubmenu(options));
			Btn(main, "Quit", null, m.TryQuitGame);
		}

		// One click runs three listeners in order: add the tab, update that tab's apply button,
		// then load its settings.
		Btn(options, "Gameplay", null, () => m.TryAddSubmenu(gameplay), () => m.UpdateApplyButton(applyGameplay), m.LoadGameplayFeatures);
		Btn(options, "Graphics", null, () => m.TryAddSubmenu(graphics), () => m.UpdateApplyButton(applyGraphics), m.LoadGraphics);
		Btn(options, "Controls", null, () => m.TryAddSubmenu(controls), () => m.UpdateApplyButton(applyControls), m.LoadControls);
		Btn(options, "Brightness", null, m.ShowGamma);
		Btn(options, "Back", null, m.TryCloseSubmenu);

		Cycle(gameplay, "Difficulty", "difficultyButton", m.ChangeDifficulty);
		Tgl(gameplay, "Hints", "enableHintsToggle", m.ChangeEnableHints);
		Tgl(gameplay, "Subtitles", "enableSubtitlesToggle", m.ChangeEnableSubtitles);
		Btn(gameplay, "ResetGameplay", null, m.ResetGameplayFeatures);
		applyGameplay = Btn(gameplay, "ApplyGameplay", null, m.ApplyGameplayFeatures);

		Cycle(graphics, "Resolution", "resolutionButton", m.ChangeResolution);
		Tgl(graphics, "FullScreen", "isFullScreenToggle", m.ChangeFullScreen);
		Cycle(graphics, "Quality", "globalQualityButton", m.ChangeGlobalQuality);
		Tgl(graphics, "VSync", "useVSyncToggle", m.ChangeVSync);
		Cycle(graphics, "AntiAliasing", "antiAliasingButton", m.ChangeAntiAliasing);
		Cycle(graphics, "Anisotropic", "anisotropicFilteringButton", m.ChangeAnisotropicFiltering);
		Sld(graphics, "AnisotropicLevel", "anisotropicLevelSlider", m.ChangeAnisotropicLevel);
		Widget<Text>(graphics, "AnisotropicLevelValue", "anisotropicLevelValueText");
		Cycle(graphics, "TextureLimit", "textureLimitButton", m.ChangeTextureLimit);
		Btn(graphics, "ResetGraphics", null, m.ResetGraphics);
		applyGraphics = Btn(graphics, "ApplyGraphics", null, m.ApplyGraphics);

		Sld(controls, "MouseSensitivity", "mouseSensitivitySlider", m.ChangeMouseSensitivity);
		Widget<Text>(controls, "MouseSensitivityValue", "mouseSensitivityValueText");
		Tgl(controls, "InverseMouseY", "inverseMouseYToggle", m.ChangeInverseMouseY);
		Set(m, "Content", Obj("Content", controls.transform).GetComponent<RectTransform>());
		Btn(controls, "ResetControls", null, m.ResetControls);
		applyControls = Btn(controls, "ApplyControls", null, m.ApplyControls);

		Btn(remind, "Apply", null, () => m.ChooseApply(true));
		Btn(remind, "Discard", null, () => m.ChooseApply(false));
		if (game)
		{
			Btn(choose, "Stay", null, () => m.ChooseGoMainMenu(1));
			Btn(choose, "Leave", null, () => m.ChooseGoMainMenu(2));
			Btn(choose, "SaveAndLeave", null, () => m.ChooseGoMainMenu(3));
		}
		else
		{
			Btn(choose, "Yes", null, () => m.ChooseQuit(true));
			Btn(choose, "No", null, () => m.ChooseQuit(false));
		}
		Widget<Text>(fallback, "Countdown", null);
		Btn(fallback, "Keep", null, m.StopDelayer);
		Widget<Text>(binding, "KeyBindingText", "KeyBindingText");
		Sld(gamma, "Gamma", "gammaSlider", m.AdjustGamma);
		Btn(gamma, "ApplyGamma", null, m.ApplyGamma, m.HideGamma);
		Btn(gamma, "CancelGamma", null, m.HideGamma);

		GameObject entry = Obj("KeyEntry", null);
		KeyEntryRelay relay = entry.AddComponent<KeyEntryRelay>();
		relay.positionX = 0;
		relay.heightStep = 10;
		// KeyEntry has no parent, so show never prints it. Set reaches its non-public fields as
		// well.
		Set(relay, "keyName", Widget<Text>(entry.transform, "KeyName", null));
		Button keyButton = Btn(entry.transform, "KeyButton", null);
		keyButton.GetComponent<RectTransform>().sizeDelta = new Vector2 { y = 30 };
		Set(relay, "keyButton", keyButton);
		Set(relay, "buttonText", keyButton.GetComponentInChildren<Text>());
		Set(m, "KeyEntryPrefab", entry);

		if (scene == 0)
		{
			// Its fields are set before its Awake runs, because Awake waits until the whole scene
			// is built.
			GameSettingsInit init = Obj("GameSettingsInit", null).AddComponent<GameSettingsInit>();
			Set(init, "Menu", m);
			Set(init, "AdjustGammaFirst", true);
		}
		// SceneStart is the last component made. Its Awake opens the menu only after every other
		// component of the scene has woken.
		if (scene == 1) Obj("SceneStart", null).AddComponent<SceneStart>().menu = m;
	}

	// The MainMenu scene's start: the menu opens once the scene is built.
	class SceneStart : MonoBehaviour
	{
		public MenuManager menu;
		void Awake() { menu.Enable(false); }
	}

	static GameObject Obj(string name, Transform parent)
	{
		GameObject g = new GameObject(name);
		g.transform.SetParent(parent);
		return g;
	}

	static void Effect(GameObject camera)
	{
		camera.AddComponent<Camera>();
		camera.AddComponent<GammaCorrection>().shader = new Shader();
	}

	// A new object under parent with a component T, which the MenuManager's field points at.
	static T Widget<T>(Component parent, string name, string field) where T : Component
	{
		T c = Obj(name, parent.transform).AddComponent<T>();
		// This writes into the MenuManager in target, so the field must be one of that class's
		// fields.
		if (field != null) Set(target, field, c);
		return c;
	}

	static CanvasGroup Group(Component parent, string name, string field)
	{
		CanvasGroup group = Widget<CanvasGroup>(parent, name, field);
		// A new group starts closed: invisible, not clickable and not blocking raycasts. Usable
		// and Print both treat that state as shut.
		group.alpha = 0;
		group.interactable = group.blocksRaycasts = false;
		return group;
	}

	static Button Btn(Component parent, string name, string field, params Action[] clicks)
	{
		Button b = Widget<Button>(parent, name, field);
		Widget<Text>(b, "Label", null).text = name;
		// Listeners run in the order given. With none, as for Cycle's button and the key button,
		// the button does nothing until a listener is added.
		foreach (Action click in clicks) b.onClick.AddListener(click);
		return b;
	}

	static void Cycle(Component parent, string name, string field, Action<Button> click)
	{
		Button b = Btn(parent, name, field);
		b.onClick.AddListener(() => click(b));
	}

	static void Tgl(Component parent, string name, string field, Action<Toggle> change)
	{
		Toggle t = Widget<Toggle>(parent, name, field);
		// The new value v is not passed on. The handler reads the value from the toggle itself.
		t.onValueChanged.AddListener(v => change(t));
	}

	static void Sld(Component parent, string name, string field, Action<Slider> change)
	{
		Slider s = Widget<Slider>(parent, name, field);
		s.onValueChanged.AddListener(v => change(s));
	}

	// Sets a serialized field as the engine's scene loader does.
	static void Set(object o, string field, object v)
	{
		FieldInfo f = o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		// Enum fields take a member name, so Set(m, "menuType", "Pause") stores the Pause member.
		// Other values are stored as given and must already have the field's type.
		f.SetValue(o, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, (string)v) : v);
	}
}
