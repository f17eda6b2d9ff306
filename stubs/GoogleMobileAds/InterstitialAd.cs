// Stand-in for the mobile ads plugin (GoogleMobileAds.Api): full-screen ads that load and show at once.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Load succeeds at once for any non-empty unit id and Show closes immediately, unlike the
    /// SDK's asynchronous, user-dismissed ads.
    /// </summary>
    public abstract class FullScreenAd
    {
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        protected void Load(string adUnitId)
        {
            loaded = !string.IsNullOrEmpty(adUnitId);
            if (loaded)
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded)
                return;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            Playing();
            loaded = false;
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Playing() { }

        public void Destroy() { loaded = false; }
    }

    public class InterstitialAd : FullScreenAd
    {
        readonly string adUnitId;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) { Load(adUnitId); }
    }
}
