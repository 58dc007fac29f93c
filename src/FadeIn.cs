/*
 * Fades a UI graphic in or out. A graphic whose material is named BlurredUI instead tints its
 * rendering material and ramps the main camera's SuperBlur settings. For other graphics,
 * CreateTweeners builds alpha fades for the graphic and, when present, its SmoothOutline. Appear
 * plays them reversed with From so the alpha rises from zero, while Disappear plays them forwards
 * to zero. All tweens run on unscaled time, and each delay adds an optional half-second inherent
 * delay to the inspector delay or an override.
 */
using DG.Tweening;
using SuperBlur;
using UnityEngine;
using UnityEngine.UI;
public class FadeIn : MonoBehaviour {
	public float delay;
	public float duration = 0.5f;
	[Space]
	public bool playOnAwake = true;
	private readonly static Color blurMaterialColor = new Color(0.51f, 0.51f, 0.51f);
	private const float INHERENT_DELAY = 0.5f;
	private void Awake() {
		if (playOnAwake) Appear(true);
	}
	public void Appear(bool withInherentDelay = false) {
		Graphic graphic = GetComponent<Graphic>();
		bool blurred = graphic.material.name == "BlurredUI";
		// A running fade is finished first, so it cannot overwrite the colour set below.
		graphic.DOComplete();
		if (blurred) {
			//Blur in
			// The colour goes from white to grey while the camera blur ramps up in parallel. Only
			// the colour tween honours the delay.
			graphic.materialForRendering.color = Color.white;
			graphic.materialForRendering.DOColor(blurMaterialColor, duration).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + delay).SetUpdate(true);
			SuperBlur.SuperBlur blur = Camera.main.GetComponent<SuperBlur.SuperBlur>();
			// The blur goes to interpolation 1, downsample 2 and iterations 2; Disappear tweens
			// the same three back to 0.
			DOTween.To(() => blur.interpolation, x => blur.interpolation = x, 1, duration).SetUpdate(true);
			DOTween.To(() => blur.downsample, x => blur.downsample = x, 2, duration).SetUpdate(true);
			DOTween.To(() => blur.iterations, x => blur.iterations = x, 2, duration).SetUpdate(true);
		} else {
			// This is the fade-in's end colour, black at 0.66 alpha; From makes the tweens start
			// at alpha 0 and end here.
			graphic.color = new Color(0, 0, 0, 0.66f);
			foreach (Tweener tweener in CreateTweeners(withInherentDelay)) {
				// The outline entry is null when the object has no SmoothOutline.
				if (tweener != null) tweener.From();
			}
		}
	}
	public void Disappear(bool withInherentDelay = false, float delay = -1) {
		Graphic graphic = GetComponent<Graphic>();
		bool blurred = graphic.material.name == "BlurredUI";
		if (blurred) {
			//Blur Out
			graphic.DOComplete();
			graphic.materialForRendering.color = blurMaterialColor;
			graphic.materialForRendering.DOColor(Color.white, duration).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delay != -1 ? delay : this.delay)).SetUpdate(true);
			SuperBlur.SuperBlur blur = Camera.main.GetComponent<SuperBlur.SuperBlur>();
			DOTween.To(() => blur.interpolation, x => blur.interpolation = x, 0, duration).SetUpdate(true);
			DOTween.To(() => blur.downsample, x => blur.downsample = x, 0, duration).SetUpdate(true);
			DOTween.To(() => blur.iterations, x => blur.iterations = x, 0, duration).SetUpdate(true);
		} else {
			// Played forwards, the returned tweens fade from the current alpha to 0; a delay of -1
			// falls back to the inspector delay.
			CreateTweeners(withInherentDelay, delay);
		}
	}
	private Tweener[] CreateTweeners(bool withInherentDelay = false, float delayOverride = -1) {
		Graphic graphic = GetComponent<Graphic>();
		SmoothOutline outline = GetComponent<SmoothOutline>();
		graphic.DOComplete();
		return new Tweener[] {
			graphic.DOFade(0, duration).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delayOverride != -1 ? delayOverride : delay)).SetUpdate(true),
			outline ? DOTween.ToAlpha(() => outline.effectColor, x => outline.effectColor = x, 0, duration).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delayOverride != -1 ? delayOverride : delay)).SetUpdate(true) : null
		};
	}
}
