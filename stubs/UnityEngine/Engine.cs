// Stand-in for the Unity player loop: scenes, Awake/Start/Update, coroutines, Invoke, Destroy, Instantiate and the frame clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Scene {
		public string name;
		internal List<GameObject> roots = new List<GameObject>();
		internal List<GameObject> prefabs = new List<GameObject>();
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeTime;
		internal int resumeFrame;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class AsyncOperation : CustomYieldInstruction {
		public float progress { get; internal set; }
		public bool isDone { get; internal set; }
		public bool allowSceneActivation = true;
		public override bool keepWaiting { get { return !isDone; } }
	}

	// What the Unity player does for the game: the start registers scenes, marks prefabs and runs frames here.
	public static class Engine {
		class PendingInvoke { public MonoBehaviour owner; public string method; public float time, rate; }
		class PendingLoad { public int index; public AsyncOperation operation; public bool shown; }

		static readonly List<KeyValuePair<string, Action>> buildOrder = new List<KeyValuePair<string, Action>>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static PendingLoad pendingLoad;
		static bool building;

		public static Scene ActiveScene { get; private set; }
		public static int ActiveSceneIndex { get; private set; } = -1;
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static void Reset() {
			if (ActiveScene != null) Unload(ActiveScene);
			ActiveScene = null;
			ActiveSceneIndex = -1;
			buildOrder.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); Exceptions.Clear();
			pendingLoad = null;
			DG.Tweening.DOTween.KillAll();
			Time.Reset();
			Input.Clear();
		}

		public static void RegisterScene(string name, Action build) { buildOrder.Add(new KeyValuePair<string, Action>(name, build)); }
		public static int SceneIndex(string name) { return buildOrder.FindIndex(s => s.Key == name); }
		public static void MarkPrefab(GameObject go) {
			go.isPrefab = true;
			Reparent(go.transform, null);
			go.scene.roots.Remove(go);
			go.scene.prefabs.Add(go);
		}

		public static void LoadScene(int index) { pendingLoad = new PendingLoad { index = index }; }
		public static AsyncOperation LoadSceneAsync(int index) {
			var op = new AsyncOperation();
			pendingLoad = new PendingLoad { index = index, operation = op };
			return op;
		}

		static void Unload(Scene scene) {
			foreach (GameObject go in scene.roots.Concat(scene.prefabs).ToList()) DestroyNow(go);
		}

		// Loads a scene at once: the old one goes, the new one is built, then Awake runs in the scene's object order.
		public static void LoadSceneNow(int index) {
			if (ActiveScene != null) Unload(ActiveScene);
			ActiveScene = new Scene { name = buildOrder[index].Key };
			ActiveSceneIndex = index;
			building = true;
			try { buildOrder[index].Value(); } finally { building = false; }
			foreach (GameObject go in SceneObjects().ToList()) if (go.activeInHierarchy) AwakeObject(go);
		}

		internal static IEnumerable<GameObject> SceneObjects() {
			if (ActiveScene == null) yield break;
			foreach (GameObject root in ActiveScene.roots.ToArray())
				foreach (GameObject go in Walk(root.transform)) yield return go;
		}
		static IEnumerable<GameObject> Walk(Transform t) {
			if (t.gameObject.destroyed) yield break;
			yield return t.gameObject;
			foreach (Transform child in t.children.ToArray())
				foreach (GameObject go in Walk(child)) yield return go;
		}
		static bool InScene(GameObject go) { GameObject root = go.transform.root.gameObject; return !go.destroyed && !root.isPrefab && root.scene == ActiveScene && ActiveScene != null; }

		internal static void OnCreated(GameObject go) {
			go.scene = ActiveScene;
			if (ActiveScene != null) ActiveScene.roots.Add(go);
		}
		internal static void Reparent(Transform t, Transform parent) {
			GameObject go = t.gameObject;
			if (t.parentTransform != null) t.parentTransform.children.Remove(t);
			else if (go.scene != null) go.scene.roots.Remove(go);
			t.parentTransform = parent;
			if (parent != null) { parent.children.Add(t); go.scene = parent.gameObject.scene; }
			else if (!go.isPrefab && go.scene != null) go.scene.roots.Add(go);
		}

		internal static void OnComponentAdded(Component c) {
			if (!(c is MonoBehaviour mb)) return;
			behaviours.Add(mb);
			if (!building && c.gameObject.activeInHierarchy && InScene(c.gameObject)) Awake(mb);
		}

		internal static void OnActiveChanged(GameObject go, bool nowActive) {
			if (!InScene(go) || building) return;
			if (nowActive) { foreach (GameObject g in Walk(go.transform).ToList()) if (g.activeInHierarchy) AwakeObject(g); }
			else coroutines.RemoveAll(c => c.owner.gameObject == go || c.owner.transform.IsChildOf(go.transform));
		}

		static void AwakeObject(GameObject go) {
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				if (!mb.awoken && !mb.destroyed && go.activeInHierarchy) Awake(mb);
		}
		static void Awake(MonoBehaviour mb) { mb.awoken = true; Send(mb, "Awake"); }

		static MethodInfo Message(Type type, string name) {
			if (!messages.TryGetValue(type, out var byName)) messages[type] = byName = new Dictionary<string, MethodInfo>();
			if (byName.TryGetValue(name, out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return byName[name] = found;
		}
		static void Send(MonoBehaviour mb, string name) {
			MethodInfo m = Message(mb.GetType(), name);
			if (m != null) Guard(() => m.Invoke(mb, null));
		}
		internal static void Guard(Action action) {
			try { action(); }
			catch (Exception e) {
				Exception inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
				Exceptions.Add(inner);
				Debug.LogException(inner);
			}
		}

		// One frame of the given real length: Start, Update, Invoke, coroutines, tweens, scene loads, end of frame, destroys.
		public static void RunFrame(float seconds) {
			Time.Advance(seconds);
			// Of Unity's own messages only Awake, Start, Update and OnDestroy are ever sent in
			// this stub; Unity also sends others such as OnEnable, OnDisable, FixedUpdate and
			// LateUpdate, so code in those never runs here.
			var live = behaviours.Where(b => !b.destroyed && InScene(b.gameObject)).ToList();
			foreach (MonoBehaviour mb in live)
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
			foreach (MonoBehaviour mb in live)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Send(mb, "Update");
			RunInvokes();
			RunCoroutines(false);
			Guard(() => DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime));
			RunLoad();
			RunCoroutines(true);
			// Destroys that are due run after the end-of-frame coroutines, so those coroutines
			// still see the objects; Unity destroys before rendering, ahead of WaitForEndOfFrame.
			foreach (var d in destroyQueue.Where(d => d.Value <= Time.time).ToList()) { destroyQueue.Remove(d); if (d.Key) DestroyNow(d.Key); }
			behaviours.RemoveAll(b => b.destroyed);
			Input.EndFrame();
		}

		static void RunLoad() {
			if (pendingLoad == null) return;
			PendingLoad load = pendingLoad;
			// An async load reports 0.9 and is shown that way for a frame before the scene activates.
			if (load.operation != null && load.operation.progress < 0.9f) { load.operation.progress = Mathf.Min(0.9f, load.operation.progress + 0.3f); return; }
			// allowSceneActivation is never read, so the scene activates even when it is false,
			// while Unity holds such a load at 0.9 until it is set.
			if (load.operation != null && !load.shown) { load.shown = true; return; }
			pendingLoad = null;
			LoadSceneNow(load.index);
			if (load.operation != null) { load.operation.progress = 1f; load.operation.isDone = true; }
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive"); return null; }
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			Step(co);
			// A routine that finishes within its first step gives null here, where Unity still
			// returns a Coroutine, so callers must allow for null.
			if (co.done) return null;
			coroutines.Add(co);
			return co;
		}

		static void Step(Coroutine co) {
			while (co.stack.Count > 0) {
				IEnumerator top = co.stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e) { Exceptions.Add(e); Debug.LogException(e); co.done = true; return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				co.waitingOn = y;
				if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
				co.resumeFrame = Time.frameCount + 1;
				return;
			}
			co.done = true;
		}

		static bool Ready(Coroutine co, bool endOfFrame) {
			object y = co.waitingOn;
			if (y is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (y is WaitForSeconds) return Time.time >= co.resumeTime;
			if (y is CustomYieldInstruction c) return !c.keepWaiting;
			if (y is Coroutine other) return other.done;
			return Time.frameCount >= co.resumeFrame;
		}

		static void RunCoroutines(bool endOfFrame) {
			foreach (Coroutine co in coroutines.ToList()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (Ready(co, endOfFrame)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) {
			invokes.Add(new PendingInvoke { owner = owner, method = method, time = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
		static void RunInvokes() {
			foreach (PendingInvoke i in invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList()) {
				if (!invokes.Contains(i)) continue;
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.rate > 0) i.time += i.rate; else invokes.Remove(i);
				MethodInfo m = Message(i.owner.GetType(), i.method);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called."); continue; }
				Guard(() => m.Invoke(i.owner, null));
			}
		}

		// Destroy
		internal static void ScheduleDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				Reparent(go.transform, null);
				if (go.scene != null) { go.scene.roots.Remove(go); go.scene.prefabs.Remove(go); }
				foreach (Component c in go.components) MarkDestroyed(c);
				go.destroyed = true;
			} else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c) { c.gameObject.components.Remove(c); MarkDestroyed(c); }
			else obj.destroyed = true;
		}
		static void MarkDestroyed(Component c) {
			c.destroyed = true;
			if (c is MonoBehaviour mb) { if (mb.awoken) Send(mb, "OnDestroy"); coroutines.RemoveAll(co => co.owner == mb); invokes.RemoveAll(i => i.owner == mb); }
		}

		// Instantiate: copies the hierarchy and the serialized fields, re-pointing references inside it at the copies.
		internal static Object Clone(Object original, Transform parent) {
			if (!(original is GameObject) && !(original is Component)) return (Object)CopySerializable(original, new Dictionary<Object, Object>());
			GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
			copy.name = source.name + "(Clone)";
			copy.scene = ActiveScene;
			if (parent != null) Reparent(copy.transform, parent);
			else if (ActiveScene != null) ActiveScene.roots.Add(copy);
			if (copy.activeInHierarchy && InScene(copy) && !building)
				foreach (GameObject g in Walk(copy.transform).ToList()) if (g.activeInHierarchy) AwakeObject(g);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
			Transform st = source.transform;
			Transform t = (Transform)Activator.CreateInstance(st.GetType(), true);
			CopyFields(st, t, st.GetType(), map);
			var copy = new GameObject(source.name, t) { layer = source.layer, tag = source.tag, activeSelfValue = source.activeSelfValue };
			map[source] = copy;
			map[st] = t;
			foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed)) {
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
				if (cc is MonoBehaviour mb) behaviours.Add(mb);
			}
			foreach (Transform child in st.children) {
				GameObject cg = CopyTree(child.gameObject, map);
				cg.transform.parentTransform = t;
				t.children.Add(cg.transform);
			}
			return copy;
		}

		static bool Serialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField));
		}
		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map) {
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) {
						object value = f.GetValue(from);
						if (value == null || IsSerializableType(value.GetType())) f.SetValue(to, CopyValue(value, map));
					}
		}
		static bool IsSerializableType(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t);
		}
		static object CopyValue(object value, Dictionary<Object, Object> map) {
			switch (value) {
			case null: return null;
			case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
			case string s: return s;
			case Array a:
				Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
				return arr;
			case IList list:
				IList copy = (IList)Activator.CreateInstance(list.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			return value.GetType().IsValueType ? value : CopySerializable(value, map);
		}
		static object CopySerializable(object value, Dictionary<Object, Object> map) {
			object copy = Activator.CreateInstance(value.GetType(), true);
			CopyFields(value, copy, value.GetType(), map);
			return copy;
		}

		internal static bool IsChildOf(this Transform t, Transform ancestor) {
			for (; t != null; t = t.parentTransform) if (t == ancestor) return true;
			return false;
		}

	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
		/// <summary>
		/// An unknown name gives index -1 from SceneIndex, so this load, and LoadSceneAsync by
		/// name, throws ArgumentOutOfRangeException inside RunFrame when it comes due; Unity logs
		/// an error and stays in the current scene.
		/// </summary>
		public static void LoadScene(string sceneName) { Engine.LoadScene(Engine.SceneIndex(sceneName)); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(Engine.SceneIndex(sceneName)); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.LoadSceneAsync(sceneBuildIndex); }
	}
}
