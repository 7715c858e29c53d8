// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ads are served; a banner keeps
// whether it is loaded and shown, and the host can close it as a user would.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize(-1, 50);
        public int Width { get; private set; }
        public int Height { get; private set; }
        public AdSize(int width, int height) { Width = width; Height = height; }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class BannerView
    {
        /// <summary>The banner made last, for the host.</summary>
        public static BannerView Last;
        public event EventHandler<EventArgs> OnAdClosed;
        public bool IsLoaded { get; private set; }
        public bool IsShown { get; private set; }
        public bool IsDestroyed { get; private set; }

        public BannerView(string adUnitId, AdSize adSize, int x, int y) { Last = this; }

        /// <summary>A loaded banner shows itself.</summary>
        public void LoadAd(AdRequest request) { IsLoaded = true; IsShown = true; }
        public void Show() { IsShown = IsLoaded && !IsDestroyed; }
        public void Hide() { IsShown = false; }
        public void Destroy() { IsDestroyed = true; IsShown = false; }

        /// <summary>Host: the user closes the banner.</summary>
        public void CloseByUser()
        {
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}
