// A plain stand-in for the Unity engine's objects, not the engine: only what the project's code
// calls, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None, HideAndDontSave = 61 }

	public class Object
	{
		public string name;
		public HideFlags hideFlags;
		[NonSerialized] internal bool destroyed;

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		/// <summary>
		/// In this stub destruction happens at once and OnDestroy is never called. Unity destroys
		/// the object after the current update loop and calls OnDestroy.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				foreach (Transform t in g.transform.children.ToArray()) Destroy(t.gameObject);
				foreach (Component c in g.components) Destroy(c);
				g.transform.SetParent(null);
				Engine.objects.Remove(g);
			}
			if (o is Behaviour b) b.enabled = false;
			o.destroyed = true;
		}

		public static void DestroyImmediate(Object o) { Destroy(o); }

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		// Copies the tree with its components; fields of value types, strings and Object
		// references are copied, references into the tree pointing at their copies.
		public static GameObject Instantiate(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			Engine.holding++;
			GameObject clone = Clone(original, map);
			foreach (KeyValuePair<Object, Object> p in map) Copy(p.Key, p.Value, map);
			clone.name = original.name + "(Clone)";
			Engine.holding--;
			Engine.Flush();
			return clone;
		}

		static GameObject Clone(GameObject o, Dictionary<Object, Object> map)
		{
			GameObject c = new GameObject(o.name);
			map[o] = c;
			foreach (Component k in o.components) map[k] = k is Transform ? c.transform : c.Add(k.GetType());
			foreach (Transform t in o.transform.children) Clone(t.gameObject, map).transform.SetParent(c.transform);
			return c;
		}

		static void Copy(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
					object v = f.GetValue(from);
					if (typeof(Object).IsAssignableFrom(f.FieldType))
						f.SetValue(to, v != null && map.TryGetValue((Object)v, out Object m) ? m : v);
					else if (f.FieldType.IsValueType || f.FieldType == typeof(string))
						f.SetValue(to, v);
				}
		}
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			// In this stub every new object gets a RectTransform. Unity gives a plain Transform.
			Add(typeof(RectTransform));
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (!transform.parent || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Here SetActive only stores the flag. Unity also calls OnEnable or OnDisable on the
		/// object's behaviours.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		internal Component Add(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.owner = this;
			components.Add(c);
			Engine.Born(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault(c => c);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T found = GetComponent<T>();
			for (int i = 0; !found && i < transform.childCount; i++)
				found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
			return found;
		}

		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
	}

	public class Transform : Component
	{
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform p)
		{
			if (parentTransform) parentTransform.children.Remove(this);
			parentTransform = p;
			if (p) p.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
	}

	public class Behaviour : Component
	{
		bool on = true;
		public bool enabled
		{
			get { return on; }
			set
			{
				// In this stub only disabling sends a message. Unity also calls OnEnable when a
				// behaviour is enabled.
				if (on && !value && gameObject.activeInHierarchy) Engine.Call(this, "OnDisable");
				on = value;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool started;
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(routine); }
	}

	public class Camera : Behaviour
	{
		// The image the camera draws into; Graphics.Blit leaves its material on it.
		public RenderTexture targetTexture = new RenderTexture();
	}

	public class Canvas : Component { }

	public class CanvasGroup : Component
	{
		public float alpha = 1;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
