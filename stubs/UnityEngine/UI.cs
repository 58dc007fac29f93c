// Stand-in for Unity UI (UnityEngine.UI) and UnityEvent: the widgets hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class PersistentCall {
		public Object target;
		public string methodName;
	}

	[Serializable]
	public class UnityEvent {
		// Calls set up in the scene (copied and re-pointed by Instantiate), and calls added at run time (not copied).
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> runtimeCalls = new List<UnityAction>();

		public void AddPersistentListener(UnityAction call) { persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name }); }
		public void AddListener(UnityAction call) { runtimeCalls.Add(call); }
		public void RemoveListener(UnityAction call) { runtimeCalls.Remove(call); }
		public void RemoveAllListeners() { runtimeCalls.Clear(); }
		public void Invoke() {
			foreach (PersistentCall call in persistentCalls.ToArray()) {
				if (!call.target) continue;
				MethodInfo m = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
				Engine.Guard(() => m.Invoke(call.target, null));
			}
			foreach (UnityAction call in runtimeCalls.ToArray()) Engine.Guard(() => call());
		}
	}
}

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		static readonly Material defaultMaterial = new Material("Default UI Material");
		public Color color = Color.white;
		[SerializeField] Material m_Material;
		public Material material { get { return m_Material ?? defaultMaterial; } set { m_Material = value; } }
		public Material materialForRendering { get { return material; } }
	}
	public class Text : Graphic { public string text = ""; }
	public class Image : Graphic { public float fillAmount = 1f; }
	public class RawImage : Graphic { public Texture texture; }

	public class Button : Behaviour {
		[Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
		// The player's click: onClick fires only while the button is enabled, interactable and active in the hierarchy.
		public bool Click() {
			if (!isActiveAndEnabled || !interactable) return false;
			onClick.Invoke();
			return true;
		}
	}
	public class ScrollRect : Behaviour { public Vector2 normalizedPosition = Vector2.up; }
	public class GridLayoutGroup : Behaviour { public Vector2 cellSize = new Vector2(100, 100); }
}
