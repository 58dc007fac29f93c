// Stand-in for the AdMob plug-in (GoogleMobileAds.Api): ads load at once and a shown ad is watched to its end.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {
	public class AdRequest {
		AdRequest() {}

		public class Builder {
			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class AdSize {
		public static readonly AdSize SmartBanner = new AdSize("smart banner");

		readonly string name;

		AdSize(string name) {
			this.name = name;
		}

		public override string ToString() {
			return name;
		}
	}

	public enum AdPosition { Top, Bottom }

	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message { get; set; }
	}

	public class Reward : EventArgs {
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	public class BannerView {
		readonly string adUnitId;
		readonly AdSize size;
		readonly AdPosition position;
		bool loaded;

		public BannerView(string adUnitId, AdSize size, AdPosition position) {
			this.adUnitId = adUnitId;
			this.size = size;
			this.position = position;
		}

		public void LoadAd(AdRequest request) {
			loaded = request != null;
			Debug.Log(loaded ? "[ads] banner loaded (" + size + ", " + adUnitId + ")" : "[ads] banner not loaded: no ad request");
		}

		public void Show() {
			Debug.Log(loaded ? "[ads] banner shown (" + position.ToString().ToLowerInvariant() + ")" : "[ads] banner not shown: not loaded");
		}
	}

	public class InterstitialAd {
		readonly string adUnitId;
		bool loaded;

		public InterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			loaded = request != null;
			Debug.Log(loaded ? "[ads] interstitial loaded (" + adUnitId + ")" : "[ads] interstitial not loaded: no ad request");
		}

		public void Show() {
			if (!loaded) {
				Debug.Log("[ads] interstitial not shown: not loaded");
				return;
			}
			loaded = false;
			Debug.Log("[ads] interstitial shown (" + adUnitId + ")");
		}
	}

	public class RewardBasedVideoAd {
		static RewardBasedVideoAd instance;

		public static RewardBasedVideoAd Instance {
			get { return instance ?? (instance = new RewardBasedVideoAd()); }
		}

		// A new launch of the program starts with no ad loaded and no handlers.
		internal static void Relaunch() {
			instance = null;
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		string adUnitId;
		bool loaded;

		RewardBasedVideoAd() {}

		public void LoadAd(AdRequest request, string adUnitId) {
			if (request == null) {
				Debug.Log("[ads] rewarded video failed to load: no ad request");
				OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "no ad request" });
				return;
			}
			this.adUnitId = adUnitId;
			loaded = true;
			Debug.Log("[ads] rewarded video loaded (" + adUnitId + ")");
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			if (!loaded) {
				Debug.Log("[ads] rewarded video not shown: not loaded");
				return;
			}
			loaded = false;
			Debug.Log("[ads] rewarded video shown and watched to its end (" + adUnitId + ")");
			// The reward is always type "reward" with amount 1 in this stub, unlike AdMob, where
			// both come from the ad unit's settings.
			OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
