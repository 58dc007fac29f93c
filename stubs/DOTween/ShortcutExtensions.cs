// Stand-in for DOTween (DG.Tweening): the DO… shortcuts on Transform, RectTransform, Graphic, Material and Camera, and DOKill / DOComplete.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class ShortcutExtensions {
		static readonly Func<float, float, float, float> LerpF = (a, b, p) => a + (b - a) * p;
		static readonly Func<float, float, float> AddF = (s, g) => s + g;
		static readonly Func<Vector3, Vector3, float, Vector3> LerpV3 = (a, b, p) => a + (b - a) * p;
		static readonly Func<Vector3, Vector3, Vector3> AddV3 = (s, g) => s + g;
		static readonly Func<Vector2, Vector2, float, Vector2> LerpV2 = (a, b, p) => a + (b - a) * p;
		static readonly Func<Vector2, Vector2, Vector2> AddV2 = (s, g) => s + g;
		static readonly Func<Color, Color, float, Color> LerpC = (a, b, p) => a + (b - a) * p;
		static readonly Func<Color, Color, Color> AddC = (s, g) => s + g;

		static Tweener F(object target, DOGetter<float> g, DOSetter<float> s, float end, float duration) => DOTween.Make(target, g, s, end, duration, LerpF, AddF);
		static Tweener V3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration) => DOTween.Make(target, g, s, end, duration, LerpV3, AddV3);
		static Tweener C(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float duration) => DOTween.Make(target, g, s, end, duration, LerpC, AddC);

		// Transform
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) => V3(t, () => t.position, v => t.position = v, endValue, duration);
		public static Tweener DOMoveY(this Transform t, float endValue, float duration) =>
			F(t, () => t.position.y, y => { Vector3 p = t.position; p.y = y; t.position = p; }, endValue, duration);
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) => V3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) =>
			F(t, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration);
		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) =>
			F(t, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration);
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => V3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
		public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);

		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
			if (mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd) {
				bool local = mode == RotateMode.LocalAxisAdd;
				var tw = DOTween.Make<Quaternion>(t, () => local ? t.localRotation : t.rotation, q => { if (local) t.localRotation = q; else t.rotation = q; }, Quaternion.identity, duration, null, null);
				tw.lerp = (a, b, p) => local ? a * Quaternion.Euler(endValue * p) : Quaternion.Euler(endValue * p) * a;
				tw.absolute = (s, g) => tw.lerp(s, s, 1f);
				tw.noFrom = true;
				return tw;
			}
			return Euler(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, mode == RotateMode.Fast);
		}
		/// <summary>
		/// Only Fast changes anything here: LocalAxisAdd and WorldAxisAdd run as plain Euler tweens
		/// in this stub, unlike DOTween, where they add the rotation about the axes as DORotate
		/// does above.
		/// </summary>
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			Euler(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, mode == RotateMode.Fast);
		public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) =>
			DOTween.Make(t, () => t.rotation, q => t.rotation = q, endValue, duration, (a, b, p) => Quaternion.Slerp(a, b, p), (s, g) => s * g);

		// Euler angles, interpolated component by component; Fast takes each axis the short way round unless relative.
		static Tweener Euler(Transform t, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 endValue, float duration, bool shortest) {
			var tw = DOTween.Make(t, g, s, endValue, duration, null, AddV3);
			tw.lerp = (a, b, p) => a + (shortest && !tw.relative ? new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) : b - a) * p;
			return tw;
		}
		static float Wrap(float d) { d %= 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
			Punch(t, () => t.localPosition, v => t.localPosition = v, punch, duration, vibrato, elasticity);
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
			Punch(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato, elasticity);
		// Oscillates about the start with a decaying swing (vibrato half-waves, the backswings scaled by elasticity) and ends at the start.
		static Tweener Punch(Transform t, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 punch, float duration, int vibrato, float elasticity) {
			int waves = Math.Max(1, vibrato);
			float back = Math.Clamp(elasticity, 0f, 1f);
			var tw = DOTween.Make(t, g, s, punch, duration, (a, b, p) => {
				float w = MathF.Sin(MathF.PI * waves * p);
				return a + punch * ((w < 0f ? w * back : w) * (1f - p));
			}, null);
			tw.absolute = (start, given) => start;
			tw.noFrom = true;
			tw.ease = Ease.Linear;
			return tw;
		}

		// RectTransform
		public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) =>
			DOTween.Make(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, LerpV2, AddV2);
		public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration) =>
			F(t, () => t.anchoredPosition.x, x => { Vector2 p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }, endValue, duration);
		public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) =>
			F(t, () => t.anchoredPosition.y, y => { Vector2 p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, endValue, duration);

		// Graphic, Material, Camera
		public static Tweener DOFade(this Graphic g, float endValue, float duration) => DOTween.Alpha(g, () => g.color, c => g.color = c, endValue, duration);
		public static Tweener DOColor(this Graphic g, Color endValue, float duration) => C(g, () => g.color, c => g.color = c, endValue, duration);
		public static Tweener DOFade(this Material m, float endValue, float duration) => DOTween.Alpha(m, () => m.color, c => m.color = c, endValue, duration);
		public static Tweener DOColor(this Material m, Color endValue, float duration) => C(m, () => m.color, c => m.color = c, endValue, duration);
		public static Tweener DOColor(this Material m, Color endValue, string property, float duration) =>
			C(m, () => m.GetColor(property), c => m.SetColor(property, c), endValue, duration);
		public static Tweener DOColor(this Camera cam, Color endValue, float duration) => C(cam, () => cam.backgroundColor, c => cam.backgroundColor = c, endValue, duration);

		// Kill / complete every tween whose target is this object.
		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
		public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
		public static int DOComplete(this Component target) => DOTween.Complete(target);
		public static int DOComplete(this Material target) => DOTween.Complete(target);
	}
}
