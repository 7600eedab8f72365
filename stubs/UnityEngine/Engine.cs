// A plain stand-in for the Unity engine's player loop, not the engine: the frame step, life cycle,
// coroutines, scenes, time, input, the application and PlayerPrefs, as the project's code and the
// player use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// What the player drives: the build list, the frame step and the quit flag.
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static int holding;
		internal static int next = -1;
		internal static double scaled, unscaled;
		internal static Scene active;
		public static bool quit;
		static List<Component> unawake = new List<Component>();
		static List<Coroutine> routines = new List<Coroutine>();
		static (string name, Action build)[] scenes;

		public static void Start(params (string name, Action build)[] buildList)
		{
			scenes = buildList;
			quit = false;
			scaled = unscaled = 0;
			Time.timeScale = 1;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
			Load(0);
		}

		// One frame of 1/60 s with the given input held: Update, coroutines, rendering, then a
		// scene load that was asked for.
		public static void Frame(float wheel = 0, params KeyCode[] keys)
		{
			unscaled += 1 / 60.0;
			scaled += Time.timeScale / 60.0;
			Input.Hold(wheel, keys);
			// In this stub only Start and Update are called each frame. Unity also calls
			// FixedUpdate and LateUpdate.
			foreach (MonoBehaviour m in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (!m || !m.enabled) continue;
				if (!m.started) { m.started = true; Call(m, "Start"); }
				if (m && m.enabled) Call(m, "Update");
			}
			foreach (Coroutine r in routines.ToArray())
				if (!r.owner) routines.Remove(r);
				else if (scaled >= r.until - 1e-6) Step(r);
			foreach (Camera c in Object.FindObjectsOfType<Camera>().Where(c => c && c.enabled))
				foreach (MonoBehaviour m in c.gameObject.components.OfType<MonoBehaviour>().Where(m => m.enabled))
					Call(m, "OnRenderImage", new RenderTexture(), c.targetTexture);
			if (next >= 0) Load(next);
		}

		static void Load(int index)
		{
			next = -1;
			foreach (GameObject g in objects.ToArray()) Object.Destroy(g);
			routines.Clear();
			active = new Scene { buildIndex = index, name = scenes[index].name };
			holding++;
			scenes[index].build();
			holding--;
			Flush();
		}

		internal static int IndexOf(string name) { return Array.FindIndex(scenes, s => s.name == name); }

		// Awake waits while a scene or a copy is being built, so that its fields are set first.
		internal static void Born(Component c)
		{
			unawake.Add(c);
			if (holding == 0) Flush();
		}

		internal static void Flush()
		{
			Component[] woken = unawake.ToArray();
			unawake.Clear();
			foreach (Component c in woken) if (c) Call(c, "Awake");
		}

		internal static void Call(Component c, string method, params object[] args)
		{
			c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			Coroutine r = new Coroutine { owner = owner, body = body };
			routines.Add(r);
			Step(r);
			return r;
		}

		internal static void StopCoroutine(Coroutine r) { routines.Remove(r); }

		static void Step(Coroutine r)
		{
			if (!r.body.MoveNext()) routines.Remove(r);
			else r.until = r.body.Current is WaitForSeconds w ? scaled + w.seconds : 0;
		}
	}

	public class Coroutine { internal MonoBehaviour owner; internal IEnumerator body; internal double until; }

	public static class Time
	{
		public static float timeScale = 1;
		public static float unscaledTime { get { return (float)Engine.unscaled; } }
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
		static float wheel;

		internal static void Hold(float w, KeyCode[] keys)
		{
			before = held;
			held = new HashSet<KeyCode>(keys);
			wheel = w;
		}

		public static bool anyKey { get { return held.Count > 0; } }
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return held.Contains(k) && !before.Contains(k); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axis) { return axis == "Mouse ScrollWheel" ? wheel : 0; }
	}

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public static class Application
	{
		public static string persistentDataPath { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MenuPlayer");
		/// <summary>
		/// Here quitting only sets a flag, which the player's loop checks. Unity's Quit ends the
		/// running player.
		/// </summary>
		public static void Quit() { Engine.quit = true; }
		public static void LoadLevel(int index) { SceneManager.LoadScene(index); }
	}

	// Kept in a file in persistentDataPath, read again when that folder changes.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string folder;

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (folder != Application.persistentDataPath)
				{
					folder = Application.persistentDataPath;
					prefs = File.Exists(FilePath)
						? File.ReadAllLines(FilePath).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
						: new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static int GetInt(string key, int value = 0) { return HasKey(key) ? int.Parse(prefs[key], CultureInfo.InvariantCulture) : value; }
		public static float GetFloat(string key, float value = 0) { return HasKey(key) ? float.Parse(prefs[key], CultureInfo.InvariantCulture) : value; }
		public static string GetString(string key, string value = "") { return HasKey(key) ? prefs[key] : value; }
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Prefs[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Prefs[key] = value; }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Prefs.Select(p => p.Key + "\t" + p.Value));
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex;
		public string name;
	}

	// Loads happen at the end of the frame.
	public static class SceneManager
	{
		public static Scene GetActiveScene() { return Engine.active; }
		public static void LoadScene(int index) { Engine.next = index; }
		public static void LoadScene(string name) { LoadScene(Engine.IndexOf(name)); }
		/// <summary>
		/// In this stub the async loads return nothing and wait for the frame's end, like
		/// LoadScene. In Unity they return an AsyncOperation and load in the background.
		/// </summary>
		public static void LoadSceneAsync(int index) { LoadScene(index); }
		public static void LoadSceneAsync(string name) { LoadScene(name); }
	}
}
