/*
 * Keeps one persistent AdController that passes banner, interstitial and rewarded video requests
 * on to AdmobManager.Instance. It also records load results and the moment a rewarded video opens.
 * The public parameterless On* methods match the shape of AdmobManager's UnityEvents, so they can
 * be bound to them. They set the two loaded flags and the timer.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.UI;
using Velnotia.Admob;

public class AdController : MonoBehaviour
{
    // Banner
    private BannerView _banner;

    public static AdController singleton;

    [HideInInspector]
    public bool interstitialWasLoaded;
    [HideInInspector]
    public bool videoWasLoaded;

    public DateTime _timer; //таймер просмотра рекламы
    public TimeSpan _adTime; //требуемое время между просмотрами

    private void Awake()
    {
        // The object survives scene loads, and each Awake overwrites singleton, so the last
        // AdController to wake is the one other scripts reach.
        DontDestroyOnLoad(gameObject);

        singleton = this;

        videoWasLoaded = false;
        interstitialWasLoaded = false;

        // Hours, minutes, seconds: a gap of 25 seconds.
        _adTime = new TimeSpan(0, 0, 25);
    }

    public void ShowTopBanner()
    {
        // Only one banner is held at a time, so the old view is destroyed before its reference is
        // replaced.
        if (_banner != null)
            _banner.Destroy();

        _banner = AdmobManager.Instance.RequestBanner(AdPosition.Top);
    }

    public void ShowBottomBanner()
    {
        if (_banner != null)
            _banner.Destroy();

        _banner = AdmobManager.Instance.RequestBanner(AdPosition.Bottom);
    }

    public void HideBanner()
    {
        // Hide keeps the view alive; the next Show*Banner call destroys it and requests a fresh
        // one.
        if (_banner != null)
            _banner.Hide();
    }

    public void LoadInterstitial()
    {
        AdmobManager.Instance.RequestInterstitial();
    }

    public void ShowInterstitial()
    {
        AdmobManager.Instance.ShowInterstitial();
    }

    public void LoadRewardedVideo()
    {
        AdmobManager.Instance.RequestRewardBasedVideo();
    }

    public void ShowRewardedVideo()
    {
        AdmobManager.Instance.ShowRewardedVideo();
    }

    public void OnInterstitialLoaded()
    {
        interstitialWasLoaded = true;
    }

    public void OnInterstitialFailedToLoad()
    {
        interstitialWasLoaded = false;
    }

    public void OnRewardedVideolLoaded()
    {
        videoWasLoaded = true;
    }

    public void OnRewardedVideoFailedToLoad()
    {
        videoWasLoaded = false;
    }

    public void OnRewardedVideoOpened()
    {
        // Local wall-clock time at which the rewarded video opened, kept beside _adTime.
        _timer = DateTime.Now;
    }

    public void OnRewardedVideoClosed()
    {

    }

    public void OnRewardedVideoLeavingApp()
    {
        
    }

    public void OnRewardedVideoStarted()
    {
        
    }

    public void OnRewardedVideoEnded()
    {
        

    }

}
