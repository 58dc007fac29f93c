/*
 * Loops a hint animation in which four arrows shoot 200 units outward from the centre and fade
 * out. Awake saves the arrows' starting colours. Each Start call resets positions and colours,
 * builds one DOTween sequence and, when it completes, calls itself again until Stop clears
 * shouldLoop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class TutorialMovementArrows : MonoBehaviour {
	public RectTransform upArrow, rightArrow, downArrow, leftArrow;
	public float duration = 0.5f;
	private RectTransform[] allArrows {
		get {
			return new RectTransform[] { upArrow, rightArrow, downArrow, leftArrow };
		}
	}
	private Sequence sequence;
	private Color arrowColor;
	private Color arrowOutlineColor;
	private bool shouldLoop = true;
	private void Awake() {
		arrowColor = upArrow.GetComponent<Graphic>().color;
		arrowOutlineColor = upArrow.GetComponent<SmoothOutline>().effectColor;
	}
	public void Start() {
		// A cycle still running is killed, so only one chain ever drives the arrows.
		sequence.Kill();
		shouldLoop = true;
		foreach (RectTransform arrow in allArrows) {
			arrow.anchoredPosition = Vector2.zero;
			arrow.GetComponent<Graphic>().color = arrowColor;
			arrow.GetComponent<SmoothOutline>().effectColor = arrowOutlineColor;
		}
		sequence = DOTween.Sequence();
		sequence.Insert(0, upArrow.DOLocalMoveY(200, duration).SetEase(Ease.OutExpo));
		sequence.Insert(0, downArrow.DOLocalMoveY(-200, duration).SetEase(Ease.OutExpo));
		sequence.Insert(0, leftArrow.DOLocalMoveX(-200, duration).SetEase(Ease.OutExpo));
		sequence.Insert(0, rightArrow.DOLocalMoveX(200, duration).SetEase(Ease.OutExpo));
		foreach (RectTransform arrow in allArrows) {
			// The fades begin halfway and last half the duration, so they end with the moves; with
			// duration 0.5 they run from 0.25 to 0.5 seconds.
			sequence.Insert(duration / 2, arrow.GetComponent<Graphic>().DOFade(0, duration / 2));
			sequence.Insert(duration / 2, DOTween.ToAlpha(() => arrow.GetComponent<SmoothOutline>().effectColor, x => arrow.GetComponent<SmoothOutline>().effectColor = x, 0, duration / 2));
		}
		sequence.OnComplete(() => { if (shouldLoop) Start(); });
	}
	public void Stop() {
		// The running cycle still finishes; only the restart is skipped.
		shouldLoop = false;
	}
	private void OnDestroy() {
		// Keeps the completion callback from restarting the loop on a destroyed object.
		sequence.Kill();
	}
}
