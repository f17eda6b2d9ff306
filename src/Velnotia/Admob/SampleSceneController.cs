/*
 * Serves as a demo scene controller. Its button methods pass banner, interstitial and rewarded
 * video actions to AdmobManager.Instance, and it holds at most one banner. Its parameterless
 * callbacks, shaped like the manager's UnityEvents, each add a status line to infoLabel. The
 * object persists across scene loads, together with its banner reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Velnotia.Admob
{
    public class SampleSceneController : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned. ClearInfo resets it to a header line, and each callback adds one line
        /// to it.
        /// </summary>
        public Text infoLabel;

        // Banner
        private GoogleMobileAds.Api.BannerView banner;

        private void Awake()
        {
            // Keeping the object alive also keeps the banner reference, so a banner shown in one
            // scene can still be hidden or replaced from the next.
            DontDestroyOnLoad(gameObject);
        }

        public void ShowTopBanner()
        {
            // The previous banner is destroyed before it is replaced, so no view is left without a
            // reference.
            if (banner != null)
                banner.Destroy();

            banner = AdmobManager.Instance.RequestBanner(GoogleMobileAds.Api.AdPosition.Top);
        }

        public void ShowBottomBanner()
        {
            if (banner != null)
                banner.Destroy();

            banner = AdmobManager.Instance.RequestBanner(GoogleMobileAds.Api.AdPosition.Bottom);
        }

        public void HideBanner()
        {
            // Hide keeps the view; a later Show*Banner destroys it and requests a new one.
            if (banner != null)
                banner.Hide();
        }

        public void LoadInterstitial()
        {
            // This only starts a load; ShowInterstitial does nothing until OnInterstitialLoaded
            // has fired.
            AdmobManager.Instance.RequestInterstitial();
        }

        public void ShowInterstitial()
        {
            AdmobManager.Instance.ShowInterstitial();
        }

        public void LoadRewardedVideo()
        {
            // The manager skips the request if a rewarded video is already loaded.
            AdmobManager.Instance.RequestRewardBasedVideo();
        }

        public void ShowRewardedVideo()
        {
            // This does nothing unless a rewarded video has loaded.
            AdmobManager.Instance.ShowRewardedVideo();
        }

        public void ClearInfo()
        {
            // Clears the accumulated log back to its header.
            infoLabel.text = "Info:\n";
        }

        public void OnInterstitialLoaded()
        {
            // Every callback adds to the text, so the label keeps growing until ClearInfo runs.
            infoLabel.text += "Interstitial Loaded\n";
        }

        public void OnInterstitialFailedToLoad()
        {
            infoLabel.text += "Interstitial failed to load\n";
        }

        public void OnInterstitialOpened()
        {
            infoLabel.text += "Interstitial opened\n";
        }

        public void OnInterstitialClosed()
        {
            infoLabel.text += "Interstitial closed\n";
        }

        public void OnInterstitialLeavingApp()
        {
            infoLabel.text += "Interstitial leaving app\n";
        }

        public void OnRewardedVideolLoaded()
        {
            infoLabel.text += "Rewarded Video loaded\n";
        }

        /// <summary>
        /// Only the fact of failure is shown, because the manager does not pass the error details
        /// on.
        /// </summary>
        public void OnRewardedVideoFailedToLoad()
        {
            infoLabel.text += "Rewarded Video failed to load\n";
        }

        public void OnRewardedVideoOpened()
        {
            infoLabel.text += "Rewarded Video opened\n";
        }

        public void OnRewardedVideoClosed()
        {
            infoLabel.text += "RewardedV ideo closed\n";
        }

        public void OnRewardedVideoLeavingApp()
        {
            infoLabel.text += "Rewarded Video clicked. Leaving app...\n";
        }

        public void OnRewardedVideoStarted()
        {
            infoLabel.text += "Rewarded  Video started\n";
        }

        /// <summary>
        /// The manager invokes this from its reward callback, so the line appears when the reward
        /// is granted, not when playback stops.
        /// </summary>
        public void OnRewardedVideoEnded()
        {
            infoLabel.text += "Rewarded  Video ended. Get your reward!\n";
        }
    }
}
