// Stand-in for the ad network's Android SDK (Android.Gms.Ads): there is no network, so an
// interstitial fails to load (no fill) a moment after it is asked for, and the listener hears it
// on the game view's frame thread, between two frames.
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public abstract class AdListener
    {
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdClosed() { }
    }

    public class InterstitialAd
    {
        const int ErrorCodeNoFill = 3;

        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            Task.Delay(500).ContinueWith(_ => OpenTK.Platform.Android.AndroidGameView.Post(() => AdListener?.OnAdFailedToLoad(ErrorCodeNoFill)));
        }

        public void Show() { }
    }
}
