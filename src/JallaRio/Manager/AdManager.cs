/*
 * Keeps one persistent game object that sets up two video ad networks, Vungle and Unity Ads,
 * tracks which of them has an ad ready, and plays a randomly chosen ready one on request. Callers
 * must call Initailize first; Unity then runs Start on the new component, which initializes each
 * provider listed in _availableVideoProviders. Vungle reports readiness through its own events,
 * while Unity Ads readiness is polled every two seconds by a coroutine; both paths go through
 * TogglePlayableVideoAd, which updates the shared _playableVideoProviders list and raises
 * OnVideoAdPlayable. Playback results from either network reach subscribers through the static
 * events.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

namespace JallaRio.Manager
{
    public class AdManager : MonoBehaviour
    {
        /// <summary>
        /// Set once by Initailize; the static members check it, so calls made before setup either
        /// return false, warn or do nothing.
        /// </summary>
        private static AdManager _instance;

        /// <summary>
        /// Each event starts with an empty delegate, so it can be invoked without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public static event Action OnVideoAdPlayed = delegate { };
        public static event Action<AdFinishedEventArgs> OnVideoAdFinished = delegate { };
        public static event Action<bool> OnVideoAdPlayable = delegate { };
        public static event Action<string> OnVideoAdLog = delegate { };

        static readonly string AndroidGameId = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
        static readonly string IosGameId = "YOUR_UNITY_ADS_IOS_GAME_ID";
        public static bool EnableUnityTestMode = false;
        public static readonly string ZoneId = "rewardedVideo";

        /// <summary>
        /// Start initializes the providers in this list order.
        /// </summary>
        readonly List<AdProvider> _availableVideoProviders = new List<AdProvider>() { AdProvider.Vungle, AdProvider.Unity };
        readonly List<AdProvider> _initailizedVideoProviders = new List<AdProvider>();
        /// <summary>
        /// Providers that currently report a ready ad; TogglePlayableVideoAd keeps each one in the
        /// list at most once.
        /// </summary>
        readonly List<AdProvider> _playableVideoProviders = new List<AdProvider>();
        readonly Dictionary<string, object> _vunglePlayOptions = new Dictionary<string, object>()
        {
            { "incentivized", false },
            { "immersive", true },
        };

        enum AdProvider
        {
            None,
            Vungle,
            Unity,
        }

        public AdManager()
        {
           
        }

        /// <summary>
        /// False both before Initailize and while no provider is ready.
        /// </summary>
        public static bool VideoAdPlayable => _instance != null && _instance._playableVideoProviders.Count > 0;

        public static void Initailize()
        {
            if (_instance != null)
            {
                return;
            }
            // DontDestroyOnLoad keeps the manager and its polling coroutine alive across scene
            // loads. Start runs later, before the component's first update, so providers are not
            // yet initialized when this method returns.
            var go = new GameObject("[AdManager]");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<AdManager>();
            UUNI.Utilities.Debugger.Debug("[AdManager] initialized.");
        }

        public static void PlayVideoAd()
        {
            if (_instance == null)
            {
                UUNI.Utilities.Debugger.Warn("[AdManager] can't play video ad before initialized.");
                return;
            }
            _instance.InternalPlayVideoAd();
        }

        // Use this for initialization
        void Start()
        {
            InitailizeProviders();
        }

        private void InitailizeProviders()
        {
            for (var i = 0; i < _availableVideoProviders.Count; i++)
            {
                switch (_availableVideoProviders[i])
                {
                    case AdProvider.Vungle:
                        InitailizeVungle();
                        break;
                    case AdProvider.Unity:
                        InitailizeUnity();
                        break;
                }
            }
        }

        void OnDestroy()
        {
            UnsubscribeVungleEvents();
        }

        void InternalPlayVideoAd()
        {
            if (_playableVideoProviders.Count == 0)
            {
                UUNI.Utilities.Debugger.Warn("[AdManager] no playable video ad provider.");
                return;
            }
            // The integer overload of Random.Range excludes its upper bound, so with two ready
            // providers the index is 0 or 1.
            var provider = _playableVideoProviders[UnityEngine.Random.Range(0, _playableVideoProviders.Count)];
            switch (provider)
            {
                case AdProvider.Vungle:
                    Vungle.playAdWithOptions(_vunglePlayOptions);
                    UUNI.Utilities.Debugger.Debug("[AdManager] play vungle video ad.");
                    break;
                case AdProvider.Unity:
                    UUNI.Utilities.Debugger.Debug("[AdManager] play unity video ad.");
                    var options = new UnityEngine.Advertisements.ShowOptions();
                    options.resultCallback = HandleShowResult;
                    Advertisement.Show(ZoneId, options);
                    // For Unity Ads, OnVideoAdPlayed is raised right after Show is called. For
                    // Vungle, it is raised later from the ad-started callback.
                    OnVideoAdPlayed();
                    break;
            }
        }

        private void TogglePlayableVideoAd(AdProvider provider, bool playable)
        {
            if (playable)
            {
                if (!_playableVideoProviders.Contains(provider))
                {
                    _playableVideoProviders.Add(provider);
                }
                // Raised on every true report, including each two-second poll while a Unity ad
                // stays ready, not only when the state changes.
                OnVideoAdPlayable(true);
            }
            else
            {
                if (_playableVideoProviders.Contains(provider))
                {
                    _playableVideoProviders.Remove(provider);
                }
                // False is raised only when no provider is left. For example, Vungle turning
                // unplayable while Unity is ready raises nothing.
                if (_playableVideoProviders.Count == 0)
                {
                    OnVideoAdPlayable(false);
                }
            }
        }

        #region Unity

        private void InitailizeUnity()
        {
            UUNI.Utilities.Debugger.Debug("[AdManager]InitailizeUnity() Advertisement.isSupported={0}", Advertisement.isSupported);
            if (Advertisement.isSupported && !Advertisement.isInitialized)
            {
                // Only the Android game id is passed here, whatever the platform.
                Advertisement.Initialize(AndroidGameId, EnableUnityTestMode);
            }
            // The poll starts even when Advertisement is unsupported; in that case each poll
            // reports Unity as not ready.
            StartCoroutine(UnityVideoUpdate());
        }

        void HandleShowResult(ShowResult result)
        {
            UUNI.Utilities.Debugger.Debug("[AdManager] unity video Result.{0}", result);
            switch (result)
            {
                case ShowResult.Finished:
                    OnVideoAdFinished(new AdFinishedEventArgs() { IsCompletedView = true });
                    break;
                case ShowResult.Failed:
                // Failed and Skipped are both reported as an incomplete view, so subscribers
                // cannot tell them apart.
                case ShowResult.Skipped:
                    OnVideoAdFinished(new AdFinishedEventArgs() { IsCompletedView = false });
                    break;
            }
        }

        private IEnumerator UnityVideoUpdate()
        {
            // Runs for the life of the component; Unity stops the coroutine when the game object
            // is destroyed.
            while (true)
            {
                TogglePlayableVideoAd(AdProvider.Unity, Advertisement.isInitialized && Advertisement.IsReady(ZoneId));
                yield return new WaitForSeconds(2f);
            }
        }

        #endregion Unity

        #region Vungle

        private void InitailizeVungle()
        {
            // Guards against a second init call and against subscribing the handlers twice, which
            // would make every callback fire twice.
            if (_initailizedVideoProviders.Contains(AdProvider.Vungle))
            {
                return;
            }
            // Game.UwpNew selects which Windows app id is passed.
            var vungleId = JallaRio.Framework.Game.UwpNew ? "YOUR_VUNGLE_WINDOWS_APP_ID" : "YOUR_VUNGLE_WINDOWS_LEGACY_APP_ID";
            Vungle.init("YOUR_VUNGLE_ANDROID_APP_ID", "YOUR_VUNGLE_IOS_APP_ID", vungleId);
            SubscribeVungleEvents();
            _initailizedVideoProviders.Add(AdProvider.Vungle);
            UUNI.Utilities.Debugger.Debug("[AdManager] vungle video ad initialized.");
        }

        void SubscribeVungleEvents()
        {
            Vungle.onAdStartedEvent += VungleAdStartedEvent;
            Vungle.onAdFinishedEvent += VungleAdFinishedEvent;
            Vungle.adPlayableEvent += VungleAdPlayableEvent;
            Vungle.onLogEvent += VungleAdLogEvent;
        }

        /// <summary>
        /// The Vungle events are static, so the handlers are removed on destroy to stop callbacks
        /// reaching a destroyed component.
        /// </summary>
        void UnsubscribeVungleEvents()
        {
            Vungle.onAdStartedEvent -= VungleAdStartedEvent;
            Vungle.onAdFinishedEvent -= VungleAdFinishedEvent;
            Vungle.adPlayableEvent -= VungleAdPlayableEvent;
            Vungle.onLogEvent -= VungleAdLogEvent;
        }

        void VungleAdStartedEvent()
        {
            UUNI.Utilities.Debugger.Debug("[AdManager] vungle video ad start play.");
            OnVideoAdPlayed();
            // Vungle leaves the ready list once its ad starts, so it is not picked again until
            // Vungle reports that it is playable again.
            TogglePlayableVideoAd(AdProvider.Vungle, false);
        }

        void VungleAdFinishedEvent(AdFinishedEventArgs args)
        {
            UUNI.Utilities.Debugger.Debug(string.Format("[AdManager] vungle ad finishedArgs={{IsCompleted:{0}, WasCallToActionClicked:{1}, TotalDuration:{2}, TimeWatched:{3}",
                       args.IsCompletedView, args.WasCallToActionClicked, args.TotalDuration, args.TimeWatched));
            // Vungle's args are forwarded unchanged, while the Unity path builds new args that
            // only set IsCompletedView.
            OnVideoAdFinished(args);
        }

        void VungleAdPlayableEvent(bool playable)
        {
            UUNI.Utilities.Debugger.Debug("[AdManager] vungle ad playable={0}", playable);
            TogglePlayableVideoAd(AdProvider.Vungle, playable);
        }

        void VungleAdLogEvent(string message)
        {
            UUNI.Utilities.Debugger.Debug("[AdManager] vungle ad message={0}", message);
            // Each Vungle log message goes to OnVideoAdLog subscribers as well as to the debugger.
            OnVideoAdLog(message);
        }

        #endregion
    }
}
