// Stand-in for DOTween (DG.Tweening): delegates, enums, Tween / Tweener / Sequence and the manager stepped by the engine each frame.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace DG.Tweening {
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash }
	// Incremental is played as Restart (src/ never uses it).
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	public abstract class Tween {
		public object target;
		internal float delay, duration, time, overshoot = 1.70158f;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool relative, unscaled, started, killed, complete;
		internal TweenCallback onComplete;
		internal Sequence parent;

		internal bool alive => !killed && !complete;
		internal bool targetGone => target is UnityEngine.Object o && o == null;
		internal virtual float span => delay + duration * Math.Max(loops, 1);
		internal abstract void Begin();
		internal abstract void Render(float t, bool done);

		// Moves the tween to `to` seconds after its creation (delay included).
		internal void Goto(float to) {
			if (!alive) return;
			if (targetGone) { Stop(); return; }
			time = to;
			if (to < delay) return;
			if (!started) { started = true; if (!Guard(Begin)) return; }
			float t = to - delay;
			bool done = duration <= 0f || loops >= 0 && t >= duration * loops;
			if (Guard(() => Render(t, done)) && done && alive) Finish();
		}
		internal void Complete() {
			if (!alive) return;
			if (targetGone) { Stop(); return; }
			if (!started) { started = true; if (!Guard(Begin)) return; }
			if (!Guard(() => Render(float.PositiveInfinity, true)) || !alive) return;
			// A tween with endless loops is set to its end value and then killed without
			// OnComplete in this stub, unlike DOTween, where completing such a tween has no
			// effect.
			if (loops < 0) Stop(); else Finish();
		}
		internal virtual void Stop() { killed = true; DOTween.active.Remove(this); }
		void Finish() { complete = true; DOTween.active.Remove(this); DOTween.Invoke(onComplete); }
		bool Guard(Action a) {
			try { a(); return true; } catch (Exception e) { DOTween.errors.Add(e); Stop(); return false; }
		}
	}

	public abstract class Tweener : Tween {
		internal abstract void MakeFrom();
	}

	internal sealed class TweenerCore<T> : Tweener {
		internal DOGetter<T> getter;
		internal DOSetter<T> setter;
		internal T start, end, given;
		internal Func<T, T, float, T> lerp;
		internal Func<T, T, T> add, absolute; // end from (start, given): relative / plain (null = given)
		internal bool noFrom, fromSet;

		internal override void Begin() {
			if (fromSet) return;
			start = getter();
			end = relative && add != null ? add(start, given) : absolute != null ? absolute(start, given) : given;
		}
		internal override void Render(float t, bool done) {
			int loop; float f;
			if (done) { loop = Math.Max(loops, 1) - 1; f = 1f; } else { float x = t / duration; loop = (int)x; f = x - loop; }
			if (loopType == LoopType.Yoyo && (loop & 1) == 1) f = 1f - f;
			setter(f >= 1f ? end : f <= 0f ? start : lerp(start, end, Eases.Eval(ease, f, overshoot)));
		}
		internal override void MakeFrom() {
			if (noFrom || started || fromSet) return;
			T cur = getter();
			start = relative && add != null ? add(cur, given) : given;
			end = cur;
			fromSet = true;
			setter(start);
		}
	}

	public sealed class Sequence : Tween {
		sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
		readonly List<Item> items = new List<Item>();

		internal override float span => delay + duration;
		internal void Add(float at, Tween t, TweenCallback callback) {
			if (t != null) {
				if (t.loops < 0) t.loops = 1;
				DOTween.active.Remove(t);
				t.parent = this;
				duration = Math.Max(duration, at + t.span);
			} else duration = Math.Max(duration, at);
			int i = items.Count;
			while (i > 0 && items[i - 1].at > at) i--;
			items.Insert(i, new Item { at = at, tween = t, callback = callback });
		}
		internal override void Begin() { }
		internal override void Render(float t, bool done) {
			foreach (Item it in items.ToArray()) {
				if (!alive) return;
				if (!done && t < it.at) break;
				if (it.tween != null) it.tween.Goto(done ? float.PositiveInfinity : t - it.at);
				else if (!it.fired) { it.fired = true; DOTween.Invoke(it.callback); }
			}
		}
		internal override void Stop() {
			base.Stop();
			foreach (Item it in items) if (it.tween != null && it.tween.alive) it.tween.Stop();
		}
	}

	public static class DOTween {
		internal static readonly List<Tween> active = new List<Tween>();
		internal static readonly List<Exception> errors = new List<Exception>();
		static bool updating;

		public static Sequence Sequence() { var s = new Sequence(); active.Add(s); return s; }
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
			Make(null, getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p, (s, g) => s + g);
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
			Make(null, getter, setter, endValue, duration, (a, b, p) => (int)Math.Round(a + (b - a) * p), (s, g) => s + g);
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
			Make(null, () => startValue, setter, endValue, duration, (a, b, p) => a + (b - a) * p, (s, g) => s + g);
		public static Tweener ToAlpha(DOGetter<UnityEngine.Color> getter, DOSetter<UnityEngine.Color> setter, float endValue, float duration) =>
			Alpha(null, getter, setter, endValue, duration);

		public static int Kill(object target, bool complete = false) {
			int n = 0;
			foreach (Tween t in active.ToArray()) if (t.alive && t.parent == null && ReferenceEquals(t.target, target)) { n++; if (complete) t.Complete(); else t.Stop(); }
			Flush();
			return n;
		}
		public static int Complete(object target) {
			int n = 0;
			foreach (Tween t in active.ToArray()) if (t.alive && t.parent == null && ReferenceEquals(t.target, target)) { n++; t.Complete(); }
			Flush();
			return n;
		}
		public static int KillAll(bool complete = false) {
			Tween[] all = active.ToArray();
			foreach (Tween t in all) if (complete) t.Complete(); else t.Stop();
			active.Clear();
			if (complete) Flush(); else errors.Clear();
			return all.Length;
		}
		// Called once a frame by the engine; deltaTime is already scaled by Time.timeScale.
		public static void ManualUpdate(float deltaTime, float unscaledDeltaTime) {
			updating = true;
			// Every top-level tween is stepped here, unlike DOTween, whose ManualUpdate steps only
			// tweens set to the manual update type.
			try { foreach (Tween t in active.ToArray()) if (t.alive && t.parent == null) t.Goto(t.time + (t.unscaled ? unscaledDeltaTime : deltaTime)); }
			finally { updating = false; }
			Flush();
		}

		internal static TweenerCore<T> Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add) {
			var t = new TweenerCore<T> { target = target, getter = getter, setter = setter, given = endValue, duration = duration, lerp = lerp, add = add };
			active.Add(t);
			return t;
		}
		// Tweens only the alpha channel, leaving r, g, b as they are when each frame is written.
		internal static TweenerCore<float> Alpha(object target, DOGetter<UnityEngine.Color> getter, DOSetter<UnityEngine.Color> setter, float endAlpha, float duration) =>
			Make(target, () => getter().a, a => { UnityEngine.Color c = getter(); c.a = a; setter(c); }, endAlpha, duration, (a, b, p) => a + (b - a) * p, (s, g) => s + g);
		internal static void Invoke(TweenCallback callback) {
			if (callback == null) return;
			try { callback(); } catch (Exception e) { errors.Add(e); }
		}
		// Errors in callbacks, getters and setters do not stop the other tweens; they are rethrown when the outermost call ends.
		internal static void Flush() {
			if (errors.Count == 0 || updating) return;
			Exception[] all = errors.ToArray();
			errors.Clear();
			if (all.Length == 1) ExceptionDispatchInfo.Capture(all[0]).Throw();
			throw new AggregateException(all);
		}
	}

	internal static class Eases {
		const float PI = MathF.PI;
		internal static float Eval(Ease ease, float x, float s) {
			switch (ease) {
				case Ease.InSine: return 1f - MathF.Cos(x * PI / 2f);
				case Ease.OutSine: return MathF.Sin(x * PI / 2f);
				case Ease.InOutSine: return -(MathF.Cos(PI * x) - 1f) / 2f;
				case Ease.InQuad: return In(x, 2);
				case Ease.Unset: case Ease.OutQuad: return Out(x, 2);
				case Ease.InOutQuad: return InOut(x, 2);
				case Ease.InCubic: return In(x, 3);
				case Ease.OutCubic: return Out(x, 3);
				case Ease.InOutCubic: return InOut(x, 3);
				case Ease.InQuart: return In(x, 4);
				case Ease.OutQuart: return Out(x, 4);
				case Ease.InOutQuart: return InOut(x, 4);
				case Ease.InQuint: return In(x, 5);
				case Ease.OutQuint: return Out(x, 5);
				case Ease.InOutQuint: return InOut(x, 5);
				case Ease.InExpo: return MathF.Pow(2f, 10f * x - 10f);
				case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * x);
				case Ease.InOutExpo: return x < 0.5f ? MathF.Pow(2f, 20f * x - 10f) / 2f : (2f - MathF.Pow(2f, -20f * x + 10f)) / 2f;
				case Ease.InCirc: return 1f - MathF.Sqrt(1f - x * x);
				case Ease.OutCirc: return MathF.Sqrt(1f - (x - 1f) * (x - 1f));
				case Ease.InOutCirc: return x < 0.5f ? (1f - MathF.Sqrt(1f - 4f * x * x)) / 2f : (MathF.Sqrt(1f - (2f * x - 2f) * (2f * x - 2f)) + 1f) / 2f;
				// The elastic curves keep a fixed amplitude and period and ignore s in this stub,
				// unlike DOTween, which takes amplitude and period settings for Elastic eases.
				case Ease.InElastic: return -MathF.Pow(2f, 10f * x - 10f) * MathF.Sin((10f * x - 10.75f) * 2f * PI / 3f);
				case Ease.OutElastic: return MathF.Pow(2f, -10f * x) * MathF.Sin((10f * x - 0.75f) * 2f * PI / 3f) + 1f;
				case Ease.InOutElastic: {
					float k = MathF.Sin((20f * x - 11.125f) * 2f * PI / 4.5f);
					return x < 0.5f ? -MathF.Pow(2f, 20f * x - 10f) * k / 2f : MathF.Pow(2f, -20f * x + 10f) * k / 2f + 1f;
				}
				case Ease.InBack: return (s + 1f) * x * x * x - s * x * x;
				case Ease.OutBack: { float y = x - 1f; return 1f + (s + 1f) * y * y * y + s * y * y; }
				case Ease.InOutBack: {
					float c = s * 1.525f;
					return x < 0.5f ? 4f * x * x * ((c + 1f) * 2f * x - c) / 2f : ((2f * x - 2f) * (2f * x - 2f) * ((c + 1f) * (2f * x - 2f) + c) + 2f) / 2f;
				}
				case Ease.InBounce: return 1f - Bounce(1f - x);
				case Ease.OutBounce: return Bounce(x);
				case Ease.InOutBounce: return x < 0.5f ? (1f - Bounce(1f - 2f * x)) / 2f : (1f + Bounce(2f * x - 1f)) / 2f;
				// Flash, InFlash, OutFlash and InOutFlash land here and run linear in this stub,
				// unlike DOTween, which gives them a flashing curve.
				default: return x;
			}
		}
		static float In(float x, int n) => MathF.Pow(x, n);
		static float Out(float x, int n) => 1f - MathF.Pow(1f - x, n);
		static float InOut(float x, int n) => x < 0.5f ? MathF.Pow(2f, n - 1) * MathF.Pow(x, n) : 1f - MathF.Pow(2f - 2f * x, n) / 2f;
		static float Bounce(float x) {
			const float n = 7.5625f, d = 2.75f;
			if (x < 1f / d) return n * x * x;
			if (x < 2f / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
			if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
			x -= 2.625f / d; return n * x * x + 0.984375f;
		}
	}
}
