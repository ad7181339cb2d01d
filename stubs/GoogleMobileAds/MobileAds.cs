// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ads are fetched. Every load succeeds
// and every shown ad opens (and rewards) and closes, each answer on a later frame and, as the SDK
// answers, on a thread of its own (the frame waits for it); each ad shown or hidden is logged, so a run
// shows where ads appear.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("[Ads] initialized (" + appId + ")");
        }

        // Runs each step on its own frame, the first on the next frame, each on another thread.
        internal static void OnLaterFrames(params Action[] steps) => Run(steps, 0);

        // How long a shown ad stays on screen before the player closes it.
        private const float ShownSeconds = 2f;

        // Shows a loaded ad once (it must load again to show again): each step a frame apart, the
        // last (the close) once the ad has been on screen for its time.
        internal static void Play(ref bool loaded, params Action[] steps)
        {
            if (loaded)
            {
                loaded = false;
                var timed = new Action[steps.Length + (int)(ShownSeconds / UnityPlayer.FrameStep)];
                Array.Copy(steps, timed, steps.Length - 1);
                for (var i = steps.Length - 1; i < timed.Length - 1; i++) timed[i] = () => { };
                timed[timed.Length - 1] = steps[steps.Length - 1];
                Run(timed, 0);
            }
        }

        private static void Run(Action[] steps, int index)
        {
            if (index < steps.Length)
            {
                UnityPlayer.NextFrame(() =>
                {
                    try
                    {
                        Task.Run(steps[index]).GetAwaiter().GetResult();
                    }
                    finally
                    {
                        // A handler that throws does not keep the ad from closing.
                        Run(steps, index + 1);
                    }
                });
            }
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(), IABBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top, Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        private readonly AdPosition _position;
        private bool _loaded, _visible = true, _destroyed, _onScreen;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _position = position;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            MobileAds.OnLaterFrames(() =>
            {
                if (!_destroyed)
                {
                    _loaded = true;
                    Show(_visible);
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>A banner asked to show before it has loaded appears once it loads.</summary>
        public void Show() => Show(true);

        public void Hide() => Show(false);

        public void Destroy()
        {
            _destroyed = true;
            Show(false);
        }

        private void Show(bool visible)
        {
            _visible = visible;
            bool onScreen = _loaded && _visible && !_destroyed;
            if (onScreen != _onScreen)
            {
                _onScreen = onScreen;
                Debug.Log(onScreen ? "[Ads] banner shown (" + _position + ")" : "[Ads] banner hidden");
            }
        }
    }

    public class InterstitialAd
    {
        private bool _loaded, _destroyed;

        public InterstitialAd(string adUnitId)
        {
        }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            MobileAds.OnLaterFrames(() =>
            {
                _loaded = !_destroyed;
                if (_loaded)
                {
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public bool IsLoaded() => _loaded;

        /// <summary>The ad opens on the next frame and is closed once it has been on screen.</summary>
        public void Show()
        {
            MobileAds.Play(ref _loaded,
                () =>
                {
                    Debug.Log("[Ads] interstitial shown");
                    OnAdOpening?.Invoke(this, EventArgs.Empty);
                },
                () =>
                {
                    Debug.Log("[Ads] interstitial closed");
                    OnAdClosed?.Invoke(this, EventArgs.Empty);
                });
        }

        public void Destroy()
        {
            _destroyed = true;
            _loaded = false;
        }
    }

    public class RewardBasedVideoAd
    {
        private bool _loaded;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded, OnAdStarted, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            MobileAds.OnLaterFrames(() =>
            {
                _loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded() => _loaded;

        /// <summary>The video starts, is watched to the end (rewarding) and then closed.</summary>
        public void Show()
        {
            MobileAds.Play(ref _loaded,
                () =>
                {
                    Debug.Log("[Ads] rewarded video shown");
                    OnAdStarted?.Invoke(this, EventArgs.Empty);
                },
                () => OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 }),
                () =>
                {
                    Debug.Log("[Ads] rewarded video closed");
                    OnAdClosed?.Invoke(this, EventArgs.Empty);
                });
        }
    }
}
