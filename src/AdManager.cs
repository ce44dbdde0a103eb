using System;
using UnityEngine;
using Ralbevel;

public class AdManager {
	/// <summary>
	/// Single shared instance created when the type loads; all ad state below lives on it.
	/// </summary>
	public static AdManager instance = new AdManager();

	[InitOnly] GameConfigFromBackend.AdSettings? settings;

	bool admobInitialized;
	public static readonly string pubId = "pub-0000000000000000";
	static readonly string appId = "ca-app-" + pubId + "~0000000000";
	static readonly string interstitialId = "ca-app-" + pubId + "/0000000000";
	/// <summary>
	/// Compared with settings.firstAdLevel, so until LevelBegan records a real level this low value
	/// keeps ShouldShowInterstitial returning false for any firstAdLevel above -9999.
	/// </summary>
	int lastLevelBegan = -9999;
	/// <summary>
	/// These win and loss counters are reset only when a preloaded interstitial is actually shown.
	/// </summary>
	int levelWinsWithoutAd;
	int levelLossesWithoutAd;

	/// <summary>
	/// Holds the single preload, in flight or finished; null means none has started, and it is
	/// cleared once consumed.
	/// </summary>
	CoroutineTask<GoogleMobileAds.Api.InterstitialAd> pendingInterstitial;

	public bool adsDisabledByIAP {
		get {
			// Override this with a setting that's only set by a successful in-app purchase
			// so we can check if it's "true" without resorting to IAP receipt validation.
			bool defaultValue = false;
			return PlayerPrefs.GetInt("ads_disabled_by_iap", defaultValue ? 1 : 0) != 0;
		}
		// The assigned value is ignored and 1 is always written, so the purchase flag can only
		// ever be switched on.
		private set {
			PlayerPrefs.SetInt("ads_disabled_by_iap", 1); // set ads_disabled_by_iap to 1, indicating that it's "true"
			PlayerPrefs.Save();
		}
	}

	public void Init(GameConfigFromBackend.AdSettings settings) {
		this.settings = settings;
		// Settings are stored before the early return, so ShouldShowInterstitial can still read
		// them when AdMob is already set up or ads were bought off.
		if(admobInitialized || adsDisabledByIAP) return;
		// Calling this here to initialize AdMob, which needs to be called before SetApplicationMuted()
		try {
			GoogleMobileAds.Api.MobileAds.Initialize(appId);
		} catch(Exception e) {
			// Don't let any errors from Admob propagate
			UnityEngine.Debug.LogException(e);
		}
		// Set even when Initialize threw, so initialization is not retried.
		admobInitialized = true;
	}

	static CoroutineTask<GoogleMobileAds.Api.InterstitialAd> PreloadInterstitialAsync() {
		// The factory runs when the task starts, and the task completes through the promise; load
		// callbacks are passed through CoroutineRunner so the promise is settled on the runner
		// rather than on the callback's thread.
		return CoroutineTask.FromFactory(() => {
			Promise<GoogleMobileAds.Api.InterstitialAd> promise = new Ralbevel.Promise<GoogleMobileAds.Api.InterstitialAd>();
			GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
			GoogleMobileAds.Api.MobileAds.SetApplicationMuted(!Player.audioEnabled);

			GoogleMobileAds.Api.InterstitialAd interstitial = new GoogleMobileAds.Api.InterstitialAd(interstitialId);
			interstitial.OnAdLoaded += (_, __) => CoroutineRunner.instance.EnqueueFromOtherThread(() => promise.Fulfill(interstitial));
			interstitial.OnAdFailedToLoad += (_, args) => CoroutineRunner.instance.EnqueueFromOtherThread(() => promise.Fail(new Exception(args.Message)));

			interstitial.LoadAd(request);

			return promise.task;
		});
	}

	/// <summary>
	/// Lazy initialization used before preloading; it throws instead of initializing if an in-app
	/// purchase removed ads.
	/// </summary>
	void EnsureAdmobInitialized() {
		if(admobInitialized) return;

		// Just to make sure, do not initialize Admob if ads have been disabled by IAP
		if(adsDisabledByIAP) {
			throw new Exception("Admob should not be initialized if ads have been disabled by an IAP");
		}

		// Calling this here to initialize AdMob, which needs to be called before SetApplicationMuted()
		try {
			GoogleMobileAds.Api.MobileAds.Initialize(appId);
		} catch(Exception e) {
			// Don't let any errors from Admob propagate
			UnityEngine.Debug.LogException(e);
		}
		
		admobInitialized = true;
	}

	public void LevelBegan(int levelNum) {
		lastLevelBegan = levelNum;
		// Looks one result ahead, preloading if either a win or a loss would reach its threshold.
		// With levelWinsBetweenAds = 3 and 2 wins so far, 2+1 >= 3 starts the preload, and after
		// the win MaybeShowInterstitial sees 3 and shows it.
		if(ShouldShowInterstitial(1,1)) {
			StartPreloadingInterstitial();
		}
	}

	public void LevelEnded(bool won) {
		if(won) {
			levelWinsWithoutAd++;
		}
		else {
			levelLossesWithoutAd++;
		}
	}

	public void DisableAdsFromIAP() {
		adsDisabledByIAP = true;
	}

	public CoroutineTask MaybeShowInterstitial() {
		if(ShouldShowInterstitialNow()) {
			return ShowInterstitialIfPreloaded();
		}
		else {
			return CoroutineTask.Successful();
		}
	}

	bool ShouldShowInterstitialNow() {
		return ShouldShowInterstitial(0,0);
	}

	bool ShouldShowInterstitial(int extraWins, int extraLosses) {
		if(adsDisabledByIAP) {
			return false;
		}
		if(!this.settings.HasValue) {
			return false;
		}
		GameConfigFromBackend.AdSettings settings = this.settings.Value;
		if(!settings.adsEnabled) {
			return false;
		}
		if(lastLevelBegan < settings.firstAdLevel) {
			return false;
		}
		// A threshold of zero or less turns that trigger off, and either trigger alone is enough.
		if(settings.levelWinsBetweenAds > 0 && levelWinsWithoutAd+extraWins >= settings.levelWinsBetweenAds) {
			return true;
		}
		if(settings.levelLossesBetweenAds > 0 && levelLossesWithoutAd+extraLosses >= settings.levelLossesBetweenAds) {
			return true;
		}
		return false;
	}

	void StartPreloadingInterstitial() {
		if(pendingInterstitial == null) {
			EnsureAdmobInitialized();
			pendingInterstitial = PreloadInterstitialAsync().LogAndRethrowException("loading interstitial");
		}
	}

	CoroutineTask ShowInterstitialIfPreloaded() {
		// Taking and clearing the preload in one step means each preload is used at most once; an
		// unfinished one is dropped, and the next qualifying LevelBegan starts a fresh one.
		CoroutineTask<GoogleMobileAds.Api.InterstitialAd> interstitial = pendingInterstitial; pendingInterstitial = null;
		if(interstitial != null && interstitial.hasSucceeded) {
			levelLossesWithoutAd = 0;
			levelWinsWithoutAd = 0;
			return CoroutineTask.FromFactory(() => {
				Promise promise = new Promise();
				GoogleMobileAds.Api.InterstitialAd ad = interstitial.GetValueAssumingReady();
				// The returned task completes when the ad is closed, and the same event also
				// destroys the ad.
				ad.OnAdClosed += (_, __) => CoroutineRunner.instance.EnqueueFromOtherThread(promise.Fulfill);
				ad.OnAdClosed += (_, __) => CoroutineRunner.instance.EnqueueFromOtherThread(ad.Destroy);
				ad.Show();
				return promise.task;
			}).Catch(e => UnityEngine.Debug.LogException(e));
		}
		else {
			UnityEngine.Debug.LogWarning("Interstitial has not loaded or failed to load. Skipping.");
			return CoroutineTask.Successful();
		}
	}
}
