/*
 * Runs the free-gift reveal. Awake picks a gem amount and hides it. LiftCup starts a timed
 * coroutine that drops the open button, shakes and lifts the cup, reveals and bursts the gems,
 * credits them through GameManager and then slides the continue buttons in. The button height
 * saved at the start is where the buttons return, so ShowContinueButtons relies on _LiftCup
 * running first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GiftManager : MonoBehaviour {

	public Transform cupPivot;
	public RectTransform giftScreen;
	public RectTransform giftContentScreen;

	public GameObject gemsDisplay;
	public ParticleSystem gemsEffect;

	public Button openButton;
	public Button continueButton;

	public Button extraGiftButton;
	public RectTransform extraGiftButtonContainer;

	public AudioClip openSound;
	public AudioClip gemSound;

	int gemsAmount;
	float buttonPositionY;

	void Awake () {

		GameManager.Instance.giftManager = this;

		int[] possibleAmounts = { 50, 75, 99 };

		// Random.Range on ints excludes its upper bound, so the index is 0 to 2 and one of the
		// three amounts is picked.
		gemsAmount = possibleAmounts [Random.Range (0, possibleAmounts.Length)];
		gemsDisplay.GetComponentInChildren<Text> ().text = gemsAmount.ToString ();

		gemsDisplay.SetActive (false);
	}

	public void LiftCup () {
		StartCoroutine (_LiftCup ());
	}

	IEnumerator _LiftCup () {

		// Saved before the button is moved off, so ShowContinueButtons can bring the buttons back
		// to this height.
		buttonPositionY = openButton.transform.position.y;

		openButton.transform.DOMove(new Vector3(openButton.transform.position.x, -128, 0), 0.5f).SetEase(Ease.InExpo);

		gameObject.GetComponent<AudioSource>().PlayOneShot(openSound);

		yield return new WaitForSeconds (0.85f);

		// shake
		Sequence shake = DOTween.Sequence ();
		shake.Append (cupPivot.DORotate (new Vector3 (0, 0, 10), 0.2f).SetEase(Ease.Linear));
		// Swings -20 relative to +10 in seven yoyo loops; the odd count ends at -10, and the whole
		// sequence runs 0.2 + 1.4 + 0.2 = 1.8 s.
		shake.Append (cupPivot.DORotate (new Vector3 (0, 0, -20), 0.2f).SetEase(Ease.Linear).SetLoops(7, LoopType.Yoyo).SetRelative());
		shake.Append (cupPivot.DORotate (new Vector3 (0, 0, 0), 0.2f).SetEase(Ease.Linear));

		yield return new WaitForSeconds (1.7f);

		cupPivot.transform.DOMove (Vector3.up*0.25f, 0.85f).SetEase(Ease.InSine).SetDelay(0.3f);
		cupPivot.transform.DORotate (new Vector3 (15, 0), 0.75f).SetEase(Ease.InSine).SetDelay(0.25f).SetRelative();

		cupPivot.transform.DOMove (Vector3.up*12f, 0.3f).SetEase(Ease.OutSine).SetDelay(0.9f);
		cupPivot.transform.DORotate (new Vector3 (75, 0), 0.2f).SetEase(Ease.OutSine).SetDelay(0.9f).SetRelative();


		// show gems
		gemsDisplay.SetActive(true);
		// The 1.6 s delay matches the wait below, so the punch and the particle burst start
		// together.
		gemsDisplay.transform.DOPunchScale(Vector3.one*0.25f, 0.75f, 5, 1).SetDelay(1.6f);

		yield return new WaitForSeconds(1.6f);
		// Emits one particle per gem.
		gemsEffect.Emit(gemsAmount);

		yield return new WaitForSeconds (1.1f);
		GameManager.Instance.GraduallyIncrementGems (gemsAmount, 10);

		yield return new WaitForSeconds (0.2f);
		ShowContinueButtons ();

	}

	void ShowContinueButtons () {
		if (GameManager.Instance.gotExtraFreeGift == true) {
			// With the extra gift already taken, only the continue button returns, centred
			// horizontally.
			continueButton.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, continueButton.GetComponent <RectTransform> ().anchoredPosition.y);
			continueButton.transform.DOMove(new Vector3(continueButton.transform.position.x, buttonPositionY, 0), 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack);
		} else {
			continueButton.transform.DOMove(new Vector3(continueButton.transform.position.x, buttonPositionY, 0), 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack);
			extraGiftButtonContainer.DOMove(new Vector3(extraGiftButtonContainer.position.x, buttonPositionY, 0), 0.5f).SetDelay(0.2f).SetEase(Ease.OutBack);
		}

	}

	public void Continue () {
		GameManager.Instance.PlayDiceButtonSound ();
		GameManager.Instance.ContinueFromFreeGift ();
		
	}

	public void GetExtra () {
		GameManager.Instance.PlayDiceButtonSound ();
		GameManager.Instance.GetExtraFreeGift ();
	}
}
