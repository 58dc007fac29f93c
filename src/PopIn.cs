/*
 * Moves a UI element between a fixed offscreen anchored position and the position it had at Awake,
 * with a slight overshoot, on unscaled time.
 */
using DG.Tweening;
using UnityEngine;
public class PopIn : MonoBehaviour {
	public float delay;
	[Space]
	public Vector2 offscreenPosition;
	public float duration = 0.5f;
	[Space]
	public bool playOnAwake = true;
	private RectTransform rectTransform;
	private Vector2 designPosition;
	private void Awake() {
		rectTransform = GetComponent<RectTransform>();
		designPosition = rectTransform.anchoredPosition;
		if (playOnAwake) Appear();
	}
	public void Appear(float delay = -1) {
		rectTransform.anchoredPosition = offscreenPosition;
		// A delay of -1 means the inspector delay is used instead.
		rectTransform.DOAnchorPos(designPosition, duration).SetEase(Ease.OutBack, 1.2f).SetDelay(delay != -1 ? delay : this.delay).SetUpdate(true);
	}
	public void Disappear(float delayOverride = -1) {
		// The element is snapped to its design position first, so the exit always starts there.
		rectTransform.anchoredPosition = designPosition;
		rectTransform.DOAnchorPos(offscreenPosition, duration).SetEase(Ease.OutBack, 1.2f).SetDelay(delayOverride != -1 ? delayOverride : delay).SetUpdate(true);
	}
}
