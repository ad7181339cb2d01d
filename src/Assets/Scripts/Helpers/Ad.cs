/*
 * Holds one lazily created wrapper around the Google Mobile Ads library that loads banner,
 * interstitial and rewarded video ads. The first Instance access creates the wrapper and
 * initializes the library; each Request method then replaces or reloads its ad and returns it for
 * the caller to show and handle.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    class Ad
    {
        private static Ad _instance;

        private BannerView _banner;
        private InterstitialAd _interstitialAd;
        private RewardBasedVideoAd _rewardBasedVideoAd;

        public static Ad Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                // Initialization runs only when the wrapper is first created.
                _instance = new Ad();
                MobileAds.Initialize("<admob-app-id>");

                return _instance;
            }
        }

        public BannerView RequestBanner(AdSize adSize, AdPosition adPosition = AdPosition.Top)
        {
            if (_banner != null)
            {
                // The old banner is destroyed so only one is held.
                _banner.Destroy();
            }

            _banner = new BannerView(GetBannerAdUnitId(), adSize, adPosition);
            _banner.LoadAd(new AdRequest.Builder().Build());
            // Loaded hidden; the caller decides when to show it.
            _banner.Hide();

            return _banner;
        }
        public InterstitialAd RequestInterstitial()
        {
            if (_interstitialAd != null)
            {
                _interstitialAd.Destroy();
            }

            _interstitialAd = new InterstitialAd(GetInterstitialAdUnitId());
            _interstitialAd.LoadAd(new AdRequest.Builder().Build());

            return _interstitialAd;
        }

        public RewardBasedVideoAd RequestRewardBasedVideoAd()
        {
            if (_rewardBasedVideoAd == null)
            {
                // The library's shared rewarded instance is fetched once and reloaded on every
                // call.
                _rewardBasedVideoAd = RewardBasedVideoAd.Instance;
            }

            _rewardBasedVideoAd.LoadAd(new AdRequest.Builder().Build(), GetRewardedAdUnitId());

            return _rewardBasedVideoAd;
        }

        private static string GetBannerAdUnitId()
        {
            // Debug builds use one fixed unit ID, other builds the configured one.
            return Debug.isDebugBuild ? "ca-app-pub-3940256099942544/6300978111" : "<admob-banner-ad-unit-id>";
        }

        private static string GetInterstitialAdUnitId()
        {
            return Debug.isDebugBuild ? "ca-app-pub-3940256099942544/1033173712" : "<admob-interstitial-ad-unit-id>";
        }

        private static string GetRewardedAdUnitId()
        {
            return Debug.isDebugBuild ? "ca-app-pub-3940256099942544/5224354917" : "<admob-rewarded-ad-unit-id>";
        }
    }
}
