// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum Space { World, Self }

	public class Object {
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName;
		[NonSerialized] public HideFlags hideFlags;

		public string name {
			get { return this is Component c ? c.gameObject.name : objectName; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}

		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) continue;
				Component c = go.GetComponent(type);
				if (c) return c;
			}
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			return Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfValue = true;
		[NonSerialized] internal bool isPrefab;
		[NonSerialized] internal Scene scene;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			Transform t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			t.gameObject = this;
			this.components.Add(t);
			Engine.OnCreated(this);
			foreach (Type type in components)
				if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
		}
		internal GameObject(string name, Transform transform) {
			this.name = name;
			transform.gameObject = this;
			components.Add(transform);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy {
			get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (activeSelfValue == value) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (was != activeInHierarchy) Engine.OnActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.OnComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			Collect(transform, includeInactive, found, true);
			return found.ToArray();
		}
		// The object itself is always searched, whatever its parents; below it only active children, unless asked.
		static void Collect<T>(Transform t, bool includeInactive, List<T> found, bool self) {
			if (!includeInactive && !self && !t.gameObject.activeSelf) return;
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, found, false);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null) return found;
			return default(T);
		}

		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy && (go.name == name || (name.Contains("/") && go.PathName().EndsWith("/" + name.TrimStart('/')))))
					return go;
			return null;
		}
		internal string PathName() { return (transform.parent ? transform.parent.gameObject.PathName() : "") + "/" + name; }
	}

	public class Component : Object {
		[NonSerialized] public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {
		[SerializeField] bool m_Enabled = true;
		/// <summary>
		/// Setting enabled only stores the flag in this stub. Unity also calls OnEnable or
		/// OnDisable on a script whose GameObject is active in the hierarchy.
		/// </summary>
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component, IEnumerable {
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			Vector3 p = position; Quaternion r = rotation;
			Engine.Reparent(this, newParent);
			// Only the world position and rotation are restored. Unity also changes localScale so
			// that lossyScale stays the same, which this stub does not do.
			if (worldPositionStays) { position = p; rotation = r; }
		}

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition {
			// anchoredPosition is read and written as the x and y of localPosition, and the
			// anchors and pivot are ignored. In Unity it is measured from the anchors' reference
			// point, so the two values differ under many anchor layouts.
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		/// <summary>
		/// The size comes from sizeDelta alone. In Unity, sizeDelta is added to the parent's size
		/// scaled by the gap between anchorMax and anchorMin, so stretched anchors give a different
		/// rect there.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}
}
