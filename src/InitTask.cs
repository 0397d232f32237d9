/*
 * Runs app startup as one promise chain: configuration, consent, server auth, forced-update check,
 * asset bundle upgrade, user load, map scene load, manager initialization, server state merge,
 * pending purchase restore, closing a level left open, and final activation. Steps that need
 * frames start a coroutine on App.Instance and fulfill a promise from it. Several steps report
 * loading progress through App.OnProgress in rising bands: 0 to 0.2 for auth, 0.2 to 0.3 and 0.3
 * to 0.85 for bundles, and 0.85 to 0.95 for the scene.
 */
using System;
using System.Collections;
using Fabric.Crashlytics;
using Modules.Core.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class InitTask : AppTask
{
    public override IEnumerator Run()
    {
        // Each step starts only after the previous one resolves, so the user is loaded before the
        // managers initialize and before MergeUser merges server state into it.
        yield return Promise.Resolved()
            .Then(Configure)
            .Then(Agreements)
            .Then(Authorization)
            .Then(App.UI.Get<ForceUpdatePopup>().Init)
            .Then(Upgrade)
            .Then(LoadUser)
            .Then(LoadScene)
            .Then(App.SocialManager.Initialize)
            .Then(App.MRGSManager.Initialize)
            .Then(App.TrackManager.Initialize)
            .Then(App.DailyBonusManager.Initialize)
            .Then(App.AdManager.Initialize)
            .Then(App.NotificationsManager.Initialize)
            .Then(App.MailboxManager.Initialize)
            .Then(App.BotManager.Initialize)
            .Then(MergeUser)
            .Then(RestorePending)
            .Then(CloseOpenedLevel)
            .Then(Complete)
            .Then(Promise.Fulfill, Promise.Reject);
    }

    private void Configure()
    {
        App.Log(this, "Configure");
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Config flags switch off the tutorial and story trigger sections, and the preloader is
        // skipped when it is disabled or when the bot manager is active.
        if (App.Config.NoTutorial)
            App.TriggerManager.SetSectionActive("Tutor", false);

        if (App.Config.NoStory)
            App.TriggerManager.SetSectionActive("Story", false);

        if (!App.Config.NoPreloader && !App.Config.BotManagerConfig.Active)
            App.UI.Get<PreloaderPanel>().Open();
    }

    private Promise Agreements()
    {
        App.Log(this, "Agreements");
        return App.MRGSManager.OpenGDPR();
    }

    private Promise Authorization()
    {
        App.Log(this, "Authorization");
        // With the server disabled, the session IDs and token are set to -1 and the step resolves
        // at once without contacting the server.
        if (App.Config.NoServer)
        {
            App.ServerManager.Session.UserID = "-1";
            App.ServerManager.Session.StatID = -1;
            App.ServerManager.Session.UserToken = "-1";
            return Promise.Resolved();
        }

        Promise authPromise = new Promise();
        App.Instance.StartCoroutine(AuthorizationCoroutine(authPromise));
        return authPromise;
    }

    private IEnumerator AuthorizationCoroutine(Promise promise)
    {
        float authStart = Time.unscaledTime;
        Promise auth = App.ServerManager.Auth();

        // Polls the auth promise each frame and maps elapsed unscaled time over 10 seconds onto
        // progress 0 to 0.2. After 5 seconds r is 0.5 and progress is 0.1, and Lerp clamps
        // progress at 0.2 past 10 seconds. The outer promise is fulfilled once waiting ends,
        // regardless of how auth ended.
        while (auth.keepWaiting)
        {
            float dt = Time.unscaledTime - authStart;
            float r = dt / 10f;
            float progress = Mathf.Lerp(0f, 0.2f, r);
            App.OnProgress.Invoke(progress);
            yield return null;
        }

        promise.Fulfill();
    }

    private Promise Upgrade()
    {
        // With the map disabled, no bundles are downloaded.
        if (App.Config.NoMap)
        {
            return null;
        }

        App.Log(this, "Upgrade");
        Promise upgradePromise = new Promise();
        App.Instance.StartCoroutine(UpgradeCoroutine(upgradePromise));
        return upgradePromise;
    }

    private IEnumerator UpgradeCoroutine(Promise result)
    {
        // A bundle manager init failure rejects the result. The db bundle is loaded only if the
        // manager reports itself initialized, and its first Database asset becomes
        // App.Instance.data.
        yield return App.BundleManager.Initialize().Catch(result.Reject);
        if (App.BundleManager.Initialized)
        {
            yield return UpgradeBundle(result, "db", 0.2f, 0.3f, (bundle) =>
            {
                App.Instance.data = bundle.LoadAllAssets<Database>()[0];
            });

            // The map bundle is fetched only when the map is enabled and no built-in scene named
            // Map exists. Its check throws when no scene path contains Map, and UpgradeBundle
            // turns that exception into a rejection.
            bool needMapBundle = App.Config.NoMap == false && HasScene("Map") == false;
            if (needMapBundle)
            {
                yield return UpgradeBundle(result, "map", 0.3f, 0.85f, (bundle) =>
                {
                    string[] scenes = bundle.GetAllScenePaths();
                    bool isValid = System.Array.Exists(scenes, x => x.Contains("Map"));

                    if (isValid == false)
                    {
                        throw new Exception("Corrupted Bundle");
                    }
                });
            }

            result.Fulfill();
        }
    }

    private IEnumerator UpgradeBundle(Promise promise, string bundleName, float from, float to, Action<AssetBundle> success = null)
    {
        UnityWebRequestAsyncOperation bundleAsync = App.BundleManager.Request(bundleName);
        // Maps download progress from 0 to 1 onto the step's band; for the db bundle (0.2 to 0.3),
        // a half-done download reports 0.25.
        while (!bundleAsync.isDone)
        {
            float ratio = Mathf.Lerp(from, to, bundleAsync.progress);
            App.OnProgress.Invoke(ratio);
            yield return null;
        }

        // An exception from reading the bundle or from the success callback rejects the passed
        // promise instead of escaping the coroutine.
        try
        {
            success(DownloadHandlerAssetBundle.GetContent(bundleAsync.webRequest));
        }
        catch (Exception e)
        {
            promise.Reject(e);
        }
    }

    private Promise LoadUser()
    {
        return App.Do<LoadTask>().Begin();
    }

    private Promise LoadScene()
    {
        Promise loadScenePromise = new Promise();
        App.Instance.StartCoroutine(LoadSceneCoroutine(loadScenePromise));
        return loadScenePromise;
    }

    private IEnumerator LoadSceneCoroutine(Promise promise)
    {
        if (App.Config.NoMap == false)
        {
            YieldInstruction loadYield = App.MapManager.LoadScene(false);
            AsyncOperation loadAsync = loadYield as AsyncOperation;
            if (loadAsync != null)
            {
                // Waits until load progress reaches 0.9, rescaling 0 to 0.9 onto 0.85 to 0.95, so
                // progress 0.45 reports 0.9; afterwards it pauses two seconds. A result that is
                // not an AsyncOperation is simply yielded.
                while (loadAsync.progress < 0.9f)
                {
                    float progress = Mathf.Lerp(0.85f, 0.95f, loadAsync.progress / 0.9f);
                    App.OnProgress.Invoke(progress);
                    yield return null;
                }

                float p = Mathf.Lerp(0.85f, 0.95f, loadAsync.progress / 0.9f);
                Debug.Log("Stop on " + p + " - " + loadAsync.progress);

                yield return new WaitForSeconds(2);
            }
            else
            {
                yield return loadYield;
            }
        }

        promise.Fulfill();
    }

    private Promise CloseOpenedLevel()
    {
        if (App.User.LevelOpened)
        {
            return App.Do(new LevelCloseTask());
        }

        return null;
    }

    private Promise MergeUser()
    {
        if (App.ServerManager.Authorized)
        {
            return App.Do(new MergeTask(App.User, App.ServerManager.Session.State, true));
        }

        return null;
    }

    private Promise RestorePending()
    {
        // Pending purchases are retried only when the server is authorized, and both handlers only
        // log the outcome.
        if (App.PurchaseManager.Pending && App.ServerManager.Authorized)
        {
            App.Log(this, "RestorePending");

            return App.PurchaseManager.Initialize()
                .Then(() =>
                {
                    App.Log(this, "RestorePending#Success");
                },
                e =>
                {
                    App.Log(this, "RestorePending#Fail");
                });
        }

        return null;
    }

    private Promise Complete()
    {
        Promise finishPromise = new Promise();
        App.Instance.StartCoroutine(CompleteCoroutine(finishPromise));
        return finishPromise;
    }

    private IEnumerator CompleteCoroutine(Promise promise)
    {
        // Waits for the map scene activation, then unloads unused assets, forces a generation-0
        // collection and warms shaders before raising App.OnStart and fulfilling.
        yield return App.MapManager.LoadSceneActivation();
        Resources.UnloadUnusedAssets();
        System.GC.Collect(0, System.GCCollectionMode.Forced);
        Shader.WarmupAllShaders();

        Crashlytics.RecordCustomException("Test", "Integration test", string.Empty);

        App.Log(this, "APP_INIT_COMPLETE");
        App.OnStart.Invoke();

        promise.Fulfill();
    }

    private bool HasScene(string sceneName)
    {
        // Scans build settings from index 1, so the scene at index 0 is never matched. It compares
        // the file name between the last slash and the last dot, so Assets/Scenes/Map.unity yields
        // Map.
        for (int index = 1; index < SceneManager.sceneCountInBuildSettings; index++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(index);
            int slash = path.LastIndexOf("/");
            string name = path.Substring(slash + 1, path.LastIndexOf(".") - slash - 1);
            if (name == sceneName)
            {
                return true;
            }
        }

        return false;
    }
}
