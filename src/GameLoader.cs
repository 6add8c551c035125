/*
 * Runs the title screen's startup sequence and then opens the lobby. Awake caps the frame rate and
 * starts Facebook, and Start begins OnInitProcess. Without network it shows the disconnect window
 * and stops. Otherwise it sets up ads and notifications and waits for the asset bundle loader. It
 * then runs OnCheckUpdate, which checks versions and downloads the lobby, and OnStartAuth, which
 * handles the Facebook login and email and then authenticates with the server. A failed step shows
 * window_disconnect or window_update, and that window ends the sequence. The Facebook callbacks
 * and OnStartAuth share the isFBGetEmailDone flag: they set or clear it, and OnStartAuth waits on
 * it.
 */
using Facebook.MiniJSON;
using Facebook.Unity;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class GameLoader : MonoBehaviour
{
    public enum LoadType
    {
        INIT_GAME,
        LOAD_MACHINE
    };
    /// <summary>
    /// Static so the choice outlives scene loads; only INIT_GAME has a case in OnInitProcess, so
    /// LOAD_MACHINE does nothing after the reachability check.
    /// </summary>
    private static LoadType loadType = LoadType.INIT_GAME;
    private const string TAG = "GameLoader::";

    public TextMeshProUGUI txtPercent;
    public Slider sliderLoading;    
    
    
    public GameObject window_disconnect;
    public GameObject window_update;

    public GameObject window_facebook;
    public Image objTitle;

    /// <summary>
    /// OnStartAuth polls this every frame and goes on only once it is true. FBLogin, FBLoginLater,
    /// CallbackLogin, FBGetUserEmail and CallbackGetUserEmail set or clear it.
    /// </summary>
    private bool isFBGetEmailDone;

    public readonly string UNITY_ADS_ID = "YOUR_UNITY_ADS_ID";
    void Awake()
    {
        int defaultTargetRate = 60;

        Application.targetFrameRate = defaultTargetRate;

        FBInit();
    }

    // Use this for initialization
    void Start()
    {

        DOTween.Init();
        // Bobs the title up and down by 10 units, half a second each way, without end.
        objTitle.rectTransform.DOLocalMoveY(objTitle.rectTransform.anchoredPosition.y + 10f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        StartCoroutine(OnInitProcess());

        GoogleAnalyticsV4.getInstance().LogScreen("title");
    }
    void SetLoadingPercent(float value)
    {
        // Tweens the slider from its current value to the target over 0.1 seconds and mirrors each
        // step as a whole percentage, so 50 becomes 0.5 and shows as fifty percent.
        DOTween.To(() => sliderLoading.value, x => {
            txtPercent.text = (x / 100f).ToString("P0");
            sliderLoading.value = x;
        }, value, 0.1f);

    }

    public static void SetLoadType(LoadType _loadtype)
    {
        loadType = _loadtype;
    }
    IEnumerator OnInitProcess()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            window_disconnect.SetActive(true);

            yield break;
        }
        switch (loadType)
        {
            case LoadType.INIT_GAME:
                InitializeAdcolony();
                Singleton<SimpleNotification>.Instance.Init();
                SetLoadingPercent(10f);

                // Init AssetBundle Loader
                while (!AssetBundleLoader.Instance.IsInitialized)
                {
                    // Waits one frame at a time until the asset bundle loader is ready; there is
                    // no timeout.
                    yield return null;
                }
                SetLoadingPercent(30f);

                // Check Update
                yield return StartCoroutine(OnCheckUpdate());

                // OnCheckUpdate reports failure only by showing a window, so the windows are
                // checked here to stop the sequence.
                if (window_disconnect.activeInHierarchy || window_update.activeInHierarchy)
                {
                    yield break;
                }

                SetLoadingPercent(50f);

                // Start Auth
                yield return StartCoroutine(OnStartAuth());

                if (window_disconnect.activeInHierarchy)
                {
                    yield break;
                }

                SetLoadingPercent(80f);
                // End Loading
                SetLoadingPercent(100f);

                // Load Lobby
                StartCoroutine(OnLoadLobbyScene());
                break;
        }
    }

    IEnumerator OnCheckUpdate()
    {
        // WaitVersion leaves its reply for GetJSONDataFromServer to read, so the two calls must
        // stay in this order; an empty reply counts as a lost connection.
        yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitVersion());

        string fromServer = Singleton<RiverServer>.Instance.GetJSONDataFromServer();

        if (string.IsNullOrEmpty(fromServer))
        {
            RiverLogger.Log(TAG + "CheckUpdate Fail");

            window_disconnect.SetActive(true);

            yield break;
        }

        RiverLogger.Log(TAG + "CheckUpdate Success");
        JSONNode json = JSON.Parse(fromServer);

        RiverLogger.Log("version = " + json["version"]);
        RiverLogger.Log("limitversion = " + json["limitversion"] + "/");
        RiverLogger.Log("adversion = " + json["adversion"]);
        RiverLogger.Log("etc = " + json["etc"]);

        #region Check lobby Limite Version
        // if limit game version -> Popup window
     try
        {
            RiverLogger.Log("Application.version = " + Application.version.Replace(".", string.Empty));
            RiverLogger.Log("float.Parse = " + int.Parse(Application.version.Replace(".", string.Empty)));

            string strlimit = json["limitversion"];
            strlimit = strlimit.Replace(".", string.Empty);

            int limitV = int.Parse(strlimit);
            int currentV = int.Parse(Application.version.Replace(".", string.Empty));

            // For example, app version 1.0.2 gives 102 and a limit of 1.1.0 gives 110, so the
            // update window opens and the lobby download below is skipped.
            if (currentV < limitV)
            {
                window_update.SetActive(true);
                yield break;
            }
        }
        catch (System.FormatException)
        {
            RiverLogger.LogError(TAG + "limit Version Check Error");
        }

        #endregion

        // The etc field holds JSON as a string, so it is parsed a second time to reach the lobby
        // version passed to the downloader.
        if (!string.IsNullOrEmpty(json["etc"]))
        {
            JSONNode etc = JSON.Parse(json["etc"]);
            string vLobby = etc["lobby"];
            RiverLogger.Log("lobby version = " + vLobby);
            yield return StartCoroutine(FileFromS3DonwLoader.Instance.OnVersionCheck(vLobby));
        }
    }

	private IEnumerator OnStartAuth()
    {
        string userEmail = SaveData.GetString(SaveData.keyUserEmail);
        string userId = string.Empty;
        RiverLogger.Log(TAG + "SaveData.GetString (SaveData.keyUserInfo) = " + SaveData.GetString(SaveData.keyUserInfo));
        // Stored user info supplies the id sent to the server; the email taken from it is replaced
        // by the saved email key after the Facebook step.
        var json = JSON.Parse(SaveData.GetString(SaveData.keyUserInfo));

        if (json != null)
        {
            if (json["email"] != null)
            {
                userEmail = json["email"];
            }
            if (json["id"] != null)
            {
                userId = json["id"];
            }
        }

        // Without a login the Facebook window is shown and the flag is left for a callback or
        // FBLoginLater to set; with a login FBLogin sets it at once.
        if (!FB.IsLoggedIn)
        {
            window_facebook.SetActive(true);
        }
        else
        {
            FBLogin();
        }

        while (!isFBGetEmailDone)
        {
            yield return null;
        }

        window_facebook.SetActive(false);

        // Read again because CallbackGetUserEmail may have saved an email or the Facebook user id
        // during the wait.
        userEmail = SaveData.GetString(SaveData.keyUserEmail);

        yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitAuth(userEmail, userId));

        string fromServer = Singleton<RiverServer>.Instance.GetJSONDataFromServer();

        if (string.IsNullOrEmpty(fromServer))
        {
            RiverLogger.Log(TAG + "Auth Fail");

            window_disconnect.SetActive(true);

            yield break;
        }

        RiverLogger.Log(TAG + "Auth Success");

        Singleton<UserData>.Instance.ParseAuthData(fromServer);
    }

    IEnumerator OnLoadLobbyScene()
    {
        AsyncOperation async = Application.LoadLevelAsync("lobby");

        yield return async;
    }

    public void ReLoadLobbyScene()
    {
        StartCoroutine(OnReLoadLobbyScene());
    }

    IEnumerator OnReLoadLobbyScene()
    {
        AsyncOperation async = Application.LoadLevelAsync(Application.loadedLevelName);

        yield return async;
    }

    void FBInit()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            // SetInit runs once initialization finishes and activates the app only if it
            // succeeded.
            FB.Init(SetInit, OnHideUnity);
        }
    }

    void SetInit()
    {
        RiverLogger.Log("SetInit");

        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            RiverLogger.Log("Failed to Initialize");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        RiverLogger.Log("OnHideUnity");
    }


    public void FBLogin()
    {
        // An existing login means there is nothing to wait for, so the flag is set at once;
        // otherwise it is cleared until CallbackLogin runs.
        isFBGetEmailDone = FB.IsLoggedIn;

        if (!FB.IsLoggedIn)
        {            
            FB.LogInWithReadPermissions(new List<string>() { "email" }, CallbackLogin);
        }
    }

    public void FBLoginLater()
    {

        window_facebook.SetActive(false);
        // Skipping login releases the wait with no new email saved, so authentication uses
        // whatever email key is already stored.
        isFBGetEmailDone = true;
    }

    void CallbackLogin(IResult result)
    {
        isFBGetEmailDone = true;

        if (!FB.IsLoggedIn)
        {
            // A failed login clears the flag again and shows the disconnect window, so OnStartAuth
            // keeps waiting instead of authenticating.
            isFBGetEmailDone = false;
            window_facebook.SetActive(false);
            window_disconnect.SetActive(true);
            RiverLogger.Log(TAG + "Login failed");
        }
        else
        {
            RiverLogger.Log(TAG + "Login was successful!");

            // If an email is already saved the flag stays set; if none is saved, FBGetUserEmail
            // clears it until the email request returns.
            if (string.IsNullOrEmpty(SaveData.GetString(SaveData.keyUserEmail)))
            {
                FBGetUserEmail();
            }
        }
    }

    void FBGetUserEmail()
    {
        isFBGetEmailDone = false;

        FB.API("me?fields=email", HttpMethod.GET, CallbackGetUserEmail);
    }

    void CallbackGetUserEmail(IResult result)
    {
        RiverLogger.Log("CallbackGetUserEmail::" + result.ToString());

        if (result.Error == null)
        {
            // When the reply has no email field, the Facebook user id goes into the email key
            // instead, so a successful request always leaves some identifier there.
            IDictionary info = Json.Deserialize(result.RawResult) as IDictionary;
            if (info["email"] != null)
            {
                SaveData.SetString(SaveData.keyUserEmail, info["email"].ToString());
            }
            else
            {
                SaveData.SetString(SaveData.keyUserEmail, AccessToken.CurrentAccessToken.UserId);
            }
            RiverLogger.Log(TAG + "UserEmail = " + SaveData.GetString(SaveData.keyUserEmail));
        }

        RiverLogger.Log(TAG + "UserEmail = " + SaveData.GetString(SaveData.keyUserEmail));
        // Set even when the request returned an error, which leaves the email key as it was.
        isFBGetEmailDone = true;
    }

    void InitializeAdcolony()
    {
        // Registers the app version and Google store with AdColony together with the app and zone
        // ids.
        AdColony.Configure("version:" + Application.version + ",store:google", "YOUR_ADCOLONY_APP_ID", new string[] { "YOUR_ADCOLONY_ZONE_ID" });
    }
}
