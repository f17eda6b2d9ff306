// Stand-in for the mobile ads plugin (GoogleMobileAds.Api): a banner that only logs what it would show.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        readonly string adUnitId;
        readonly AdPosition position;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.position = position;
        }

        public void LoadAd(AdRequest request)
        {
            Debug.Log(string.IsNullOrEmpty(adUnitId) ? "Banner failed to load: no ad unit id" : "Banner shown: " + position);
        }

        public void Hide() { Debug.Log("Banner hidden: " + position); }

        public void Destroy() { Debug.Log("Banner destroyed: " + position); }
    }
}
