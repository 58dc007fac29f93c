/*
 * Shows callout banners such as combo, new best and tutorial one at a time, sliding them over a
 * fading background with DOTween. The Enqueue methods store closures, and Update runs the next one
 * whenever no banner is busy. MoveIn marks the manager busy and slides the banner in, optionally
 * scheduling its own MoveOut. MoveOut slides the banner away, clears busy and fades the background
 * once the queue is empty. OnGameOver drops pending callouts and removes the one on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class CalloutManager : MonoBehaviour
{
	public UnityEngine.UI.Image background;
	public RectTransform combo;
	public RectTransform onFire;
	public RectTransform newBest;
	public RectTransform tutorial;
	public ParticleSystem boardFlames;
	public ParticleSystem comboFlames;
	public ParticleSystem newBestEffect;
	public AudioClip newBestSound;
	
	/// <summary>
	/// Set by MoveIn and by the new best closure, and cleared only when a MoveOut tween completes;
	/// Update waits on it before starting the next callout.
	/// </summary>
	private bool busy;
	/// <summary>
	/// The banner most recently moved in; it stays set after that banner leaves, and MoveOut's
	/// active check covers that case.
	/// </summary>
	private RectTransform current;
	private Color backgroundColor;
	private bool backgroundShown;
	
	[Space]
	public float fadeDuration = 0.5f;
	public float moveDuration = 0.5f;
	public float moveOvershoot = 1.2f;
	public float pauseDuration = 1f;
	
	private Queue<Action> queue = new Queue<Action>();
	
	void Awake()
	{
		backgroundColor = background.color;
		background.gameObject.SetActive(false);
		
		combo.gameObject.SetActive(false);
		onFire.gameObject.SetActive(false);
		newBest.gameObject.SetActive(false);
		tutorial.gameObject.SetActive(false);
	}
	
	void Update()
	{
		if (!busy && queue.Count > 0)
		{
			CallNext();
		}
	}
	
	void CallNext()
	{
		Action call = queue.Dequeue();
		call();
	}
	
	public void EnqueueCombo(int amount)
	{
		queue.Enqueue(delegate () {
			combo.GetComponentInChildren<Text>().text = "Combo x" + amount;
			MoveIn(combo);
		});
	}
	
	/// <summary>
	/// Runs at once rather than queueing: it spawns 6 gems at 0, 0.1 … 0.5 s and 2 dice at 0 and
	/// 0.2 s, then slides out the current banner so the queue can move on.
	/// </summary>
	public void EnqueueOnFire()
	{
		comboFlames.Play();
		GameManager.Instance.PlayComboFlameSound();
		
		for (int i = 0; i < 6; i++)
		{
			Spawner.Instance.SpawnGem(i * 0.1f, true);
		}
		for (int i = 0; i < 2; i++)
		{
			Spawner.Instance.SpawnDice(false, i * 0.2f);
		}
		
		MoveOut(current);
	}
	
	public void EnqueueNewBest()
	{
		queue.Enqueue(delegate() {
			// Busy from the start, so the next banner waits for this one through its one-second wait.
			busy = true;
			BackgroundFadeOut();
			ScoreManager.Instance.OnNewBest();
			newBestEffect.Play();
			
			DOTween.Sequence().AppendInterval(1f).AppendCallback(delegate () {
				GetComponent<AudioSource>().PlayOneShot(newBestSound);
				MoveIn(newBest);
			});
		});
	}
	
	/// <summary>
	/// The default -1 keeps the tutorial up until DismissTutorial; 0 uses pauseDuration, and any
	/// other value is the delay in seconds.
	/// </summary>
	public void EnqueueTutorial(string message, float dismissDelay = -1f)
	{
		queue.Enqueue(delegate() {
			tutorial.GetComponentInChildren<Text>().text = message;
			MoveIn(tutorial, dismissDelay);
		});
	}
	
	public void OnGameOver()
	{
		// Cleared before MoveOut, so its completion finds an empty queue and fades the background
		// away.
		queue.Clear();
		if (current)
		{
			MoveOut(current);
		}
	}
	
	public void DismissTutorial()
	{
		MoveOut(tutorial);
	}
	
	void MoveIn(RectTransform target, float dismissDelay = 0f)
	{
		ShowBackgroundIfAppropriate();
		
		busy = true;
		current = target;
		target.gameObject.SetActive(true);
		target.DOKill();
		// Starts half its width to the left; for a width of 400 it moves from x -200 to 0, and
		// MoveOut later sends it to +200.
		target.anchoredPosition = Vector2.left * target.rect.width / 2f;
		target.DOAnchorPosX(0f, moveDuration).SetEase(Ease.OutBack, moveOvershoot).OnComplete(delegate() {
			// Combo and new best pass no delay, so 0 selects pauseDuration (1 s by default) before
			// they slide out.
			if (dismissDelay != -1f)
			{
				// The wait is the banner's own tween, so a MoveOut or MoveIn of it before then kills it.
				DOTween.Sequence().SetTarget(target).InsertCallback(dismissDelay == 0f ? pauseDuration : dismissDelay, delegate() {
					MoveOut(target);
				});
			}
		});
	}
	
	void MoveOut(RectTransform target)
	{
		// Returns early when there is no current banner or it has already moved out, so busy stays
		// as it is.
		if (!target || !target.gameObject.activeSelf) return;
		
		target.DOKill();
		target.anchoredPosition = Vector2.zero;
		target.DOAnchorPosX(target.rect.width / 2f, moveDuration).SetEase(Ease.InBack, moveOvershoot).OnComplete(delegate () {
			target.gameObject.SetActive(false);
			busy = false;
			
			HideBackgroundIfAppropriate();
		});
	}
	
	void ShowBackgroundIfAppropriate()
	{
		if (!backgroundShown)
		{
			BackgroundFadeIn();
		}
	}
	
	void HideBackgroundIfAppropriate()
	{
		// While more callouts wait, the background stays up between banners instead of flickering.
		if (queue.Count == 0)
		{
			BackgroundFadeOut();
		}
	}
	
	void BackgroundFadeIn()
	{
		backgroundShown = true;
		background.gameObject.SetActive(true);
		background.DOKill();
		// Starts from the colour stored in Awake at zero alpha and fades up to its alpha.
		background.color = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 0f);
		background.DOFade(backgroundColor.a, fadeDuration).SetEase(Ease.OutQuad);
	}
	
	void BackgroundFadeOut()
	{
		backgroundShown = false;
		background.DOKill();
		background.color = backgroundColor;
		background.DOFade(0f, fadeDuration).SetEase(Ease.OutExpo).OnComplete(delegate () {
			background.gameObject.SetActive(false);
		});
	}
}
