/*
 * Wraps Google Mobile Ads behind one persistent manager. It creates banners, an interstitial and
 * the rewarded video from the Android ad unit ids, and re-raises each SDK callback as an
 * inspector-bound UnityEvent. A caller runs Request*, then the SDK calls a Handle* method, which
 * invokes the matching UnityEvent. Show* displays an ad only once it has loaded. Instance is
 * assigned in Awake and is null until then.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine.Events;
using UnityEngine;
using Velnotia;

namespace Velnotia.Admob
{
	public class AdmobManager : MonoBehaviour
	{
        // Events
        public UnityEvent OnInterstitialLoaded;
        public UnityEvent OnInterstitialFailedToLoad;
        public UnityEvent OnInterstitialOpened;
        public UnityEvent OnInterstitialClosed;
        public UnityEvent OnInterstitialLeavingApp;

        /// <summary>
        /// Rewarded video events. OnRewardedVideoEnded is invoked from the reward callback.
        /// </summary>
        public UnityEvent OnRewardedVideoLoaded;
        public UnityEvent OnRewardedVideoFailedToLoad;
        public UnityEvent OnRewardedVideoOpened;
        public UnityEvent OnRewardedVideoClosed;
        public UnityEvent OnRewardedVideoLeavingApp;
        public UnityEvent OnRewardedVideoStarted;
        public UnityEvent OnRewardedVideoEnded;
        
		// Interstitial and RewardVideo ids
		[Space(5), Header("Interstitial")]
		public string iOSInterstitialId = string.Empty;
		public string AndroidInterstitialId = string.Empty;

		// Banner ids
		[Space(5), Header("Banners"), Space(5)]
		public string iOSBannerId = string.Empty;
		public string AndroidBannerId = string.Empty;

		// Rewarded ids
		[Header("Rewarded"), Space(5), Space(5)]
		public string iOSRewardedVideoId = string.Empty;
		public string AndroidRewardedVideoId = string.Empty;
		

		private static AdmobManager _instance;
		/// <summary>
		/// Returns the first manager that woke, or null before any Awake.
		/// </summary>
		public static AdmobManager Instance
		{
			get
			{
				return _instance;
			}
		}

		private void Awake()
		{
			// The first manager wins; a later copy destroys its own GameObject and leaves
			// _instance unchanged.
			if (_instance != null && _instance != this)
			{
				Destroy(gameObject);
				return;
			}

			_instance = this;
			DontDestroyOnLoad(gameObject);
		}

        private void OnDestroy()
        {
            // Only the interstitial is released here. Banners belong to their callers, and the
            // rewarded video is the SDK's shared instance.
            if (_interstitial != null)
                _interstitial.Destroy();
        }

        #region Ad module
        private InterstitialAd _interstitial;
		private RewardBasedVideoAd _rewardBasedVideo;
		
		/// <summary>
		/// RewardBasedVideoAd.Instance returns the same object every time. This flag attaches the
		/// handlers only once; otherwise each request would add another set and every event would
		/// fire again for each set.
		/// </summary>
		private bool _rewardBasedEventHandlersSet = false;

		public BannerView RequestBanner(AdPosition position, AdSize bannerSize = null)
		{
			string adUnitId = AndroidBannerId;

			// A null size falls back to the standard AdSize.Banner.
			if (bannerSize == null)
				bannerSize = AdSize.Banner;

			BannerView bannerView = new BannerView(adUnitId, bannerSize, position);

			AdRequest request = new AdRequest.Builder().Build();
			bannerView.LoadAd(request);

			// The caller keeps this view and must Hide or Destroy it itself; the manager keeps no
			// reference.
			return bannerView;
		}

		public void RequestInterstitial()
		{
			string adUnitId = AndroidInterstitialId;

			// Each request builds a new InterstitialAd, so the old one is destroyed and the
			// handlers are attached to the new object.
			if (_interstitial != null)
				_interstitial.Destroy();

			_interstitial = new InterstitialAd(adUnitId);
			_interstitial.OnAdLoaded += HandleOnAdLoaded;
			_interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
			_interstitial.OnAdOpening += HandleOnAdOpening;
			_interstitial.OnAdClosed += HandleOnAdClosed;
			_interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
			AdRequest request = new AdRequest.Builder().Build();
			_interstitial.LoadAd(request);
		}

		public void RequestRewardBasedVideo()
		{
			// An already loaded video is kept, and no new request is made.
			if (_rewardBasedVideo != null) {
				if (_rewardBasedVideo.IsLoaded ())
					return;
			}

			string adUnitId = AndroidRewardedVideoId;

			_rewardBasedVideo = RewardBasedVideoAd.Instance;

			if (_rewardBasedEventHandlersSet == false)
			{
				_rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
				_rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
				_rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
				_rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
				_rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
				_rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
				_rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
				_rewardBasedEventHandlersSet = true;
			}

			AdRequest request = new AdRequest.Builder().Build();
			// The rewarded video takes its ad unit id at load time, not at construction.
			_rewardBasedVideo.LoadAd(request, adUnitId);
		}


        public void HandleOnAdLoaded(object sender, EventArgs args)
        {
            // Each Handle* method drops sender and args and invokes its UnityEvent with no
            // arguments.
            if (this.OnInterstitialLoaded != null)
                OnInterstitialLoaded.Invoke();
        }

        public void HandleOnAdFailedToLoad(object sender, EventArgs args)
        {
            if (OnInterstitialFailedToLoad != null)
                OnInterstitialFailedToLoad.Invoke();
        }

        public void HandleOnAdOpening(object sender, EventArgs args)
        {
            if (OnInterstitialOpened != null)
                OnInterstitialOpened.Invoke();
        }

        public void HandleOnAdClosed(object sender, EventArgs args)
        {
            if (OnInterstitialClosed != null)
                OnInterstitialClosed.Invoke();
        }

        public void HandleOnAdLeavingApplication(object sender, EventArgs args)
        {
            if (OnInterstitialLeavingApp != null)
                OnInterstitialLeavingApp.Invoke();
        }

        public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            if (OnRewardedVideoLoaded != null)
                OnRewardedVideoLoaded.Invoke();
        }

        /// <summary>
        /// The failure details in args are not passed on to listeners.
        /// </summary>
        public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            if (OnRewardedVideoFailedToLoad != null)
                OnRewardedVideoFailedToLoad.Invoke();
        }

        public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {
            if (OnRewardedVideoOpened != null)
                OnRewardedVideoOpened.Invoke();
        }

        public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {
            if (OnRewardedVideoStarted != null)
                OnRewardedVideoStarted.Invoke();
        }

        /// <summary>
        /// Logs and forwards only when the event field is set. For example, Amount 10 and Type
        /// "coins" logs "User rewarded with: 10 coins".
        /// </summary>
        public void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            if (OnRewardedVideoEnded != null)
            {
                string type = args.Type;
                double amount = args.Amount;
                Debug.Log("User rewarded with: " + amount.ToString() + " " + type);
                OnRewardedVideoEnded.Invoke();
            }
        }

        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            if (OnRewardedVideoClosed != null)
                OnRewardedVideoClosed.Invoke();
        }

        public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
            if (OnRewardedVideoLeavingApp != null)
                OnRewardedVideoLeavingApp.Invoke();
        }

        public void ShowInterstitial()
        {
            // Without a loaded interstitial this does nothing and starts no request, so
            // RequestInterstitial must come first.
            if (_interstitial != null)
            {
                if (_interstitial.IsLoaded())
                    _interstitial.Show();
            }
        }

        public void ShowRewardedVideo()
        {
            // Like ShowInterstitial: it does nothing unless RequestRewardBasedVideo has produced a
            // loaded video.
            if (_rewardBasedVideo != null)
            {
                if (_rewardBasedVideo.IsLoaded())
                    _rewardBasedVideo.Show();
            }
        }
		#endregion
	}
}
