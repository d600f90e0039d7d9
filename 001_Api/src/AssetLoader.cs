/*
 * Downloads two asset bundles one after another, stores them in Bundles under the keys "Ded" and
 * "Static", and then runs the caller's callback. When useDefaultBundles is set, it uses prefabs
 * assigned in the inspector instead. InitLoad starts the DownloadBundles coroutine, which records
 * its callback, URIs and versions so that ReloadBundleLoading and UseDefaultBundles can reuse them
 * later. If a request or unpack fails, ShowBundleError either raises isError or shows a popup
 * offering a retry or the inspector prefabs. Progress feeds the loading panel, and unless
 * useDefaultBundles is set, the Instantiate methods read Bundles, so they belong after the
 * callback has run.
 */
using Saves;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Networking;
using Utils;

public class AssetLoader : MonoBehaviour
{
    [NonSerialized]
    public bool isBundleLoading = false;
    public bool testAssets = false;
    public GameObject DedSoroban;
    private const string SchoolSignObjectName = "SchoolSign";
    private const string StaticEnvironmentObjectName = "StaticEnvironment";
    private const string TreesObjectName = "Trees";
    private const string LightsObjectName = "Lights";
    public const string DedSorobanObjectName = "DedSoroban";
    public GameObject SchoolSign;
    public GameObject StaticEnvironment;
    public GameObject Trees;
    public GameObject Lights;
    public AnimationClip[] animationClips;
    System.Action lastCallback;
    Uri[] lastUri;
    uint[] lastVersion;
    /// <summary>
    /// When true, the Instantiate methods take the inspector-assigned objects instead of looking
    /// anything up in Bundles.
    /// </summary>
    public bool useDefaultBundles = false;
    /// <summary>
    /// Set for the span of one DownloadBundles run, and cleared on success, on error, and before a
    /// retry or fallback.
    /// </summary>
    bool startLoading = false;

    public bool isForceClearCache = false;
    public bool loadGameAfterBundle = false;
    /// <summary>
    /// Raised only by ShowBundleError when no gaming scene is loading, in place of the retry popup.
    /// </summary>
    [NonSerialized]
    public bool isError = false;

    public Dictionary<string, AssetBundle> Bundles { get; private set; }
    bool TestAssets { get => false; set => testAssets = value; }

    /// <summary>
    /// The number of equal slices the loading bar is split into: 3 while the gaming scene also
    /// loads, otherwise 2. The two bundles therefore fill either 2/3 of the bar or all of it.
    /// </summary>
    public float loadingParts { get => Session.I.LoadGamingScene ? 3 : 2; }

    /// <summary>
    /// Expects uri and version to hold at least two entries, read at index 0 for "Ded" and index 1
    /// for "Static". A null URI selects the inspector prefabs instead.
    /// </summary>
    public void InitLoad(System.Action callback, Uri[] uri, uint[] version)
    {             
        loadGameAfterBundle = false;
        // Both bundles already loaded: skip the download and run the callback at once.
        if (Bundles != null && Bundles.ContainsKey("Static")) { callback(); return; }               
        // A new dictionary discards any "Ded" entry left by an earlier failed run, so the Add
        // calls in DownloadBundles cannot meet an existing key.
        Bundles = new Dictionary<string, AssetBundle>();
        isBundleLoading = true;
        StartCoroutine(DownloadBundles(callback, uri, version));
    }

    /// <summary>
    /// Unloads every loaded bundle together with its loaded assets, then empties Unity's bundle
    /// cache so the next download fetches fresh copies. A failed ClearCache only logs a warning,
    /// and the save removal still runs.
    /// </summary>
    public void ForceClearCache()
    {
        Bundles?.Clear();
        useDefaultBundles = false;
        isForceClearCache = true;
        Session.I.bundlesLoaded = false;
        AssetBundle.UnloadAllAssetBundles(true);
        if (!Caching.ClearCache()) Utils.LogHelper.ReportWarning("Unable to clear asset bundles cache");
        SaveManager.RemoveSaveAndCache();
    }

    /// <summary>
    /// With useDefaultBundles false, a missing bundle makes the dictionary lookup throw. Ded is
    /// placed at the first pose in args only when one is passed, and the other three go to the
    /// origin. Each instance is renamed to its constant, replacing the "(Clone)" suffix Unity adds.
    /// The callback runs even when a prefab is null.
    /// </summary>
    public void InstantiateAssetBundles(System.Action instantiateCallback, params KeyValuePair<Vector3, Quaternion>[] args)
    {
        GameObject dedPrefab = useDefaultBundles ? DedSoroban : Bundles["Ded"].LoadAsset<GameObject>(DedSorobanObjectName);
        if (dedPrefab != null && args.Length != 0)
        {
            GameObject objectForInstance = Instantiate(dedPrefab, args[0].Key, args[0].Value);
            objectForInstance.name = DedSorobanObjectName;
        }

        GameObject environmentPrefab = useDefaultBundles ? StaticEnvironment : Bundles["Static"].LoadAsset<GameObject>(StaticEnvironmentObjectName);
        if (environmentPrefab != null) { GameObject objectForInstance = Instantiate(environmentPrefab, Vector3.zero, Quaternion.identity); objectForInstance.name = StaticEnvironmentObjectName; }

        GameObject treesPrefab = useDefaultBundles ? Trees : Bundles["Static"].LoadAsset<GameObject>(TreesObjectName);
        if (treesPrefab != null) { GameObject objectForInstance = Instantiate(treesPrefab, Vector3.zero, Quaternion.identity); objectForInstance.name = TreesObjectName; }

        GameObject lightsPrefab = useDefaultBundles ? Lights : Bundles["Static"].LoadAsset<GameObject>(LightsObjectName);
        if (lightsPrefab != null) { GameObject objectForInstance = Instantiate(lightsPrefab, Vector3.zero, Quaternion.identity); objectForInstance.name = LightsObjectName; }

        instantiateCallback.Invoke();
    }

    /// <summary>
    /// Unlike InstantiateAssetBundles, this runs the callback only when a prefab was found.
    /// </summary>
    public void InstantiateSchoolDed(System.Action callback, Vector3 dedPosition, Quaternion dedRotation)
    {
        GameObject dedPrefab = useDefaultBundles ? DedSoroban : Bundles["Ded"].LoadAsset<GameObject>(DedSorobanObjectName);
        if (dedPrefab != null)
        {
            GameObject objectForInstance = Instantiate(dedPrefab, dedPosition, dedRotation);
            objectForInstance.name = DedSorobanObjectName;
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Clearing startLoading first lets a later retry start a new DownloadBundles run.
    /// </summary>
    private void ShowBundleError(string text)
    {
        startLoading = false;
        UIPrimeController.I.GoLoadingPanel(false);

        if (!Session.I.LoadGamingScene)
                isError = true;
        else
        {
            // The retry button reaches ReloadBundleLoading through Invoke by method name after 0.1
            // seconds, so renaming that method breaks the retry without a compile error. The
            // second button switches to the inspector prefabs.
            PopupController.I.Show(text, 5, PopupType.Buttons, 
            null,
            new []
            {
                Session.GetLanguageString("RetryText"),
                Session.GetLanguageString("Default")
            },
            new Action[]
                {
                    () => { PopupController.I.SkipMessage(); Invoke("ReloadBundleLoading", 0.1f); return; },
                    () => { PopupController.I.SkipAll(); UseDefaultBundles(); return; }
                }
            );
        }
    }

    /// <summary>
    /// Runs lastCallback, so DownloadBundles must have stored it before this is called.
    /// </summary>
    private void UseDefaultBundles()
    {
        startLoading = false;
        useDefaultBundles = true;
        lastCallback();
    }

    /// <summary>
    /// Clears the cache before downloading with the stored arguments, so the retry fetches both
    /// bundles anew rather than reusing a cached copy.
    /// </summary>
    public void ReloadBundleLoading()
    {
        startLoading = false;
        ForceClearCache();
        StartCoroutine(DownloadBundles(lastCallback, lastUri, lastVersion));
        UIPrimeController.I.GoLoadingPanel(true);
    }

    IEnumerator DownloadBundles(System.Action callback, Uri[] uri, uint[] version)
    {
        // Stored before the early exits, so the retry and fallback paths have them even when this
        // run stops at once.
        lastCallback = callback;
        lastUri = uri;
        lastVersion = version;
        if (uri == null)
        {
            yield break;
        }
        // Guards against a second overlapping download; the flag is reset when the download ends
        // and by ReloadBundleLoading.
        if (startLoading)
        {
            yield break;
        }
        startLoading = true;

        // if no cloud links - use defaults
        if (uri.Any(uri1 => uri1 == null))
        {
            // UseDefaultBundles clears startLoading and calls the callback right away, so neither
            // download happens.
            UseDefaultBundles();
            Debug.Log("USING DEFAULT BUNDLES");
            yield break;
        }

        // Waits for Unity's cache system, which the versioned requests below depend on.
        while (!Caching.ready)
            yield return null;

        // Ded
        UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(uri[0], version[0], 0);

        UIPrimeController.I.StartCoroutine(Progress(request));

        yield return request.SendWebRequest();

        while (!request.isDone)
            yield return null;

        LogHelper.ProcessResponse(request, true);
        // Any failure stops the chain; the "Ded" bundle stays in Bundles if only the second
        // request fails, and the next InitLoad downloads both again.
        if (request.isNetworkError || request.isHttpError || request.error != null)
        {
            ShowBundleError(request.error + " at URI=" + request.url);
            LogHelper.ReportWarning(request.error);
            yield break;
        }

        AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);

        if (bundle == null)
        {
            ShowBundleError("Failed to unpack AssetBundle!");
            LogHelper.ReportWarning("Failed to unpack AssetBundle!");
            yield break;
        }

        Bundles.Add("Ded", bundle);

        // Static
        request = UnityWebRequestAssetBundle.GetAssetBundle(uri[1], version[1], 0);

        // Offsets the second segment by one slice; with 2 parts, for example, it runs from 0.5 to
        // 1.0.
        UIPrimeController.I.StartCoroutine(Progress(request, 1f / loadingParts));

        yield return request.SendWebRequest();

        while (!request.isDone)
            yield return null;

        LogHelper.ProcessResponse(request, true);
        if (request.isNetworkError || request.isHttpError || request.error != null)
        {
            ShowBundleError(request.error + " at URI=" + request.url);
            LogHelper.ReportWarning(request.error);
            yield break;
        }

        bundle = DownloadHandlerAssetBundle.GetContent(request);

        if (bundle == null)
        {
            ShowBundleError("Failed to unpack AssetBundle!");
            LogHelper.ReportWarning("Failed to unpack AssetBundle!");
            yield break;
        }

        Bundles.Add("Static", bundle);
        yield return new WaitForEndOfFrame();

        startLoading = false;
        callback();
    }

    IEnumerator Progress(UnityWebRequest request, float startProgress = 0f)
    {
        while (!request.isDone)
        {
            // Example: with 3 parts, the second bundle at 60% gives 0.6 / 3 + 1 / 3 ≈ 0.533.
            var currentProgress = (request.downloadProgress / loadingParts) + startProgress;

            UIPrimeController.I.loadingPanel.Refresh(currentProgress);
            yield return new WaitForEndOfFrame();
        }
    }

    private void Start()
    {
        // Switches to the inspector prefabs at startup when testAssets is ticked.
        if (testAssets) useDefaultBundles = true;
    }
}
