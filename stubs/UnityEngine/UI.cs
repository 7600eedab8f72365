// A plain stand-in for the Unity engine's UI, not the engine: the widgets and events that the
// project's code and the player use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class UnityEvent
	{
		List<Action> listeners = new List<Action>();
		public void AddListener(Action call) { listeners.Add(call); }
		public void Invoke() { foreach (Action call in listeners.ToArray()) call(); }
	}

	public class UnityEvent<T>
	{
		List<Action<T>> listeners = new List<Action<T>>();
		public void AddListener(Action<T> call) { listeners.Add(call); }
		public void Invoke(T value) { foreach (Action<T> call in listeners.ToArray()) call(value); }
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
		public FontStyle fontStyle;
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Selectable : Component
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Selectable
	{
		bool on = true;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		public bool isOn
		{
			get { return on; }
			set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
		}
	}

	public class Slider : Selectable
	{
		float current;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();
		public float value
		{
			get { return current; }
			// The value is stored unclamped here, unlike Unity's Slider, which clamps it between
			// minValue and maxValue and rounds it when wholeNumbers is set.
			set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
		}
	}
}
