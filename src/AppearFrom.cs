/*
 * Slides a UI element between a point off one side and its laid-out position, along one chosen
 * axis, using DOTween. Awake stores the anchored position as the design position, and both Appear
 * and Disappear tween towards it or away from it, so Awake must run first. Every tween runs on
 * unscaled time and can start half a second later.
 */
using DG.Tweening;
using UnityEngine;
public class AppearFrom : MonoBehaviour {
	[Space]
	public float duration = 0.5f;
	public float delay;
	public AppearFrom.Axis axis;
	[Space]
	public bool playOnAwake = true;
	private RectTransform rectTransform;
	private Vector2 designPosition;
	public enum Axis { Horizontal, Vertical }
	private const float INHERENT_DELAY = 0.5f;
	private void Awake() {
		rectTransform = GetComponent<RectTransform>();
		// Read before any tween moves the element, so it holds the position set in the editor.
		designPosition = rectTransform.anchoredPosition;
		if (playOnAwake) Appear(true);
	}
	public void Appear(bool withInherentDelay = false) {
		// Stops any running slide so two tweens never drive the position at once.
		rectTransform.DOKill();
		switch (axis) {
		case Axis.Horizontal:
			rectTransform.anchoredPosition = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);
			// With delay 0.2 and the inherent delay the slide waits 0.7 seconds; the OutBack ease
			// at 1.2 overshoots the design position slightly before settling.
			rectTransform.DOAnchorPosX(designPosition.x, duration).SetEase(Ease.OutBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + delay).SetUpdate(true);
			break;
		case Axis.Vertical:
			rectTransform.position = new Vector2(rectTransform.position.x, -rectTransform.rect.height);
			rectTransform.DOAnchorPosY(designPosition.y, duration).SetEase(Ease.OutBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + delay).SetUpdate(true);
			break;
		}
	}
	/// <summary>
	/// A delay of -1 keeps the inspector delay.
	/// </summary>
	public void Disappear(bool withInherentDelay = false, float delay = -1) {
		rectTransform.DOKill();
		switch (axis) {
		case Axis.Horizontal:
			rectTransform.anchoredPosition = new Vector2(designPosition.x, rectTransform.anchoredPosition.y);
			rectTransform.DOAnchorPosX(rectTransform.rect.width, duration).SetEase(Ease.OutBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delay != -1 ? delay : this.delay)).SetUpdate(true);
			break;
		case Axis.Vertical:
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, designPosition.y);
			rectTransform.DOMoveY(-rectTransform.rect.height, duration).SetEase(Ease.OutBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delay != -1 ? delay : this.delay)).SetUpdate(true);
			break;
		}
	}
}
