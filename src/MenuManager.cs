/*
 * Runs a Unity main or pause menu built from CanvasGroups. Opening and closing go through delegate
 * chains, and pages sit on a stack where additive entries overlay the page below them. Pages for
 * gameplay, graphics and controls edit local copies that are pushed to GameSettings only when
 * applied. Edits raise needApply, which enables the registered Apply button and makes navigation
 * ask through RemindApply before leaving the page. Dialogs are coroutines that poll int fields,
 * which button callbacks set. Applying graphics starts a ten-second countdown that reverts the
 * change unless it is confirmed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MenuManager : MonoBehaviour {

	/// <summary>
	/// Signature shared by the open and close chains and by any listener added to them.
	/// </summary>
	public delegate void VoidDelegate();

	enum MenuType{
		Main,
		Pause
	}
	/// <summary>
	/// Main only uses Escape to step back through pages. Pause also opens and closes on Escape,
	/// freezes time, frees the cursor and hides other GUI.
	/// </summary>
	[SerializeField]MenuType menuType;

	/// <summary>
	/// Multicast chains. Awake subscribes CloseMenu and OpenMenu first, so listeners added later
	/// through the Add methods run after the menu has changed state.
	/// </summary>
	VoidDelegate DisableMenu;
	VoidDelegate EnableMenu;

	bool isEnabled;

	/// <summary>
	/// Cursor state saved when the pause menu opens and restored when it closes.
	/// </summary>
	CursorLockMode cursorLocked;
	bool cursorVisible;

	void Awake(){
		EnableMenu += OpenMenu;
		DisableMenu += CloseMenu;

		SubmenuStack = new List<Submenu>();
		counterAutomatedValue = 0;

		// The camera is found by object name. If it is missing, the whole menu object is destroyed
		// and Awake stops before any other setup.
		GameObject MenuCameraGO = GameObject.Find("TQMenuCamera");
		if(MenuCameraGO == null){
			Debug.LogError("Error : No menu camera found. Consider adding the prefab 'TQMenuCamera' from Assets/SolreZa/MenuAssets/Menu to the scene.");
			Destroy(this.gameObject);
			return;
		}

		GameObject GammaCameraGO = MenuCameraGO.transform.GetChild(0).gameObject;
		if(GammaCameraGO == null){
			Debug.LogError("Error : Missing Gamma Camera");
			Destroy(this.gameObject);
			return;
		}

		// Both cameras start off. OpenMenu enables the menu camera and ShowGamma enables the gamma
		// camera.
		MenuCamera = MenuCameraGO.GetComponent<Camera>();
		GammaCamera = GammaCameraGO.GetComponent<Camera>();
		MenuCamera.enabled = false;
		GammaCamera.enabled = false;

		// Key rows are built once here. Later loads only relabel them through UpdateKeys.
		FillKeyBindingArea();
	}

	void Update(){
		// While a key is being bound, Escape may be the key chosen, so it must not also navigate.
		// Escape is also ignored while the gamma screen is up.
		if(isBinding || GammaCamera.enabled) return;

		// Keeps the current page's Apply button usable only while there are unapplied edits.
		if(Apply != null)
			Apply.interactable = needApply;

		if(Input.GetKeyDown(KeyCode.Escape)){
			// With more than one page stacked, Escape pops one page. At the root only a pause menu
			// closes, so the main menu stays open.
			if(isEnabled){
				if(SubmenuStack.Count > 1)
					TryCloseSubmenu();
				else if(menuType == MenuType.Pause)
					Disable();
			}else{
				if(menuType == MenuType.Pause) Enable();
			}
		}
	}

	public void Enable(bool hideAllOtherGUI = true){
		if(!GameSettings.hasLoaded){
			GameSettings.LoadSettings();
		}
		// Deactivates every direct child of every canvas except this object and records each
		// previous active state for CloseMenu. The menu is spared only if it is itself a direct
		// child of a canvas.
		if(hideAllOtherGUI && menuType == MenuType.Pause){
			if(menuDisableTemp == null) menuDisableTemp = new Dictionary<Transform, bool>();
			else menuDisableTemp.Clear();
			Canvas[] c = FindObjectsOfType<Canvas>();
			foreach(Canvas canvas in c){
				Transform t = canvas.transform;
				for(int i = 0; i < t.childCount; i++){
					Transform tc = t.GetChild(i);
					if(tc != this.transform){
						menuDisableTemp.Add(tc, tc.gameObject.activeSelf);
						tc.gameObject.SetActive(false);
					}
				}
			}
		}

		// Runs OpenMenu, then any added listeners.
		EnableMenu();
	}

	public void Disable(){
		DisableMenu();
	}

	public void AddEnableListener(VoidDelegate listener){
		EnableMenu += listener;
	}

	public void AddDisableListener(VoidDelegate listener){
		DisableMenu += listener;
	}

	public void RemoveEnableListener(VoidDelegate listener){
		EnableMenu -= listener;
	}

	public void RemoveDisableListener(VoidDelegate listener){
		DisableMenu -= listener;
	}

	void OpenMenu(){
		ShowGroup(Menu);
		// Pushes the Main page through the same coroutine used for any other page.
		TryOpenSubmenu(Main);
		
		isEnabled = true;
		needApply = false;
		MenuCamera.enabled = true;

		if(menuType == MenuType.Pause){
			GameSettings.paused = true;

			// Saved before the cursor is freed so CloseMenu can put back whatever the game had.
			cursorLocked = Cursor.lockState;
			cursorVisible = Cursor.visible;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;

			// Scaled time stops here. The menu's own waits use end-of-frame yields and unscaled
			// time, so they keep working.
			Time.timeScale = 0f;
		}else{
			// In the main menu, Continue is clickable only when a saved game exists.
			ContinueButton.interactable = TQSerialization.GameDatas.SavedGameExists();
		}
	}
	void CloseMenu(){
		// Pops every page from the top down, hiding each one, so the next open starts from an
		// empty stack.
		while(SubmenuStack.Count > 0){
			Submenu s = SubmenuStack[SubmenuStack.Count-1];
			HideGroup(s.canvasGroup);
			SubmenuStack.Remove(s);
		}
		HideGroup(Menu);

		if(menuDisableTemp != null && menuDisableTemp.Count > 0){
			// Puts each hidden GUI object back to its recorded state. Clear then leaves the
			// dictionary empty for the next Enable.
			foreach(Transform tk in menuDisableTemp.Keys.ToArray()){
				if(menuDisableTemp.ContainsKey(tk)){
					tk.gameObject.SetActive(menuDisableTemp[tk]);
				}
			}
			menuDisableTemp.Clear();
		}
		
		if(menuType == MenuType.Pause){
			GameSettings.paused = false;

			Cursor.lockState = cursorLocked;
			Cursor.visible = cursorVisible;
			
			Time.timeScale = 1f;
		}

		// Clearing needApply drops unapplied edits silently, without a reminder.
		isEnabled = false;
		MenuCamera.enabled = false;
		GammaCamera.enabled = false;
		needApply = false;
	}

	void FillKeyBindingArea(){
		// Builds one KeyEntryRelay row for each key name. The first row is created alone so its
		// buttonHeight and heightStep can size the scroll content.
		GameSettings.Controls c = GameSettings.LoadControls();
		string[] keys = c.GetKeyNames();
		int nKeys = c.GetKeyCount();
		Controls = new GameObject[nKeys];

		// With no keys, Controls stays an empty array and UpdateKeys has nothing to do.
		if(nKeys == 0) return;

		KeyEntryRelay k = Instantiate(KeyEntryPrefab).GetComponent<KeyEntryRelay>();
		k.transform.SetParent(Content);
		k.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
		
		float buttonHeight = k.buttonHeight;
		float heightStep = k.heightStep;
		
		Vector2 t = Content.sizeDelta;
		// Gives each row its height plus a gap above and below. For example, 3 keys with height 30
		// and step 10 give 3*30 + 4*10 = 130.
		t.y = nKeys*buttonHeight + (nKeys+1)*heightStep;
		Content.sizeDelta = t;
		Vector3 position = Content.localPosition;
		// Moves the content down by half its height, 65 in that example.
		position.y = -t.y/2;
		Content.localPosition = position;
		
		k.Place(0, t.y);
		k.Rename(keys[0]);
		Controls[0] = k.gameObject;
		k.Bind(this);

		// A single key needs no further rows.
		if(nKeys == 1) return;
		
		for(int i = 1; i < Controls.Length; i++){
			k = Instantiate(KeyEntryPrefab).GetComponent<KeyEntryRelay>();
			k.transform.SetParent(Content);
			k.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
			
			k.Place(i, Content.rect.height);
			k.Rename(keys[i]);
			Controls[i] = k.gameObject;
			k.Bind(this);
		}
	}

	#region Brightness

	[SerializeField] CanvasGroup ChooseQuitGroup;
	/// <summary>
	/// Shared answer field for the quit dialog and the main-menu dialog, which both use
	/// ChooseQuitGroup.
	/// </summary>
	int chooseQuitShowing;

	[SerializeField] CanvasGroup Menu;

	[SerializeField] CanvasGroup GammaCorrection;
	Camera MenuCamera;
	Camera GammaCamera;
	Dictionary<Transform,bool> menuDisableTemp;

	[SerializeField] Slider gammaSlider;

	/// <summary>
	/// The main group is hidden only while the menu is open, so the gamma screen can also be shown
	/// on its own with its own camera.
	/// </summary>
	public void ShowGamma(){
		if(isEnabled)
			HideGroup(Menu);

		gammaSlider.value = GameSettings.gamma;
		ShowGroup(GammaCorrection);
		GammaCamera.enabled = true;
	}

	public void HideGamma(){
		if(isEnabled)
			ShowGroup(Menu);
		HideGroup(GammaCorrection);
		GammaCamera.enabled = false;
	}

	public void AdjustGamma(Slider gammaSlider){
		// Writes straight into GameSettings with no local copy. ApplyGamma then calls
		// ApplySettings, and no revert countdown follows.
		GameSettings.gamma = gammaSlider.value;
	}

	public void ApplyGamma(){
		GameSettings.ApplySettings();
	}

	#endregion

	#region Navigation

	[SerializeField] CanvasGroup Main;

	[SerializeField] Button ContinueButton;

	/// <summary>
	/// Registers the Apply button of the page now shown. Update drives its interactable flag, and
	/// the reminder dialog clicks it when the player chooses to apply.
	/// </summary>
	public void UpdateApplyButton(Button applyButton){
		needApply = false;
		Apply = applyButton;
	}

	public void ChooseApply(bool apply){
		// 1 makes the waiting coroutine click Apply and -1 skips it. Either way the edits no
		// longer count as pending.
		remindApplyShowing = apply ? 1 : -1;
		needApply = false;
	}

	public void StartNewGame(bool immediately){
		// A freshly constructed Datas supplies the starting scene ID.
		TQSerialization.GameDatas.Datas d = new TQSerialization.GameDatas.Datas();
		GameSceneLoader.LoadScene(d.sceneID, immediately);
	}

	public void ContinueGame(bool immediately){
		GameSceneLoader.ContinueGame(immediately);
	}

	public void TryQuitGame(){
		StartCoroutine(QuitGame());
	}

	public void QuitGameImmediately(){
		Application.Quit();
	}

	public void TryGoMainMenu(){
		StartCoroutine(GoMainMenu());
	}

	public void GoMainMenuImmediately(){
		StartCoroutine(GoMainMenu(true));
	}

	public void TryOpenSubmenu(CanvasGroup submenu){
		// Apply is read when the coroutine starts, so it refers to the page being left even though
		// CloseSubmenu later sets the field to null.
		StartCoroutine(OpenSubmenu(submenu, Apply));
	}

	public void TryAddSubmenu(CanvasGroup submenu){
		StartCoroutine(AddSubmenu(submenu, Apply));
	}

	public void TryCloseSubmenu(){
		StartCoroutine(CloseSubmenu(Apply));
	}

	/// <summary>
	/// The top of the stack is the last element. Each additive entry is drawn over the nearest
	/// non-additive entry below it.
	/// </summary>
	List<Submenu> SubmenuStack;
	public class Submenu{
		public CanvasGroup canvasGroup;
		public bool additive;

		public Submenu(CanvasGroup c, bool a){
			canvasGroup = c;
			additive = a;
		}

		public Submenu(CanvasGroup c){
			canvasGroup = c;
			additive = false;
		}
	}

	[SerializeField] CanvasGroup RemindApply;

	int remindApplyShowing;

	#endregion

	#region Gameplay

	/// <summary>
	/// Working copy edited by the gameplay widgets. GameSettings sees it only in
	/// ApplyGameplayFeatures.
	/// </summary>
	GameSettings.GameplayFeatures gameplayFeatures;

	bool needApply;
	/// <summary>
	/// Number of upcoming ValueChanged calls to ignore, because code rather than the player is
	/// about to set widget values.
	/// </summary>
	int counterAutomatedValue;

	[SerializeField] Button difficultyButton;
	[SerializeField] Toggle enableHintsToggle;
	[SerializeField] Toggle enableSubtitlesToggle;

	public void ChangeDifficulty(Button difficultyButton){
		// Cycles through 0 to 4, so 4 wraps back to 0.
		gameplayFeatures.difficulty++;
		if(gameplayFeatures.difficulty > 4)
			gameplayFeatures.difficulty = 0;
		difficultyButton.gameObject.GetComponentInChildren<Text>().text = Difficulties(gameplayFeatures.difficulty);
		ValueChanged();
	}

	public void ChangeEnableHints(Toggle hintsToggle){
		gameplayFeatures.enableHints = hintsToggle.isOn;
		ValueChanged();
	}

	public void ChangeEnableSubtitles(Toggle subtitlesToggle){
		gameplayFeatures.enableSubtitles = subtitlesToggle.isOn;
		ValueChanged();
	}

	public void ResetGameplayFeatures(){
		gameplayFeatures = new GameSettings.GameplayFeatures();
		// Defaults are treated as an unapplied edit, so the reminder and Apply button respond.
		needApply = true;
		UpdateGameplayFeatures();
	}

	public void LoadGameplayFeatures(){
		gameplayFeatures = GameSettings.LoadGameplayFeatures();
		UpdateGameplayFeatures();
	}

	public void ApplyGameplayFeatures(){
		GameSettings.ApplyGameplayFeatures(gameplayFeatures);
		needApply = false;
	}

	void UpdateGameplayFeatures(){
		counterAutomatedValue = 0;
		difficultyButton.GetComponentInChildren<Text>().text = Difficulties(gameplayFeatures.difficulty);
		enableHintsToggle.isOn = gameplayFeatures.enableHints;
		enableSubtitlesToggle.isOn = gameplayFeatures.enableSubtitles;
	}

	/// <summary>
	/// Any value outside 1 to 4, including 0, gets the default label.
	/// </summary>
	string Difficulties(int d){
		switch(d){
		default : return "Nap";
		case 1 : return "Adventure";
		case 2 : return "Calvary";
		case 3 : return "Suicide";
		case 4 : return "Nightmare";
		}
	}

	#endregion

	#region Graphics

	GameSettings.GraphicSettings graphicSettings;

	[SerializeField] RectTransform Content;
	[SerializeField] GameObject KeyEntryPrefab;
	GameObject[] Controls;

	bool stopFallbackDelayer;
	Coroutine fallbackDelayerRoutine;
	GameSettings.GraphicSettings fallback;
	[SerializeField] CanvasGroup FallbackDelayer;

	[SerializeField] Button resolutionButton;
	int resolutionId;
	[SerializeField] Toggle isFullScreenToggle;
	[SerializeField] Button globalQualityButton;
	[SerializeField] Toggle useVSyncToggle;
	[SerializeField] Button antiAliasingButton;
	[SerializeField] Button anisotropicFilteringButton;
	[SerializeField] Text anisotropicLevelValueText;
	[SerializeField] Slider anisotropicLevelSlider;
	[SerializeField] Button textureLimitButton;
	
	public void ChangeResolution(Button resolutionButton){
		// Steps through Screen.resolutions and wraps to index 0 after the last entry.
		resolutionId++;
		if(resolutionId >= Screen.resolutions.Length) resolutionId = 0;

		Resolution res = Screen.resolutions[resolutionId];
		resolutionButton.gameObject.GetComponentInChildren<Text>().text = res.width + "x" + res.height;

		graphicSettings.resolutionX = res.width;
		graphicSettings.resolutionY = res.height;
		ValueChanged();
	}

	public void ChangeFullScreen(Toggle fullscreenToggle){
		graphicSettings.isFullScreen = fullscreenToggle.isOn;
		ValueChanged();
	}

	public void ChangeGlobalQuality(Button globalQualityButton){
		graphicSettings.globalQuality++;
		// Cycles through 0 to 5.
		if(graphicSettings.globalQuality > 5) graphicSettings.globalQuality = 0;
		
		globalQualityButton.gameObject.GetComponentInChildren<Text>().text = GlobalQuality(graphicSettings.globalQuality);
		ValueChanged();
	}

	public void ChangeVSync(Toggle vsyncToggle){
		graphicSettings.useVSync = vsyncToggle.isOn;
		ValueChanged();
	}

	public void ChangeAntiAliasing(Button antialiasingButton){
		// Doubling gives the cycle 0, 2, 4, 8, 0. 0 doubled stays 0, so it becomes 2, and 16 is
		// over 8, so it becomes 0.
		graphicSettings.antiAliasing *= 2;
		if(graphicSettings.antiAliasing > 8) graphicSettings.antiAliasing = 0;
		else if(graphicSettings.antiAliasing == 0) graphicSettings.antiAliasing = 2;
		
		antialiasingButton.gameObject.GetComponentInChildren<Text>().text = Antialiasing(graphicSettings.antiAliasing);
		ValueChanged();
		
	}

	public void ChangeAnisotropicFiltering(Button anisotropicFilteringButton){
		graphicSettings.anisotropicFiltering++;
		// Cycles through 0 to 2.
		if(graphicSettings.anisotropicFiltering > 2) 
			graphicSettings.anisotropicFiltering = 0;
		
		anisotropicFilteringButton.gameObject.GetComponentInChildren<Text>().text = Anisotropic(graphicSettings.anisotropicFiltering);
		ValueChanged();
	}

	public void ChangeAnisotropicLevel(Slider anisotropicLevelSlider){
		// Stores the rounded level but shows the raw slider value in the label.
		graphicSettings.anisotropicLevel = Mathf.RoundToInt(anisotropicLevelSlider.value);
		anisotropicLevelValueText.text = anisotropicLevelSlider.value.ToString();
		ValueChanged();
	}

	public void ChangeTextureLimit(Button textureLimitButton){
		graphicSettings.textureLimit++;
		// Cycles through 0 to 4.
		if(graphicSettings.textureLimit > 4) graphicSettings.textureLimit = 0;
		
		textureLimitButton.gameObject.GetComponentInChildren<Text>().text = TextureLimit(graphicSettings.textureLimit);
		ValueChanged();
	}

	public void ResetGraphics(){
		graphicSettings = new GameSettings.GraphicSettings();
		needApply = true;
		UpdateGraphics();
	}

	public void LoadGraphics(){
		graphicSettings = GameSettings.LoadGraphics();
		UpdateGraphics();
	}

	public void ApplyGraphics(){
		// Captures the settings in effect before applying, as the target for the timed revert. A
		// countdown still running is stopped and its target kept, as nothing since was confirmed.
		if(fallbackDelayerRoutine != null) StopCoroutine(fallbackDelayerRoutine);
		else fallback = new GameSettings.GraphicSettings(GameSettings.currentGraphics);

		GameSettings.ApplyGraphics(graphicSettings);

		needApply = false;

		// Cleared here because a StopDelayer call during an earlier countdown would otherwise end
		// the new one at once.
		stopFallbackDelayer = false;
		fallbackDelayerRoutine = StartCoroutine(ApplyGraphicsWithDelay(fallback));
	}

	public void StopDelayer(){
		// Confirms the new graphics. The countdown loop sees the flag on its next frame and ends
		// without reverting.
		stopFallbackDelayer = true;
	}

	string Antialiasing(int a){
		switch(a){
		default : return "Off";
		case 2 : return "2x Multi Sampling";
		case 4 : return "4x Multi Sampling";
		case 8 : return "8x Multi Sampling";
		}
	}

	string Anisotropic(int a){
		switch(a){
		default : return "Disabled";
		case 1 : return "Enabled";
		case 2 : return "Force Enabled";
		}
	}

	string GlobalQuality(int g){
		switch(g){
		default : return "Very Low";
		case 1 : return "Low";
		case 2 : return "Medium";
		case 3 : return "High";
		case 4 : return "Very High";
		case 5 : return "Ultra";
		}
	}

	string TextureLimit(int t){
		switch(t){
		default : return "Full";
		case 1 : return "Half";
		case 2 : return "Quarter";
		case 3 : return "Eighth";
		case 4 : return "Sixteenth";
		}
	}

	/// <summary>
	/// Counts ten seconds of unscaled time, so it still runs while the pause menu has timeScale at
	/// 0. Unless StopDelayer is called first, it reapplies the previous graphics and flags them as
	/// unapplied. Applying again while it runs stops it, and the new countdown keeps its target.
	/// </summary>
	IEnumerator ApplyGraphicsWithDelay(GameSettings.GraphicSettings g){
		ShowGroup(FallbackDelayer);
		int t = 0;
		float timer = Time.unscaledTime;
		// t is whole elapsed seconds and the label shows 10 - t. The label is written before t
		// updates, so it reads 10 on the first frame and 1 in the last second.
		while(t < 10 && !stopFallbackDelayer){
			FallbackDelayer.GetComponentInChildren<Text>().text = "Reverting Settings in " + (10-t) + "...";
			t = Mathf.FloorToInt(Time.unscaledTime - timer);
			yield return new WaitForEndOfFrame();
		}
		if(!stopFallbackDelayer){
			needApply = true;
			GameSettings.ApplyGraphics(g);
		}
		HideGroup(FallbackDelayer);
		// Cleared so the next ApplyGraphics captures a fresh fallback instead of keeping this one.
		fallbackDelayerRoutine = null;
	}

	void UpdateGraphics(){
		// Set to 1 so that exactly one ValueChanged raised by the widget updates below is ignored.
		// It is reset to 0 at the end.
		counterAutomatedValue = 1;

		Resolution[] resolutions = Screen.resolutions;
		resolutionId = 0;
		// Linear search for the stored size. With no match it stops on the last resolution, and
		// the button shows that entry while graphicSettings keeps the unmatched size.
		while((resolutions[resolutionId].width != graphicSettings.resolutionX || resolutions[resolutionId].height != graphicSettings.resolutionY)
		      && resolutionId < resolutions.Length-1){
			resolutionId++;
		}
		Resolution r = Screen.resolutions[resolutionId];
		resolutionButton.GetComponentInChildren<Text>().text = r.width + "x" + r.height;

		isFullScreenToggle.isOn = graphicSettings.isFullScreen;

		globalQualityButton.GetComponentInChildren<Text>().text = GlobalQuality(graphicSettings.globalQuality);
		useVSyncToggle.isOn = graphicSettings.useVSync;
		antiAliasingButton.GetComponentInChildren<Text>().text = Antialiasing(graphicSettings.antiAliasing);
		anisotropicFilteringButton.GetComponentInChildren<Text>().text = Anisotropic(graphicSettings.anisotropicFiltering);

		anisotropicLevelSlider.value = graphicSettings.anisotropicLevel;
		anisotropicLevelValueText.text = graphicSettings.anisotropicLevel.ToString();

		textureLimitButton.GetComponentInChildren<Text>().text = TextureLimit(graphicSettings.textureLimit);

		counterAutomatedValue = 0;
	}

	#endregion

	#region Controls

	/// <summary>
	/// Working copy of the bindings, edited by BindKey and the mouse widgets.
	/// </summary>
	GameSettings.Controls controls;

	[SerializeField] CanvasGroup KeyBinding;
	[SerializeField] Text KeyBindingText;

	[SerializeField] Text mouseSensitivityValueText;
	[SerializeField] Slider mouseSensitivitySlider;
	[SerializeField] Toggle inverseMouseYToggle;

	bool isBinding;

	public void ChangeMouseSensitivity(Slider mouseSensitivitySlider){
		// Maps the slider to sensitivity as 1 + value/10, so 5 gives 1.5. UpdateControls reverses
		// this: 1.5*10 - 10 = 5.
		float t = 1 + mouseSensitivitySlider.value/10;

		controls.mouseSensitivity = t;
		ValueChanged();

		mouseSensitivityValueText.text = t.ToString();
	}

	public void ChangeInverseMouseY(Toggle inverseMouseYToggle){
		controls.inverseMouseY = inverseMouseYToggle.isOn;
		ValueChanged();
	}

	public void ChangeKey(GameObject keyEntry){
		// Clicks on other rows are ignored while one binding is in progress.
		if(!isBinding)
			StartCoroutine(BindKey(keyEntry));
	}

	IEnumerator BindKey(GameObject g){
		// An unknown row name only logs an error. isBinding is never set, so input is not blocked.
		if(!controls.ContainsKey(g.name)){
			Debug.LogError("Error : Key '" + g.name + "' does not exist !");
			yield break;
		}
		
		isBinding = true;
		KeyBindingText.text = "Press any key to bind it with '" + g.name + "'";
		ShowGroup(KeyBinding);
		KeyEntryRelay k = g.GetComponent<KeyEntryRelay>();
		k.ChangeButtonText("...");
		bool assigned = false;
		// The current binding as text, so pressing the key already bound changes nothing.
		string old = controls.NameToKey<string>(g.name);

		while(!assigned){
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			// A key or mouse button pressed in the same frame as a wheel move takes precedence
			// over the wheel.
			if(Input.anyKey){
				KeyCode c = KeyPressed();
				while(Input.GetMouseButton(0)) yield return new WaitForEndOfFrame();
				// Any other action that uses the chosen key is set to None first, so one key
				// drives at most one action.
				if(c != KeyCode.None && c.ToString() != old){
					foreach(string key in controls.GetKeyNames()){
						if(controls.NameToKey<KeyCode>(key) == c)
							controls.BindKey(key, KeyCode.None);
					}
					controls.BindKey(g.name, c);
					needApply = true;
				}
				// The wait ends even when nothing was rebound, for example when the same key or an
				// unrecognised key was pressed.
				assigned = true;
			}else if(wheel != 0){
				string v = (wheel > 0) ? "Mouse Wheel Up" : "Mouse Wheel Down";
				if(v != old){
					foreach(string key in controls.GetKeyNames()){
						if(controls.NameToKey<string>(key) == v)
							controls.BindKey(key, KeyCode.None);
					}
					// The raw wheel value is passed to BindKey, while the conflict check above
					// compares against the named direction.
					controls.BindKey(g.name, wheel);
					needApply = true;
				}
				assigned = true;
			}
			yield return new WaitForEndOfFrame();
		}
		UpdateKeys();
		HideGroup(KeyBinding);
		isBinding = false;
	}

	KeyCode KeyPressed(){
		// Mouse buttons are checked before keyboard keys. The loop then tries integers from 0 up
		// to the number of KeyCode names and returns the first one held.
		if(Input.GetMouseButton(0)){
			return KeyCode.Mouse0;
		}
		if(Input.GetMouseButton(1)){
			return KeyCode.Mouse1;
		}
		if(Input.GetMouseButton(2)){
			return KeyCode.Mouse2;
		}
		int n = System.Enum.GetNames(typeof(KeyCode)).Length;
		for(int ascii = 0; ascii < n; ascii++){
			if(Input.GetKey((KeyCode)ascii))
				return (KeyCode)ascii;
		}

		return KeyCode.None;
	}

	public void ResetControls(){
		controls = new GameSettings.Controls();
		UpdateControls();
		needApply = true;
	}

	public void LoadControls(){
		controls = GameSettings.LoadControls();
		UpdateControls();
	}

	public void ApplyControls(){
		GameSettings.ApplyControls(controls);
		needApply = false;
	}

	void UpdateControls(){
		counterAutomatedValue = 1;

		// Inverse of the mapping in ChangeMouseSensitivity.
		mouseSensitivitySlider.value = (controls.mouseSensitivity*10)-10;
		inverseMouseYToggle.isOn = controls.inverseMouseY;
		UpdateKeys();

		counterAutomatedValue = 0;
	}

	void UpdateKeys(){
		// Each row is looked up in controls by its GameObject name, and its button text is set to
		// the bound key.
		foreach(GameObject k in Controls){
			string s = controls.NameToKey<string>(k.name);
			k.GetComponent<KeyEntryRelay>().ChangeButtonText(s);
		}
	}

	#endregion

	void ValueChanged(){
		// Consumes one ignored call if any are pending, otherwise marks an edit. With the counter
		// at 1, the first widget callback is dropped and any later one sets needApply.
		if(counterAutomatedValue > 0) counterAutomatedValue--;
		else needApply = true;
	}

	/// <summary>
	/// Null when the current page registered no Apply button. CloseSubmenu clears it on leaving a
	/// page.
	/// </summary>
	Button Apply;

	/// <summary>
	/// Hides a page by alpha and turns off its input. The GameObject stays active, so its
	/// components keep running.
	/// </summary>
	void HideGroup(CanvasGroup group){
		group.alpha = 0;
		group.blocksRaycasts = false;
		group.interactable = false;
	}

	void ShowGroup(CanvasGroup group){
		group.alpha = 1;
		group.blocksRaycasts = true;
		group.interactable = true;
	}

	IEnumerator OpenSubmenu(CanvasGroup c, Button a){
		// With unapplied edits on a page that has an Apply button, waits for the RemindApply
		// answer. A 1 clicks Apply before moving on.
		if(a != null && needApply){
			ShowGroup(RemindApply);
			remindApplyShowing = 0;
			while(remindApplyShowing == 0)
				yield return new WaitForEndOfFrame();
			HideGroup(RemindApply);
			if(remindApplyShowing == 1)
				a.onClick.Invoke();
		}

		int i;
		Submenu s;
		if(SubmenuStack.Count > 0){
			i = 1;
			// Hides additive overlays from the top down to the first non-additive page, then hides
			// that page. Hidden pages stay on the stack for CloseSubmenu to show again.
			while((s = SubmenuStack[SubmenuStack.Count-i]).additive){
				HideGroup(s.canvasGroup);
				i++;
			}
			HideGroup(s.canvasGroup);
		}

		SubmenuStack.Add(new Submenu(c));
		ShowGroup(c);
	}

	IEnumerator AddSubmenu(CanvasGroup c, Button a){
		if(needApply){
			ShowGroup(RemindApply);
			remindApplyShowing = 0;
			while(remindApplyShowing == 0)
				yield return new WaitForEndOfFrame();
			HideGroup(RemindApply);
			if(remindApplyShowing == 1)
				a.onClick.Invoke();
		}

		// Only one overlay is kept. An additive top entry is replaced, while a non-additive top
		// entry stays visible beneath the new overlay.
		Submenu s = SubmenuStack[SubmenuStack.Count-1];
		if(s.additive){
			SubmenuStack.Remove(s);
			HideGroup(s.canvasGroup);
		}
		
		SubmenuStack.Add(new Submenu(c, true));
		ShowGroup(c);
	}

	IEnumerator CloseSubmenu(Button a){
		// Reset before the check so an answer left over from an earlier dialog cannot click Apply
		// now.
		remindApplyShowing = 0;
		if(needApply){
			ShowGroup(RemindApply);
			while(remindApplyShowing == 0)
				yield return new WaitForEndOfFrame();
			HideGroup(RemindApply);
		}
		if(remindApplyShowing == 1){
			a.onClick.Invoke();
		}
		
		if(Apply != null){
			Apply = null;
		}
		
		// Pops every overlay and then the page beneath them. For example, [Main, Graphics,
		// Overlay] becomes [Main].
		Submenu s = SubmenuStack[SubmenuStack.Count-1];
		while(s.additive){
			HideGroup(s.canvasGroup);
			SubmenuStack.Remove(s);
			s = SubmenuStack[SubmenuStack.Count-1];
		}
		
		HideGroup(s.canvasGroup);
		SubmenuStack.Remove(s);
		
		// An empty stack closes the whole menu. Otherwise the new top page is shown again, along
		// with any overlays that sit above it.
		if(SubmenuStack.Count == 0){
			Disable();
		}else{
			int i = 1;
			while((s = SubmenuStack[SubmenuStack.Count-i]).additive){
				ShowGroup(s.canvasGroup);
				i++;
			}
			ShowGroup(s.canvasGroup);
		}
	}

	public void ChooseGoMainMenu(int choice){
		// Stores the answer unchanged. GoMainMenu treats values up to 1 as staying and uses 2 or 3
		// to leave.
		chooseQuitShowing = choice;
	}

	/// <summary>
	/// chooseQuitShowing values: 0 is waiting, at most 1 stays in the menu, 2 leaves without saving
	/// and 3 saves first. Time scale, cursor and the paused flag are reset because the pause state is
	/// not undone by CloseMenu when the scene changes.
	/// </summary>
	IEnumerator GoMainMenu(bool immediately = false){		
		chooseQuitShowing = 0;
		if(immediately)
			chooseQuitShowing = 2;
		else
			ShowGroup(ChooseQuitGroup);
		while(chooseQuitShowing == 0) 
			yield return new WaitForEndOfFrame();
		
		if(chooseQuitShowing > 1){
			if(chooseQuitShowing == 3){
				TQSerialization.GameDatas.SaveGame();
			}
			GameSettings.paused = false;
			Time.timeScale = 1f;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
			GameSceneLoader.LoadScene("MainMenu", true);
		}else
			HideGroup(ChooseQuitGroup);
	}

	public void ChooseQuit(bool quit){
		// 1 quits the application. -1 hides the dialog, as does any other non-zero value.
		chooseQuitShowing = quit ? 1 : -1;
	}

	IEnumerator QuitGame(){		
		chooseQuitShowing = 0;
		ShowGroup(ChooseQuitGroup);
		while(chooseQuitShowing == 0) 
			yield return new WaitForEndOfFrame();
		
		if(chooseQuitShowing == 1){
			Application.Quit();
		}else
			HideGroup(ChooseQuitGroup);
	}
}
