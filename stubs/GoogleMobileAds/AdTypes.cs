// Stand-in for the mobile ads plugin (GoogleMobileAds.Api): request, size, position and event argument types.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }
}
