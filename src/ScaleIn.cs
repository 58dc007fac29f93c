using DG.Tweening;
using UnityEngine;
public class ScaleIn : MonoBehaviour {
	public float delay;
	public float duration = 0.5f;
	[Space]
	public bool playOnAwake = true;
	private Vector3 designScale;
	private const float INHERENT_DELAY = 0.5f;
	private void Awake() {
		// The designed scale is recorded before any tween shrinks the element, so it is always the
		// size to return to.
		designScale = transform.localScale;
		if (playOnAwake) Appear(true);
	}
	public void Appear(bool withInherentDelay = false, float delay = -1) {
		// A delay of -1 means the inspector delay is used instead.
		transform.DOKill();
		transform.localScale = Vector3.zero;
		transform.DOScale(designScale, duration).SetEase(Ease.OutBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delay != -1 ? delay : this.delay)).SetUpdate(true);
	}
	public void Disappear(bool withInherentDelay = false, float delay = -1) {
		transform.DOKill();
		transform.localScale = designScale;
		transform.DOScale(Vector3.zero, duration).SetEase(Ease.InBack, 1.2f).SetDelay((withInherentDelay ? INHERENT_DELAY : 0) + (delay != -1 ? delay : this.delay)).SetUpdate(true);
	}
}
