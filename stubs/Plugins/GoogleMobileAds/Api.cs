// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api), an ad service: an interstitial
// loads, shows and closes at once, with nothing shown. As with the real plugin, its events are
// raised on another thread than the game's.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) {}

        public static void SetApplicationMuted(bool muted) {}
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        // Driver hook (not the plugin's): the ad unit ids of the interstitials shown, oldest first.
        public static readonly List<string> shown = new List<string>();

        private readonly string adUnitId;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            Task.Run(() => OnAdLoaded?.Invoke(this, EventArgs.Empty));
        }

        public void Show()
        {
            lock (shown) shown.Add(adUnitId);
            Task.Run(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }

        // Frees the native ad; nothing is held here.
        public void Destroy() {}
    }
}
