// Stand-in for DOTween (DG.Tweening): the Set…/On…/From settings, Sequence building, Kill / IsPlaying / WaitForCompletion.
using UnityEngine;

namespace DG.Tweening {
	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { if (t != null) { t.ease = ease; t.overshoot = overshoot; } return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = delay; return t; }
		// Loops on a Sequence are not played (src/ never loops one).
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
			if (t != null && !(t is Sequence) && !t.started) { t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops; t.loopType = loopType; }
			return t;
		}
		public static T SetRelative<T>(this T t) where T : Tween { if (t != null && !t.started) t.relative = true; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.unscaled = isIndependentUpdate; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
		public static T From<T>(this T t) where T : Tween { (t as Tweener)?.MakeFrom(); return t; }

		public static Sequence Append(this Sequence s, Tween t) { if (s != null && t != null) s.Add(s.duration, t, null); return s; }
		public static Sequence AppendInterval(this Sequence s, float interval) { if (s != null) s.duration += interval; return s; }
		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { if (s != null && callback != null) s.Add(s.duration, null, callback); return s; }
		public static Sequence Insert(this Sequence s, float atPosition, Tween t) { if (s != null && t != null) s.Add(atPosition, t, null); return s; }
		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { if (s != null && callback != null) s.Add(atPosition, null, callback); return s; }
	}

	public static class TweenExtensions {
		public static void Kill(this Tween t, bool complete = false) {
			if (t == null || !t.alive) return;
			if (complete) { t.Complete(); DOTween.Flush(); } else t.Stop();
		}
		public static bool IsPlaying(this Tween t) => t != null && t.alive;
		public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
	}

	// Keeps a coroutine waiting while the tween is alive and not complete.
	public sealed class TweenWait : CustomYieldInstruction {
		readonly Tween tween;
		public TweenWait(Tween tween) { this.tween = tween; }
		public override bool keepWaiting => tween != null && tween.alive;
	}
}
