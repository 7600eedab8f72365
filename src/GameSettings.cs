using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The game's settings, kept in PlayerPrefs: brightness, gameplay features, graphics and controls.
/// Each Load gives the saved settings, or new ones where none are saved; each Apply saves them.
/// </summary>
public static class GameSettings {

	public static float gamma = 1;
	// Set once the brightness screen has been applied.
	public static bool initiated;
	public static bool hasLoaded;
	public static bool paused;

	public static GraphicSettings currentGraphics;

	public static void LoadSettings(){
		gamma = PlayerPrefs.GetFloat("gamma", 1);
		initiated = PlayerPrefs.GetInt("initiated") == 1;
		currentGraphics = LoadGraphics();
		SetGraphics(currentGraphics);
		hasLoaded = true;
	}

	public static void ApplySettings(){
		initiated = true;
		PlayerPrefs.SetFloat("gamma", gamma);
		PlayerPrefs.SetInt("initiated", 1);
		PlayerPrefs.Save();
	}

	// Reads each public field of s that is saved under its name, keeping the others.
	static T Load<T>(T s){
		foreach(FieldInfo f in typeof(T).GetFields()){
			if(!PlayerPrefs.HasKey(f.Name)) continue;
			if(f.FieldType == typeof(float)) f.SetValue(s, PlayerPrefs.GetFloat(f.Name));
			else if(f.FieldType == typeof(bool)) f.SetValue(s, PlayerPrefs.GetInt(f.Name) == 1);
			else f.SetValue(s, PlayerPrefs.GetInt(f.Name));
		}
		return s;
	}

	// Saves each public field of s under its name.
	static void Save(object s){
		foreach(FieldInfo f in s.GetType().GetFields()){
			object v = f.GetValue(s);
			if(v is float) PlayerPrefs.SetFloat(f.Name, (float)v);
			else PlayerPrefs.SetInt(f.Name, v is bool ? ((bool)v ? 1 : 0) : (int)v);
		}
		PlayerPrefs.Save();
	}

	#region Gameplay

	public class GameplayFeatures{
		// 0 to 4.
		public int difficulty = 1;
		public bool enableHints = true;
		public bool enableSubtitles = true;
	}

	public static GameplayFeatures LoadGameplayFeatures(){
		return Load(new GameplayFeatures());
	}

	public static void ApplyGameplayFeatures(GameplayFeatures g){
		Save(g);
	}

	#endregion

	#region Graphics

	public class GraphicSettings{
		public int resolutionX = Screen.currentResolution.width;
		public int resolutionY = Screen.currentResolution.height;
		public bool isFullScreen = true;
		// 0 to 5.
		public int globalQuality = 3;
		public bool useVSync = true;
		// 0, 2, 4 or 8.
		public int antiAliasing = 0;
		// 0 to 2.
		public int anisotropicFiltering = 1;
		public int anisotropicLevel = 1;
		// 0 to 4.
		public int textureLimit = 0;

		public GraphicSettings(){}

		public GraphicSettings(GraphicSettings g){
			foreach(FieldInfo f in typeof(GraphicSettings).GetFields())
				f.SetValue(this, f.GetValue(g));
		}
	}

	public static GraphicSettings LoadGraphics(){
		return Load(new GraphicSettings());
	}

	/// <summary>
	/// Hands the settings to the engine and makes a copy of them current, so later edits to g
	/// don't change what is in effect, then saves them.
	/// </summary>
	public static void ApplyGraphics(GraphicSettings g){
		SetGraphics(g);
		currentGraphics = new GraphicSettings(g);
		Save(g);
	}

	static void SetGraphics(GraphicSettings g){
		Screen.SetResolution(g.resolutionX, g.resolutionY, g.isFullScreen);
		// The quality level comes first, so the settings below override its presets.
		QualitySettings.SetQualityLevel(g.globalQuality);
		QualitySettings.vSyncCount = g.useVSync ? 1 : 0;
		QualitySettings.antiAliasing = g.antiAliasing;
		QualitySettings.anisotropicFiltering = (AnisotropicFiltering)g.anisotropicFiltering;
		Texture.SetGlobalAnisotropicFilteringLimits(g.anisotropicLevel, g.anisotropicLevel);
		QualitySettings.masterTextureLimit = g.textureLimit;
	}

	#endregion

	#region Controls

	public class Controls{
		// The actions in order, each bound to a KeyCode's name, "Mouse Wheel Up", "Mouse Wheel
		// Down" or "None".
		internal List<string> names = new List<string>{ "Forward", "Backward", "Left", "Right", "Jump", "Use" };
		internal List<string> keys = new List<string>{ "W", "S", "A", "D", "Space", "E" };
		public float mouseSensitivity = 1;
		public bool inverseMouseY = false;

		public string[] GetKeyNames(){
			return names.ToArray();
		}

		public int GetKeyCount(){
			return names.Count;
		}

		public bool ContainsKey(string name){
			return names.Contains(name);
		}

		/// <summary>
		/// The binding as a string, or as a KeyCode, where a wheel binding is KeyCode.None.
		/// </summary>
		public T NameToKey<T>(string name){
			string key = keys[names.IndexOf(name)];
			if(typeof(T) == typeof(KeyCode)){
				KeyCode c;
				if(!System.Enum.TryParse(key, out c)) c = KeyCode.None;
				return (T)(object)c;
			}
			return (T)(object)key;
		}

		public void BindKey(string name, KeyCode key){
			keys[names.IndexOf(name)] = key.ToString();
		}

		public void BindKey(string name, float wheel){
			keys[names.IndexOf(name)] = (wheel > 0) ? "Mouse Wheel Up" : "Mouse Wheel Down";
		}
	}

	public static Controls LoadControls(){
		Controls c = Load(new Controls());
		for(int i = 0; i < c.GetKeyCount(); i++)
			c.keys[i] = PlayerPrefs.GetString("Key" + c.names[i], c.keys[i]);
		return c;
	}

	public static void ApplyControls(Controls c){
		for(int i = 0; i < c.GetKeyCount(); i++)
			PlayerPrefs.SetString("Key" + c.names[i], c.keys[i]);
		Save(c);
	}

	#endregion
}
