/*
 * Runs a free-gift cooldown saved in PlayerPrefs as a target time under "GiftCountdown". Start
 * restores it, and a saved time shows a countdown that updates every 0.1 s. When the time passes,
 * the key is cleared, the get button returns and an extra-gift ad is loaded. OnGet sets the next
 * target from the cooldown table and starts the countdown again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

public class GiftPanel : MonoBehaviour
{
	public Text getText;
	public Button getButton;
	public RawImage getButtonGlow;
	
	public Text countdownText;
	
	private DateTime? targetTime;
	
	private void Start()
	{
		if (GameManager.Instance.debugFreeGift)
		{
			// In debug mode the saved time is cleared before it is read, so the gift is available
			// at start.
			ClearTargetTime();
		}

		var savedTargetTimeString = PlayerPrefs.GetString("GiftCountdown");
		if (savedTargetTimeString != String.Empty)
		{
			// Reads what SetNewTargetTime wrote. Both sides use the invariant date format, so a change
			// of the device's language or region does not break it.
			targetTime = DateTime.Parse(savedTargetTimeString, CultureInfo.InvariantCulture);
			StartCountdown();
		}
		else
		{
			StopCountdown();
		}
	}
	
	private static int[] cooldowns = new[] { 5, 10, 15, 20, 30, 45 };
	
	private void SetNewTargetTime()
	{
		var count = GameManager.Instance.numberOfGiftsGotten;
		// The cooldown grows with the gift count and caps at the last entry; with a count of at
		// least 1, count 1 gives 5 minutes, 3 gives 15 and 10 gives 45.
		var minutes = cooldowns[Mathf.Min(count, cooldowns.Length) - 1];
		
		targetTime = DateTime.Now + new TimeSpan(0, minutes, 0);
		
		PlayerPrefs.SetString("GiftCountdown", targetTime.Value.ToString(CultureInfo.InvariantCulture));
	}
	
	private void ClearTargetTime()
	{
		targetTime = null;
		PlayerPrefs.DeleteKey("GiftCountdown");
	}
	
	private void StartCountdown()
	{
		getText.gameObject.SetActive(false);
		getButton.gameObject.SetActive(false);
		getButtonGlow.gameObject.SetActive(false);
		countdownText.gameObject.SetActive(true);
		
		// The first update runs at once, so the label is filled before the next frame.
		InvokeRepeating("UpdateCountdown", 0, 0.1f);
	}
	
	private void StopCountdown()
	{
		getText.gameObject.SetActive(true);
		getButton.gameObject.SetActive(true);
		getButtonGlow.gameObject.SetActive(true);
		countdownText.gameObject.SetActive(false);
		
		CancelInvoke("UpdateCountdown");
		
		if (FindObjectOfType<AdsManager>())
			FindObjectOfType<AdsManager>().LoadExtraGiftAd();
	}
	
	private void UpdateCountdown()
	{
		// Expiry is checked before the label is formatted, and the check runs on every tick.
		if (targetTime != null && targetTime.Value <= DateTime.Now)
		{
			ClearTargetTime();
			StopCountdown();
			return;
		}
		
		var timeLeft = targetTime.Value - DateTime.Now;
		// Only the minutes and seconds parts are shown, so 4 min 7 s reads "04:07".
		var countdownString = timeLeft.Minutes.ToString().PadLeft(2, '0') + ":" + timeLeft.Seconds.ToString().PadLeft(2, '0');
		
		countdownText.text = "Free gift in " + countdownString;
	}
	
	public void OnGet()
	{
		// In debug mode, taking a gift never starts a cooldown.
		if (GameManager.Instance.debugFreeGift)
			return;
		
		SetNewTargetTime();
		StartCountdown();
	}
}
