/*
 * Runs the game's Google Mobile Ads: a bottom banner and a reusable interstitial, plus two
 * rewarded-video flows, extra gift and earn gems, that share the single RewardBasedVideoAd
 * instance. Awake builds the shared request and hooks load failures, then calls Initialize only
 * after at least one game has been played and unless banners are disabled. In each flow, Load
 * requests the video ahead of time. Show stores the caller's callbacks, resets the flow's flags
 * and subscribes its handlers, then shows the ad now or once it loads. The close handler
 * unsubscribes, calls closed and then rewarded unless the flow was cancelled.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdsManager : MonoBehaviour
{
	public string appleBannerID;
	public string appleInterstitialID;
	public string appleExtraGiftID;
	public string appleEarnGemsID;
	public string androidBannerID;
	public string androidInterstitialID;
	public string androidExtraGiftID;
	public string androidEarnGemsID;
	public bool disableBannerAndInterstitials;
	
	/// <summary>
	/// Built once in Awake and reused for every banner, interstitial and rewarded-video load, so
	/// Awake must run before any of those calls.
	/// </summary>
	private AdRequest adRequest;
	private InterstitialAd interstitialAd;
	
	/// <summary>
	/// Set by each Show call and read when the ad closes; a non-null closed callback is also the
	/// sign that a flow is still waiting on the video.
	/// </summary>
	private Action extraGiftRewardedCallback, extraGiftClosedCallback;
	private Action earnGemsRewardedCallback, earnGemsClosedCallback;
	
	public bool initialized { get; private set; }
	
	/// <summary>
	/// Per-flow flags reset by each Show call: rewarded is set by the reward event, and cancelled
	/// is set by the Cancel methods to stop a late show and the callbacks on close.
	/// </summary>
	bool extraGiftRewarded, earnGemsRewarded, extraGiftCancelled, earnGemsCancelled;

	void Awake()
	{
		adRequest = new AdRequest.Builder().Build();
		
		// A load failure closes whichever flow is still waiting, so neither caller is left hanging;
		// its handlers are removed, so none of them fires on a later load.
		RewardBasedVideoAd.Instance.OnAdFailedToLoad += new EventHandler<AdFailedToLoadEventArgs>((sender, args) => {
			Debug.LogError("Failed to load rewarded video ad: " + args.Message);
			if (extraGiftClosedCallback != null)
			{
				RewardBasedVideoAd.Instance.OnAdRewarded -= OnExtraGiftAdRewarded;
				RewardBasedVideoAd.Instance.OnAdLoaded -= OnExtraGiftAdLoaded;
				OnExtraGiftAdClosed(sender, args);
			}
			if (earnGemsClosedCallback != null)
			{
				RewardBasedVideoAd.Instance.OnAdRewarded -= OnEarnGemsAdRewarded;
				RewardBasedVideoAd.Instance.OnAdLoaded -= OnEarnGemsAdLoaded;
				OnEarnGemsAdClosed(sender, args);
			}
		});
		
		// On the first launch the count is 0, so no banner or interstitial is created here;
		// nothing loads until Initialize is called.
		if (GameManager.Instance.numberOfGamesPlayed > 0 && !disableBannerAndInterstitials)
		{
			Initialize();
		}
	}
	
	public void Initialize()
	{
		// Repeat calls return here, so only one banner view and one interstitial are ever created.
		if (initialized) return;
		
		initialized = true;
		
		// The banner is kept only in this local and stays on screen; nothing else in this class
		// refers to it again.
		BannerView bannerView = new BannerView(androidBannerID, AdSize.SmartBanner, AdPosition.Bottom);
		bannerView.LoadAd(adRequest);
		bannerView.Show();
		
		interstitialAd = new InterstitialAd(androidInterstitialID);
		interstitialAd.LoadAd(adRequest);
	}
	
	public void ShowInterstitialAd()
	{
  		if (interstitialAd != null)
		{
  			interstitialAd.Show();
			// An interstitial shows only once, so a fresh one is loaded for the next game over.
			interstitialAd = new InterstitialAd(androidInterstitialID);
			interstitialAd.LoadAd(adRequest);
  		}
	}
	
	public void LoadExtraGiftAd()
	{
		Debug.Log("LoadExtraGiftAd()");
		
		RewardBasedVideoAd.Instance.LoadAd(adRequest, androidExtraGiftID);
	}
	
	/// <summary>
	/// Handlers are added on every call and removed by themselves when they fire, so each Show call
	/// is matched by one close.
	/// </summary>
	public void ShowExtraGiftAd(Action rewarded, Action closed)
	{
		extraGiftRewarded = false;
		extraGiftCancelled = false;
		
		extraGiftRewardedCallback = rewarded;
		extraGiftClosedCallback = closed;
		
		RewardBasedVideoAd.Instance.OnAdClosed += OnExtraGiftAdClosed;
		RewardBasedVideoAd.Instance.OnAdRewarded += OnExtraGiftAdRewarded;
		
		// The loaded handler is added only when the video is not ready, so it never shows the ad a
		// second time.
		if (RewardBasedVideoAd.Instance.IsLoaded())
		{
			RewardBasedVideoAd.Instance.Show();
		}
		else
		{
			RewardBasedVideoAd.Instance.OnAdLoaded += OnExtraGiftAdLoaded;
		}
	}
	
	/// <summary>
	/// Only sets the flag: the handlers stay subscribed until the ad closes or fails to load, and
	/// then they return without calling back.
	/// </summary>
	public void CancelExtraGiftAd()
	{
		extraGiftCancelled = true;
	}
	
	void OnExtraGiftAdRewarded(object sender, Reward reward)
	{
		Debug.Log("OnExtraGiftAdRewarded!");
		
		extraGiftRewarded = true;
		// Unsubscribes at once, so a reward from a later video cannot set this flow's flag.
		RewardBasedVideoAd.Instance.OnAdRewarded -= OnExtraGiftAdRewarded;
	}
	
	void OnExtraGiftAdClosed(object sender, EventArgs args)
	{
		Debug.Log("OnExtraGiftAdClosed!");
		
		RewardBasedVideoAd.Instance.OnAdClosed -= OnExtraGiftAdClosed;
		
		// The flow is over, so a later load failure does not call its callback again.
		Action closed = extraGiftClosedCallback;
		extraGiftClosedCallback = null;
		
		// Closed always runs before rewarded; for example, a video watched to the end calls
		// closed() and then rewarded(), while one skipped early calls only closed().
		if (extraGiftCancelled || closed == null) return;
		
		closed();
		if (extraGiftRewarded)
		{
			extraGiftRewardedCallback();
		}
	}
	
	void OnExtraGiftAdLoaded(object sender, EventArgs args)
	{
		Debug.Log("OnExtraGiftAdLoaded!");
		
		// Removed before showing, so a later preload through LoadExtraGiftAd does not pop the
		// video up on its own.
		RewardBasedVideoAd.Instance.OnAdLoaded -= OnExtraGiftAdLoaded;
		
		if (extraGiftCancelled) return;
		
		RewardBasedVideoAd.Instance.Show();
	}
	
	public void LoadEarnGemsAd()
	{
		Debug.Log("LoadEarnGemsAd()");
		
		RewardBasedVideoAd.Instance.LoadAd(adRequest, androidEarnGemsID);
	}
	
	public void ShowEarnGemsAd(Action rewarded, Action closed)
	{
		Debug.Log("ShowEarnGemsAd!");
		
		earnGemsRewarded = false;
		earnGemsCancelled = false;
		
		earnGemsRewardedCallback = rewarded;
		earnGemsClosedCallback = closed;
		
		RewardBasedVideoAd.Instance.OnAdClosed += OnEarnGemsAdClosed;
		RewardBasedVideoAd.Instance.OnAdRewarded += OnEarnGemsAdRewarded;
		
		if (RewardBasedVideoAd.Instance.IsLoaded())
		{
			Debug.Log("Ad appears to be loaded");
			RewardBasedVideoAd.Instance.Show();
		}
		else
		{
			Debug.Log("Ad does not yet appear to be loaded");
			// As in the extra gift flow, the ad is shown as soon as the load finishes, unless the
			// flow was cancelled by then.
			RewardBasedVideoAd.Instance.OnAdLoaded += OnEarnGemsAdLoaded;
		}
	}
	
	public void CancelEarnGemsAd()
	{
		earnGemsCancelled = true;
	}
	
	void OnEarnGemsAdRewarded(object sender, Reward reward)
	{
		Debug.Log("OnEarnGemsAdRewarded!");
		
		earnGemsRewarded = true;
		RewardBasedVideoAd.Instance.OnAdRewarded -= OnEarnGemsAdRewarded;
	}
	
	/// <summary>
	/// Mirrors the extra gift close handler, with the same order: closed first, then rewarded if
	/// the reward event fired.
	/// </summary>
	void OnEarnGemsAdClosed(object sender, EventArgs args)
	{
		Debug.Log("OnEarnGemsAdClosed!");
		
		RewardBasedVideoAd.Instance.OnAdClosed -= OnEarnGemsAdClosed;
		
		Action closed = earnGemsClosedCallback;
		earnGemsClosedCallback = null;
		
		if (earnGemsCancelled || closed == null) return;
		
		closed();
		if (earnGemsRewarded)
		{
			earnGemsRewardedCallback();
		}
	}
	
	void OnEarnGemsAdLoaded(object sender, EventArgs args)
	{
		Debug.Log("OnEarnGemsAdLoaded!");
		
		RewardBasedVideoAd.Instance.OnAdLoaded -= OnEarnGemsAdLoaded;
		
		if (earnGemsCancelled) return;
		
		RewardBasedVideoAd.Instance.Show();
	}
}
