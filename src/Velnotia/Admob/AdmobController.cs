/*
 * Logs each interstitial and rewarded video event to the Unity console. The public parameterless
 * methods have the shape of AdmobManager's UnityEvent callbacks, so they can be bound to them in
 * the inspector. Awake and Start do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;

namespace Velnotia.Admob
{
	public class AdmobController : MonoBehaviour
	{
        private void Awake()
        {
            
        }

        private void Start()
        {
            
        }
        

        public void OnInterstitialLoaded()
		{
			Debug.Log("Interstitial loaded");
		}

		public void OnInterstitialFailedToLoad()
		{
			Debug.Log("Interstitial failed to load");
		}

		public void OnInterstitialOpened()
		{
			Debug.Log("Interstitial opened");
		}

		public void OnInterstitialClosed()
		{
			Debug.Log("Interstitial closed");
		}

		public void OnInterstitialLeavingApp()
		{
			Debug.Log("Interstitial clicked. Leaving app...");
		}


		public void OnRewardedVideolLoaded()
		{
			Debug.Log("Rewarded Video loaded");
		}
		
		public void OnRewardedVideoFailedToLoad()
		{
			Debug.Log("Rewarded Video failed to load");
		}
		
		public void OnRewardedVideoOpened()
		{
			Debug.Log("Rewarded Video opened");
		}
		
		public void OnRewardedVideoClosed()
		{
			Debug.Log("RewardedV ideo closed");
		}
		
		public void OnRewardedVideoLeavingApp()
		{
			Debug.Log("Rewarded Video clicked. Leaving app...");
		}
		
		public void OnRewardedVideoStarted()
		{
			Debug.Log("Rewarded  Video started");
		}

		/// <summary>
		/// AdmobManager raises OnRewardedVideoEnded from its reward callback, so this runs when the
		/// reward is granted.
		/// </summary>
		public void OnRewardedVideoEnded()
		{
			Debug.Log("Rewarded  Video ended. Get your reward!");
		}
	}
}
