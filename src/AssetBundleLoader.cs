/*
 * Starts the asset bundle manager's initialisation as a coroutine when the singleton wakes and
 * sets a flag once it completes. A machine scene is then loaded from a named bundle and scene name
 * through the same manager.
 */
using System.Collections;
using AssetBundles;

/// <summary>
/// Initialises the asset bundle manager once and loads machine scenes from their bundles.
/// </summary>
public class AssetBundleLoader : Singleton<AssetBundleLoader>
{
    private const string TAG = "AssetBundleLoader::";

    private bool isInitialized;

    public bool IsInitialized
    {
        get { return isInitialized; }
    }

    void Awake()
    {
        StartCoroutine(OnInitialize());
    }

    IEnumerator OnInitialize()
    {
        yield return StartCoroutine(AssetBundleManager.Initialize());

        // Set only after Initialize's coroutine has finished.
        isInitialized = true;
        RiverLogger.Log(TAG + "Initialized");
    }

    public IEnumerator OnLoadingGameScene(string strAssetBundle, string strScene)
    {
        RiverLogger.Log(TAG + "OnLoadingGameScene = " + strAssetBundle + "/" + strScene);

        yield return StartCoroutine(AssetBundleManager.LoadLevelAsync(strAssetBundle, strScene, false));
    }
}
