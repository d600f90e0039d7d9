/*
 * Static helpers shared across scenes: relabelling UI text from the session language table,
 * loading scenes asynchronously behind the loading panel, mapping a highest topic number to
 * homework and olympiad indices, and opening a companion app or store page for the current
 * platform. Scene loads by name show the loading panel, attach the caller's callback to the
 * operation's completed event and start a progress coroutine on the Session instance, so Session
 * and UIPrimeController must already exist. CalculateOlympicId reads Session settings and builds
 * on GetMaxPlusId for middle-range topics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class GameHelper
{
    /// <summary>
    /// Looks up each TextMeshPro UI label and each legacy UI Text by its GameObject name in the
    /// session language table; an empty result leaves that label's text as it was, so objects
    /// without a translation keep their current text.
    /// </summary>
    public static void ResetTextLanguage()
    {
        TMP_Text[] tmpTexts = SorobanUtility.FindAllObjectsOfType<TextMeshProUGUI>().ToArray();
        foreach (TMP_Text obj in tmpTexts)
        {
            string text = Session.GetLanguageString(obj.name);
            if (text.Length > 0)
            {
                obj.text = text;
            }
        }

        Text[] uiTexts = SorobanUtility.FindAllObjectsOfType<Text>().ToArray();
        foreach (Text obj in uiTexts)
        {
            string text = Session.GetLanguageString(obj.name);
            if (text.Length > 0)
            {
                obj.text = text;
            }

        }
    }
    /// <summary>
    /// Loads a scene by name, replacing all open scenes, behind the loading panel with a progress
    /// bar; returnAction runs when the operation completes.
    /// </summary>
    public static void SceneLoad(string sceneName, Action<AsyncOperation> returnAction)
    {
        Debug.Log("SceneLoad: " + sceneName);
        AsyncSceneLoad(sceneName, returnAction, LoadSceneMode.Single);
    }
    /// <summary>
    /// Index-based loads go through the int overload of AsyncSceneLoad, which shows the loading
    /// panel and attaches the callback but starts no progress coroutine.
    /// </summary>
    public static void SceneLoad(int sceneId, Action<AsyncOperation> returnAction) =>
        AsyncSceneLoad(sceneId, returnAction, LoadSceneMode.Single);

    /// <summary>
    /// Additive loads add the scene to those already open instead of replacing them.
    /// </summary>
    public static void AdditiveSceneLoad(string sceneName, Action<AsyncOperation> returnAction) =>
        AsyncSceneLoad(sceneName, returnAction, LoadSceneMode.Additive);

    public static void AdditiveSceneLoad(int sceneId, Action<AsyncOperation> returnAction) =>
        AsyncSceneLoad(sceneId, returnAction, LoadSceneMode.Additive);

    /// <summary>
    /// Maps the highest topic reached to a mixed plus/minus homework index: topics up to 12 map to
    /// themselves, then each band of three or four topics adds one, capped at 24. Example: 30 falls
    /// in the 29 to 31 band and returns 18, 12 returns 12, and anything above 47 returns 24.
    /// </summary>
    public static int GetMaxPlusMinusId(int maxTopic)
    {
        int homeworkId = 0;
        if (maxTopic <= 12)
            homeworkId = maxTopic;
        else if (maxTopic <= 16) homeworkId = 13;
        else if (maxTopic <= 19) homeworkId = 14;
        else if (maxTopic <= 22) homeworkId = 15;
        else if (maxTopic <= 25) homeworkId = 16;
        else if (maxTopic <= 28) homeworkId = 17;
        else if (maxTopic <= 31) homeworkId = 18;
        else if (maxTopic <= 34) homeworkId = 19;
        else if (maxTopic <= 37) homeworkId = 20;
        else if (maxTopic <= 41) homeworkId = 21;
        else if (maxTopic <= 44) homeworkId = 22;
        else if (maxTopic <= 47) homeworkId = 23;
        else homeworkId = 24;
        return homeworkId;
    }

    /// <summary>
    /// Maps the highest topic to a plus-homework index from 0 to 12 by checking descending
    /// thresholds from the top; anything below 28 yields 0. Example: 41 fails the 43 check but
    /// passes 40, so it returns 7.
    /// </summary>
    public static int GetMaxPlusId(int maxTopic)
    {
        int homeworkId = 0;
        if (maxTopic >= 51)
            homeworkId = 12;
        else if (maxTopic >= 49)
            homeworkId = 11;
        else if (maxTopic >= 47)
            homeworkId = 10;
        else if (maxTopic >= 45) homeworkId = 9;
        else if (maxTopic >= 43) homeworkId = 8;
        else if (maxTopic >= 40) homeworkId = 7;
        else if (maxTopic >= 38) homeworkId = 6;
        else if (maxTopic >= 36) homeworkId = 5;
        else if (maxTopic >= 34) homeworkId = 4;
        else if (maxTopic >= 32) homeworkId = 3;
        else if (maxTopic >= 30) homeworkId = 2;
        else if (maxTopic >= 28) homeworkId = 1;
        else if (maxTopic >= 12) homeworkId = 0;
        return homeworkId;
    }

    /// <summary>
    /// Same shape as GetMaxPlusId with every threshold one higher, so the minus index reaches each
    /// step one topic later. Example: 40 returns 6 here but 7 from GetMaxPlusId.
    /// </summary>
    public static int GetMaxMinusId(int maxTopic)
    {
        int homeworkId = 0;
        if (maxTopic >= 52)
            homeworkId = 12;
        else if (maxTopic >= 50)
            homeworkId = 11;
        else if (maxTopic >= 48)
            homeworkId = 10;
        else if (maxTopic >= 46) homeworkId = 9;
        else if (maxTopic >= 44) homeworkId = 8;
        else if (maxTopic >= 41) homeworkId = 7;
        else if (maxTopic >= 39) homeworkId = 6;
        else if (maxTopic >= 37) homeworkId = 5;
        else if (maxTopic >= 35) homeworkId = 4;
        else if (maxTopic >= 33) homeworkId = 3;
        else if (maxTopic >= 31) homeworkId = 2;
        else if (maxTopic >= 29) homeworkId = 1;
        else if (maxTopic >= 12) homeworkId = 0;
        return homeworkId;
    }

    /// <summary>
    /// Subtracts 12 from the topic and clamps the result to 0..12. Example: 20 gives 8, 30 gives 18
    /// clamped to 12, and any topic below 12 gives 0.
    /// </summary>
    public static int GetMaxHomeworkId(int maxTopic)
    {
        int homeworkId = 0;
        if (maxTopic >= 12)
            homeworkId = maxTopic - 12;
        if (homeworkId > 12)
            homeworkId = 12;
        return homeworkId;
    }

    /// <summary>
    /// Returns 0 when session settings are unavailable or the user is a graduate; otherwise picks a
    /// level from maxId. Up to 24: 21 or more gives 3, 12 or more gives 2, 8 or more gives 1, lower
    /// gives 0. From 53: 57 or more gives 5, else 4. Between 25 and 52 it defers to GetMaxPlusId
    /// and gives 3 when that index is at least 9, else 2; e.g. 45 maps to plus index 9 and returns
    /// 3, while 30 maps to 2 and returns 2.
    /// </summary>
    public static int CalculateOlympicId(int maxId)
    {
        int olympicId = 0;
        if (!Session.I.SettingsAvailable)
        {
            return 0;
        }

        if (Session.I.IsGraduate)
        {
            return 0;
        }

        if (maxId <= 24)
        {
            if (maxId >= 21)
                olympicId = 3;
            else if (maxId >= 12)
                olympicId = 2;
            else if (maxId >= 8)
                olympicId = 1;
        }
        else
        {
            if (maxId >= 53)
            {
                if (maxId >= 57)
                    olympicId = 5;
                else
                    olympicId = 4;
            }
            else
            {
                int maxPlusId = GetMaxPlusId(maxId);
                if (maxPlusId >= 9)
                    olympicId = 3;
                else
                    olympicId = 2;
            }
        }

        return olympicId;
    }


    static void DeleteNonPersistentObjects()
    {
        var allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));

        foreach (GameObject baseGo in allObjects)
        {
            if (!baseGo.CompareTag("Persistent"))
            {
                UnityEngine.Object.Destroy(baseGo);
            }
        }
    }

    static Dictionary<string, Texture2D> LoadTextures(string folder)
    {
        Dictionary<string, Texture2D> dict = new();
        var objs = Resources.LoadAll(folder, typeof(Texture2D));

        for (int i = 0; i < objs.Length; i++)
        {
            dict.Add(objs[i].name, (Texture2D)objs[i]);
        }

        return dict;
    }

    /// <summary>
    /// Store page opened by both LaunchIOSApp and OpenMarket.
    /// </summary>
    const string iTunesLink = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=1513788790";

    /// <summary>
    /// Shows the loading panel before the load starts, attaches the caller's callback to the
    /// operation's completed event, and runs the progress coroutine on the Session instance.
    /// </summary>
    static void AsyncSceneLoad(string sceneName, Action<AsyncOperation> returnAction, LoadSceneMode mode)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);

        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, mode);

        async.completed += returnAction;
        Session.I.StartCoroutine(ShowLoadProgress(async, sceneName));
    }

    /// <summary>
    /// Pushes load progress to the loading panel once per frame until the operation is done. For
    /// that one scene after a bundle load, progress is mapped into the range 2/3 to 1: a progress
    /// of 0.9 becomes 0.9/3 + 2/3, about 0.97.
    /// </summary>
    static IEnumerator ShowLoadProgress(AsyncOperation asyncOp, string sceneName)
    {
        while (!asyncOp.isDone)
        {
            if (Singleton<Session>.I.AssetLoader.loadGameAfterBundle &&
                sceneName == "Soroban")
            {
                Singleton<UIPrimeController>.I.loadingPanel.Refresh(asyncOp.progress / 3 + 2f / 3f);
            }
            else
            {
                Singleton<UIPrimeController>.I.loadingPanel.Refresh(asyncOp.progress);
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Index overload: shows the panel and attaches the callback but never refreshes the progress
    /// bar.
    /// </summary>
    static void AsyncSceneLoad(int sceneId, Action<AsyncOperation> returnAction, LoadSceneMode mode)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);
        var async = SceneManager.LoadSceneAsync(sceneId, mode);

        async.completed += returnAction;
    }
    /// <summary>
    /// Waits one frame, then loads the scene with activation held back; since a held load stops
    /// reporting at 0.9, activation is allowed only once progress reaches 0.9 and Space is pressed
    /// in that frame, and callback runs after the loop ends.
    /// </summary>
    public static IEnumerator LoadGameScene(Action callback)
    {
        yield return null;
        //Begin to load the Scene you specify
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Soroban");
        //Don't let the Scene activate until you allow it to
        asyncOperation.allowSceneActivation = false;
        Debug.Log("Pro :" + asyncOperation.progress);

        while (!asyncOperation.isDone)
        {


            Debug.Log("Pro :" + asyncOperation.progress);

            //Check if the load has finished
            if (asyncOperation.progress >= 0.9f && Input.GetKeyDown(KeyCode.Space))
            {
                //Activate the Scene
                asyncOperation.allowSceneActivation = true;
            }

            yield return null;
        }

        if (callback != null)
        {
            callback.Invoke();
        }
    }

    public static bool IsAppInstalled(string bundleID)
    {
        return false;
    }

    /// <summary>
    /// Asks the Android package manager for the companion app's launch intent; if none is returned
    /// or the call throws, it opens that package's store page instead.
    /// </summary>
    public static void LaunchAndroidApp()
    {
        string appName = "com.Soroban.WorldsOfSoroban";

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject launchIntent = null;
        try
        {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", appName);
        }
        catch (Exception) { }

        if (launchIntent == null)
        {
            //open app in store
            Application.OpenURL("market://details?id=" + appName);
        }
        else
        {

            //open the app
            currentActivity.Call("startActivity", launchIntent);
        }
        // The Java objects are disposed after use, with the intent null-checked because it may
        // never have been obtained.
        unityPlayer.Dispose();
        currentActivity.Dispose();
        packageManager.Dispose();
        launchIntent?.Dispose();
    }

    /// <summary>
    /// Starts from the store link and switches to the app's URL scheme only when the device reports
    /// it can open it, so a device without the app is sent to the store.
    /// </summary>
    public static void LaunchIOSApp()
    {
        string url = iTunesLink;
        string urlScheme = "com.Soroban.WorldsOfSoroban://";

        if (IOSCanOpenURL.CheckUrl(urlScheme))
        {
            url = urlScheme;
        }
        Application.OpenURL(url);
    }


    /// <summary>
    /// Opens this app's store page on iOS and Android; any other platform opens the
    /// Ukrainian-language site URL supplied by the session.
    /// </summary>
    public static void OpenMarket()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(iTunesLink);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
        else
        {
            //default launch default site
            Application.OpenURL(Session.I.GetUrlByLanguage(SystemLanguage.Ukrainian));
        }

    }
}
