/*
 * Shows rewarded video ads through the IronSource SDK and decides whether a placement may show
 * one. A small state machine routes SDK callbacks: Awake installs an uninitialized state that
 * throws, Initialize subscribes the SDK events and switches to idle, and ShowAd in idle switches
 * to an in-progress state that starts the video and later resolves the returned promise. PrepareAd
 * gates a placement on server authorization, SDK availability and capping, a matching database
 * entry, local cooldowns and limits, and a condition check. Past shows are kept as JSON in
 * PlayerPrefs and read back for the cooldown checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    #region Fields, properties and constructors

    private const string APP_KEY = "YOUR_IRONSOURCE_APP_KEY";
    /// <summary>
    /// PlayerPrefs key holding the JSON list of recorded shows, read by GetAdShows and rewritten by
    /// AddAdShow.
    /// </summary>
    private const string HISTORY = "ad_history";

    /// <summary>
    /// Current state; every SDK callback and ShowAd call is delegated to it, and only SetState
    /// replaces it.
    /// </summary>
    private RewardedVideoState state;

    #endregion

    #region Public members

    /// <summary>
    /// Must run after Awake. The events are subscribed before switching to idle, and until that
    /// switch the uninitialized state throws on ShowAd.
    /// </summary>
    public void Initialize()
    {
        App.Log(this, "Init started");
        IronSource.Agent.init(APP_KEY);

        IronSource.Agent.shouldTrackNetworkState(true);
        IronSource.Agent.validateIntegration();

        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnAdRewarded;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnAdShowFailed;
        IronSourceEvents.onRewardedVideoAdClickedEvent += OnAdClicked;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnAdClosed;
        IronSourceEvents.onRewardedVideoAdOpenedEvent += OnAdOpened;
        IronSourceEvents.onRewardedVideoAdStartedEvent += OnAdStarted;
        IronSourceEvents.onRewardedVideoAdEndedEvent += OnAdEnded;

        SetState(new IdleRewardedVideoState(this));
        App.Log(this, "Init complete");
    }

    private void OnAdStarted()
    {
        App.Log(this, "OnAdStarted");
    }

    private void OnAdOpened()
    {
        App.Log(this, "OnAdOpened");
    }

    private void OnAdEnded()
    {
        App.Log(this, "OnAdEnded");
    }

    private void OnAdClosed()
    {
        App.Log(this, "OnAdClosed");
        // A close that arrives while a show is still in progress ends it as a failure, so the
        // promise resolves with no reward instead of waiting. After a reward the state is already
        // idle and this branch is skipped.
        if (state is InProgressRewardedVideoState)
        {
            App.Log(this, "OnAdClosed#InProgressRewardedVideoState");
            state.OnAdShowFailed(new IronSourceError(-1, "OnAdClosed"));
        }
    }

    private void OnAdClicked(IronSourcePlacement placement)
    {
        App.Log(this, "OnAdClicked " + placement);
    }

    /// <summary>
    /// Returns true only when every check passes and the condition check yields a non-empty key.
    /// That key is stored on the database entry and OnAdReady is raised. Any failed check returns
    /// false with no side effects.
    /// </summary>
    public bool PrepareAd(AdPlacement placement)
    {
        var adString = PlacementToString(placement);
        App.Log(this, "Check: {0}", adString);

        if (!App.ServerManager.Authorized)
        {
            App.Log(this, " * Can't work offline");
            return false;
        }

        var ready = IronSource.Agent.isRewardedVideoAvailable();
        if (!ready)
        {
            App.Log(this, "IronSource.Unavailable");
            return false;
        }

        var capped = IronSource.Agent.isRewardedVideoPlacementCapped(adString);
        if (capped)
        {
            App.Log(this, "IronSource.Capped");
            return false;
        }

        // Database entries are matched by the same string the SDK uses for the placement.
        var ad = App.Data.Advertices.FirstOrDefault(x => x.Placement == adString);
        if (ad == null)
        {
            App.Log(this, "Can't find Advertice Info");
            return false;
        }

        var cooldown = AdCooldown(ad);
        if (cooldown)
        {
            return false;
        }

        var currentKey = App.ConditionManager.Check(ad);
        var keyHasChanged = !string.IsNullOrEmpty(currentKey);
        if (keyHasChanged)
        {
            ad.ConditionKey = currentKey;
            App.OnAdReady.Invoke(placement);
        }

        return keyHasChanged;
    }

    /// <summary>
    /// Returns true when the placement must wait. Three checks run in order: its own cooldown since
    /// its latest show, the CooldownOther of whichever placement showed most recently (only for
    /// Cooldownable entries), and a daily show limit.
    /// </summary>
    private bool AdCooldown(Database.Advertise ad)
    {
        var now = App.ServerManager.Timestamp;
        var history = GetAdShows();

        var last = history.LastOrDefault(x => x.placement == ad.Placement);
        if (last != null)
        {
            // Example: last show at 1000 and now 1300 give cd 300, so with Cooldown 600 the
            // placement is still cooling down.
            var cd = now - last.timestamp;
            if (cd < ad.Cooldown)
            {
                App.Log(this, "Cooldown (self) {0}/{1}", cd, ad.Cooldown);
                return true;
            }
        }

        if (ad.Cooldownable)
        {
            var global = history.LastOrDefault();
            // Both come from the same list, so a reference match means the latest show was this
            // placement, which the self check already covered.
            if (global != null && global != last)
            {
                var other = App.Data.Advertices.FirstOrDefault(x => x.Placement == global.placement);
                if (other != null)
                {
                    var cd = now - global.timestamp;
                    // The wait comes from the placement that showed last, not from the one being
                    // checked.
                    if (cd < other.CooldownOther)
                    {
                        App.Log(this, "Cooldown (global) {0}/{1} {2}", cd, ad.CooldownOther, global.placement);
                        return true;
                    }
                }
                else
                {
                    App.LogWarning(this, "History has '{0}' show, but db dosn't contain it", global.placement);
                }
            }
        }

        // Counts this placement's shows newer than now minus 86400, a day in seconds. Example:
        // Limit 2 with shows at now-100 and now-5000 gives count 2, so it is blocked. A show at
        // now-90000 would not count.
        if (ad.Limit > 0)
        {
            var count = history
                .Where(x => x.placement == ad.Placement)
                .Where(x => x.timestamp > now - 24 * 60 * 60)
                .Count();
            if (count >= ad.Limit)
            {
                App.Log(this, "Limit {0}", count);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// SDK callbacks go to the current state, which decides whether they end a show or are only
    /// logged.
    /// </summary>
    private void OnAdShowFailed(IronSourceError error)
    {
        App.Log(this, "OnAdShowFailed " + error);
        state.OnAdShowFailed(error);
    }

    private void OnAdRewarded(IronSourcePlacement placement)
    {
        App.Log(this, "OnAdRewarded " + placement);
        state.OnAdRewarded(placement);
    }

    /// <summary>
    /// Installs the throwing state first, so any call before Initialize fails instead of reaching a
    /// null state.
    /// </summary>
    private void Awake()
    {
        SetState(new UninitRewardedVideoState(this));
    }

    #endregion

    /// <summary>
    /// Forwards pause and resume to the SDK.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        IronSource.Agent.onApplicationPause(pause);
    }

    /// <summary>
    /// Maps a placement to the string used for SDK calls, database lookups and the show history;
    /// unmapped values throw.
    /// </summary>
    public static string PlacementToString(AdPlacement placement)
    {
        switch (placement)
        {
            case AdPlacement.QuestPanel: return "QUEST_PANEL";
            case AdPlacement.StartPopup: return "START_POPUP";
            case AdPlacement.LosePopup: return "LOSE_POPUP";
            case AdPlacement.LifePopup: return "LIFE_POPUP";
            default: throw new ArgumentOutOfRangeException(nameof(placement), "value: " + (int)placement);
        }
    }

    /// <summary>
    /// Behaviour depends on state: uninitialized throws, idle starts a show, and in progress
    /// returns an already fulfilled in-progress result.
    /// </summary>
    public Promise<AdResult> ShowAd(AdPlacement placement)
    {
        return state.ShowAd(placement);
    }

    
    /// <summary>
    /// The field is assigned before Start runs, so callbacks fired while the new state starts, such
    /// as during showRewardedVideo, already reach it.
    /// </summary>
    private void SetState(RewardedVideoState state)
    {
        this.state = state;
        App.Log(this, "SetState " + state);
        state.Start();
    }

    [Serializable]
    private class AdShows
    {
        public List<AdShow> list;
    }

    [Serializable]
    private class AdShow
    {
        public string placement;
        public long timestamp;
    }

    /// <summary>
    /// Returns an empty list when nothing is stored, when the stored JSON has no list, or when
    /// parsing throws.
    /// </summary>
    private List<AdShow> GetAdShows()
    {
        try
        {
            var json = PlayerPrefs.GetString(HISTORY);
            if (string.IsNullOrEmpty(json))
            {
                return new List<AdShow>();
            }

            var shows = UnityEngine.JsonUtility.FromJson<AdShows>(json);
            return shows.list ?? new List<AdShow>();
        }
        catch (Exception e)
        {
            App.LogException(this, e);
            return new List<AdShow>();
        }
    }
    
    /// <summary>
    /// A failure is logged and the show goes unrecorded, so it won't count toward cooldowns or
    /// limits.
    /// </summary>
    private void AddAdShow(string placement, long timestamp)
    {
        try
        {
            var shows = new AdShows();
            shows.list = GetAdShows();
            shows.list.Add(new AdShow()
            {
                placement = placement,
                timestamp = timestamp
            });

            // Keeps only the newest 100 entries. Example: with 101 entries RemoveRange(0, 1) drops
            // the oldest.
            if (shows.list.Count > 100)
            {
                shows.list.RemoveRange(0, shows.list.Count - 100);
            }
        
            var json = UnityEngine.JsonUtility.ToJson(shows);
            PlayerPrefs.SetString(HISTORY, json);
        }
        catch (Exception e)
        {
            App.LogException(this, e);
        }
    }


    // States

    private abstract class RewardedVideoState
    {
        protected readonly AdManager manager;

        protected RewardedVideoState(AdManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Called by SetState right after the state becomes current.
        /// </summary>
        public abstract void Start();
        public abstract void OnAdRewarded(IronSourcePlacement placement);
        public abstract void OnAdShowFailed(IronSourceError error);
        public abstract Promise<AdResult> ShowAd(AdPlacement placement);
    }

    /// <summary>
    /// Before Initialize, every callback and every ShowAd call throws.
    /// </summary>
    private class UninitRewardedVideoState : RewardedVideoState
    {
        public UninitRewardedVideoState(AdManager manager) : base(manager)
        {
        }

        public override void OnAdRewarded(IronSourcePlacement placement)
        {
            throw new InvalidOperationException("ad system not initialized");
        }

        public override void OnAdShowFailed(IronSourceError error)
        {
            throw new InvalidOperationException("ad system not initialized");
        }

        public override Promise<AdResult> ShowAd(AdPlacement placement)
        {
            throw new InvalidOperationException("ad system not initialized");
        }

        public override void Start()
        {
        }
    }

    /// <summary>
    /// No show is running. Stray SDK callbacks are only logged, and ShowAd starts a new show.
    /// </summary>
    private class IdleRewardedVideoState : RewardedVideoState
    {
        public IdleRewardedVideoState(AdManager manager) : base(manager)
        {
        }

        public override void Start()
        {
        }

        public override void OnAdRewarded(IronSourcePlacement placement)
        {
            App.LogWarning(this, "unexpected event: on ad rewarded, placement {0}", placement);
        }

        public override void OnAdShowFailed(IronSourceError error)
        {
            App.LogWarning(this, "unexpected event: ad show failed, error {0}", error);
        }

        public override Promise<AdResult> ShowAd(AdPlacement placement)
        {
            // The in-progress state owns the promise, which is returned before the video finishes.
            var inProgress = new InProgressRewardedVideoState(manager, placement);
            manager.SetState(inProgress);
            return inProgress.Result;
        }
    }

    /// <summary>
    /// One running show. It ends on the first reward or failure, including a close forwarded by
    /// AdManager, and after that it is no longer current.
    /// </summary>
    private class InProgressRewardedVideoState : RewardedVideoState
    {
        public readonly AdPlacement Placement;
        public readonly Promise<AdResult> Result = new Promise<AdResult>();

        public InProgressRewardedVideoState(AdManager manager, AdPlacement placement) : base(manager)
        {
            Placement = placement;
        }

        /// <summary>
        /// Starts the video for the placement stored at creation.
        /// </summary>
        public override void Start()
        {
            IronSource.Agent.showRewardedVideo(PlacementToString(Placement));
        }

        /// <summary>
        /// Returning to idle first lets continuations of the promise start another show. The show
        /// is recorded for cooldowns whether it was rewarded or not.
        /// </summary>
        private void Finish(AdResult result)
        {
            manager.SetState(new IdleRewardedVideoState(manager));
            manager.AddAdShow(PlacementToString(Placement), App.ServerManager.Timestamp);
            Result.Fulfill(result);
        }

        public override void OnAdRewarded(IronSourcePlacement placement)
        {
            App.Log(this, "OnAdRewarded placement: " + placement);
            // The reward name and amount come from the SDK placement, while the result carries the
            // placement this show was started for.
            var item = new Quantity(placement.getRewardName(), placement.getRewardAmount());
            Finish(new RewardAdResult(item, Placement));
        }

        public override void OnAdShowFailed(IronSourceError error)
        {
            App.Log(this, "OnAdShowFailed error: " + error);
            Finish(new NoRewardAdResult(Placement));
        }

        /// <summary>
        /// A second request during a show starts nothing and gets an already fulfilled result
        /// naming the running placement.
        /// </summary>
        public override Promise<AdResult> ShowAd(AdPlacement placement)
        {
            var promise = new Promise<AdResult>();
            promise.Fulfill(new VideoInProgressAdResult(Placement));
            return promise;
        }
    }
}
