/*
 * Loads a slot machine scene behind a loading window. StartGame first loads the machine's loading
 * image from Lobby/<scene>/loading.png and shows the window. It then asks the server for the
 * machine info and saves the reply as the pay table. After animating the bar to 100 it loads the
 * scene from its asset bundle and unloads the bundle. An empty server reply opens the disconnect
 * window and stops the load.
 */
using System.Collections;
using AssetBundles;
using DG.Tweening;
using SimpleJSON;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class MachineLoader : MonoBehaviour
{
    private const string TAG = "MachineLoader::";

    void Awake()
    {
        Instance = this;
    }

    public static MachineLoader Instance;

    public UIManager UIManager;

    public TextMeshProUGUI txtPercent;
    public Slider sliderLoading;

    public GameObject window_loadingMachine;
    public Image imgLoadingTitle;

    float progressValue = 0f;

    public void MachineLoad(string strAssetBundle, string sceneName, bool isLocal)
    {
        StartCoroutine(StartGame(strAssetBundle, sceneName, isLocal));
    }

    void SetLoadingPercent(float value, float duration)
    {
        // Clear kills every active DOTween tween, not just this slider's, before the new progress
        // tween starts.
        DOTween.Clear(false);
        DOTween.To(() => sliderLoading.value, x =>
        {
            txtPercent.text = (x / 100f).ToString("P0");
            sliderLoading.value = x;
        }, value, duration);
    }

    IEnumerator StartGame(string strAssetBundle, string sceneName, bool isLocal)
    {
        string resPath = "/Lobby/" + sceneName + "/loading.png";

        yield return StartCoroutine(FileLoader.OnLoadImage(imgLoadingTitle, resPath, true));

        imgLoadingTitle.SetNativeSize();

        window_loadingMachine.SetActive(true);

        yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitGetMachineInfo(sceneName));

        string fromServer = Singleton<RiverServer>.Instance.GetJSONDataFromServer();

        // An empty reply stops the load before any pay table is saved, so the scene never loads
        // without one.
        if (string.IsNullOrEmpty(fromServer))
        {
            // NO Payout
            UIManager.WindowOpen(UIManager.window_disconnect);

            yield break;
        }

        // The raw reply is stored so the machine scene can read its pay table from SaveData.
        SaveData.SetString(SaveData.keyMachinePayTable, fromServer);

        SetLoadingPercent(100f, 0.5f);

        yield return StartCoroutine(OnLoadingGameScene(strAssetBundle, sceneName));
    }

    IEnumerator OnLoadingGameScene(string strAssetBundle, string strScene)
    {
        yield return StartCoroutine(AssetBundleLoader.Instance.OnLoadingGameScene(strAssetBundle, strScene));

        // The bundle is unloaded only after the scene load coroutine has finished.
        AssetBundleManager.UnloadAssetBundle(strAssetBundle);
    }
}
