// Stand-in for the mobile ads plugin (GoogleMobileAds.Api): the shared rewarded video, loading and showing at once.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd : FullScreenAd
    {
        static RewardBasedVideoAd instance = new RewardBasedVideoAd();
        public static RewardBasedVideoAd Instance { get { return instance; } }

        // Stand-in only: the reward the next shown video gives (null unless a test sets one: no reward).
        public static Reward NextReward;

        static RewardBasedVideoAd()
        {
            Engine.Resetting += () => { instance = new RewardBasedVideoAd(); NextReward = null; };
        }

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) { Load(adUnitId); }

        protected override void Playing()
        {
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            if (NextReward != null)
                OnAdRewarded?.Invoke(this, NextReward);
        }
    }
}
