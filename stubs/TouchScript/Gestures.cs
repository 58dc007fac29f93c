// Stand-in for TouchScript gestures: no touch input, the start performs a gesture by calling Tap, LongPress or Flick.
using System;
using UnityEngine;

namespace TouchScript.Gestures {
	public abstract class Gesture : MonoBehaviour {
		protected bool Recognizes(string what) {
			if (enabled) return true;
			Debug.Log("[touch] " + what + " ignored: gesture disabled");
			return false;
		}
	}

	public class TapGesture : Gesture {
		public event EventHandler<EventArgs> Tapped;

		public void Tap() {
			if (Recognizes("tap")) Tapped?.Invoke(this, EventArgs.Empty);
		}
	}

	public class LongPressGesture : Gesture {
		public event EventHandler<EventArgs> LongPressed;

		public void LongPress() {
			if (Recognizes("long press")) LongPressed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class FlickGesture : Gesture {
		public event EventHandler<EventArgs> Flicked;

		public Vector2 ScreenFlickVector { get; private set; }

		public void Flick(Vector2 screenVector) {
			if (!Recognizes("flick")) return;
			ScreenFlickVector = screenVector;
			Flicked?.Invoke(this, EventArgs.Empty);
		}
	}
}
