/*
 * Drives the settings screen. Start restores the sound and notification toggles from SaveData, and
 * each toggle change is saved and passed on to SoundManager or SimpleNotification. The gift
 * windows pay giftCoinBase coins for a rate-us visit or a finished AdColony video, then play a
 * coin animation toward targetCoin when a LobbyManager exists. Facebook login chains
 * CallbackLogin, an email request through FB.API and CallbackGetUserEmail, which stores an
 * identifier and runs OnUserDataAsync to authenticate with RiverServer and refresh the top UI.
 * Instance is set in Awake, so other scripts can reach it only after that.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Facebook.MiniJSON;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SettingManager : MonoBehaviour
{
    private const string TAG = "SettingManager::";
    /// <summary>
    /// ShareManager.LogCallback reaches FBGetUserEmail through this.
    /// </summary>
    public static SettingManager Instance;

    public Toggle toggleSoundOn;
    public Toggle toggleSoundOff;
    public Toggle toggleNotiOn;
    public Toggle toggleNotiOff;
    public Button bntVideo;
    public Button bntRateus;
    public Button bntFacebook;
    public Transform targetCoin;

    private ToggleGroup tg;

    public GameObject window_gifts_facebook;
    public GameObject window_gifts_rateus;
    public GameObject window_gifts_videowatch;

    public GameObject window_setting_facebook_login;
    public GameObject window_setting_facebook_logout;

    public TextMeshProUGUI txtUID;
    public TextMeshProUGUI txtVersion;

    /// <summary>
    /// The same amount is paid for the rate-us gift and for the video gift.
    /// </summary>
    public ObscuredInt giftCoinBase = 150;
    /// <summary>
    /// This AdColony zone is used both for the availability check and for showing the video.
    /// </summary>
    private readonly string adcolonyzoneID = "ADCOLONY_ZONE_ID";

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Both settings default to on when nothing has been saved yet.
        var soundOn = SaveData.GetBool(SaveData.keySettingSound, true);
        var notiOn = SaveData.GetBool(SaveData.keySettingNoti, true);

        // Each setting has a paired on/off toggle set to opposite values, so exactly one of them
        // shows as selected.
        toggleSoundOn.isOn = soundOn;
        toggleSoundOff.isOn = !soundOn;

        toggleNotiOn.isOn = notiOn;
        toggleNotiOff.isOn = !notiOn;

        SoundManager.bBgSound = soundOn;
        SimpleNotification.Instance.SetNotificationBool(notiOn, false);

        // Exactly one Facebook panel is visible, chosen by the current login state.
        window_setting_facebook_login.SetActive(!FB.IsLoggedIn);
        window_setting_facebook_logout.SetActive(FB.IsLoggedIn);

        InitWindowGifts();

        txtUID.text = "GID : " + UserData.Instance.GetID();
        txtVersion.text = "Version : v" + Application.version;
    }

    public void SoundToggle(Toggle toggle)
    {
        RiverLogger.Log(TAG + "SoundToggle = " + toggle.isOn);
        SaveData.SetBool(SaveData.keySettingSound, toggle.isOn);
        SoundManager.bBgSound = toggle.isOn;
        // Turning sound on starts the background track right away, and turning it off stops it.
        if (toggle.isOn == true)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndBackGround);
        }
        else
        {
            SoundManager.Instance.Stop(SoundManager.SoundIndex.sndBackGround);
        }
    }

    public void NotificationToggle(Toggle toggle)
    {
        RiverLogger.Log(TAG + "NotificationToggle = " + toggle.isOn);
        SaveData.SetBool(SaveData.keySettingNoti, toggle.isOn);
        SimpleNotification.Instance.SetNotificationBool(toggle.isOn, true);
    }

    // Support
    public void ContactUs()
    {
        string address = "help@support.example";
        string title = MyEscapeURL("FEEDBACK/SUGGESTION");
        // The body is prefilled with device model, OS, app version and GID below a marker line.
        string context = MyEscapeURL("Please Enter your message here\n\n\n\n________\n\nPlease Do Not Modify This\n\n" +
            "Model: " + SystemInfo.deviceModel + "\n\nOS: " + SystemInfo.operatingSystem + "\n\nVersion: " + Application.version + "\n\nGID: " + UserData.Instance.GetID() + "\n\n________");
        Application.OpenURL("mailto:" + address + "?subject=" + title + "&body=" + context);
    }

    string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    void InitWindowGifts()
    {
        if (window_gifts_rateus)
        {
            // The window is hidden once keyBonusRateUs has been saved as true.
            window_gifts_rateus.SetActive(!SaveData.GetBool(SaveData.keyBonusRateUs));
        }

        if (window_gifts_videowatch)
        {
            // Finds the label by the child path bntVideo/Text. If either child is renamed,
            // FindChild returns null and the next call throws.
            var txt = window_gifts_videowatch.transform.FindChild("bntVideo").FindChild("Text").GetComponent<TextMeshProUGUI>();

            // The button is enabled only while AdColony reports a video ready for the zone, and
            // the label follows that state.
            bntVideo.interactable =
                AdColony.IsVideoAvailable(adcolonyzoneID);

            if (bntVideo.interactable)
            {
                txt.text = "WATCH";
            }
            else
            {
                txt.text = "TRY AGAIN TOMORROW";
            }
        }
    }

    public void ShowUnityAds()
    {
        if (AdColony.IsVideoAvailable(adcolonyzoneID))
        {
            AdColony.ShowVideoAd(adcolonyzoneID);
            AdColony.OnVideoFinished = OnVideoFinished;
        }
    }

    /// <summary>
    /// Re-runs InitWindowGifts to refresh the video button, pays giftCoinBase coins, then animates
    /// coins from the button.
    /// </summary>
    void OnVideoFinished(bool ad_was_shown)
    {
        RiverLogger.Log("daily video watching full...");
        InitWindowGifts();
        UIManager.Instance.AddUserCash("gifts/videoads", giftCoinBase, string.Empty);
        OnCallCoinAni(bntVideo.transform);
    }

    public void FaceBookLogin()
    {
        if (!FB.IsLoggedIn)
        {
            // Asks only for the email read permission; CallbackLogin handles the result.
            FB.LogInWithReadPermissions(new List<string>() { "email" }, CallbackLogin);
        }
    }

    public void FaceBookLogOut()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }

        // The panels switch back to the login view even if no session was active.
        window_setting_facebook_login.SetActive(true);
        window_setting_facebook_logout.SetActive(false);
    }

    void CallbackLogin(IResult result)
    {
        // There are three outcomes: an error, a cancel (no error but still logged out), or
        // success, which goes on to fetch the email.
        if (result.Error != null)
        {
            RiverLogger.Log(TAG + "Error Response" + result.Error);
        }
        else if (!FB.IsLoggedIn)
        {
            RiverLogger.Log(TAG + "Login cancelled by Player");
        }
        else
        {
            RiverLogger.Log(TAG + "Login was successful!");

            FBGetUserEmail();
        }
    }

    public void FBGetUserEmail()
    {
        FB.API("me?fields=email", HttpMethod.GET, CallbackGetUserEmail);
    }

    void CallbackGetUserEmail(IResult result)
    {
        if (result.Error == null)
        {
            var dictionary = Json.Deserialize(result.RawResult) as IDictionary;

            // The non-generic IDictionary indexer gives null for a missing key, so an account
            // without a shared email stores the Facebook user id instead.
            if (dictionary["email"] != null)
            {
                SaveData.SetString(SaveData.keyUserEmail, dictionary["email"].ToString());
            }
            else
            {
                SaveData.SetString(SaveData.keyUserEmail, AccessToken.CurrentAccessToken.UserId);
            }

            // The value is read back from SaveData, so the auth call uses whichever identifier was
            // just stored.
            StartCoroutine(OnUserDataAsync(SaveData.GetString(SaveData.keyUserEmail)));
            window_setting_facebook_login.SetActive(false);
            window_setting_facebook_logout.SetActive(true);
        }
    }

    IEnumerator OnUserDataAsync(string email)
    {
        // Waits for the RiverServer auth round trip before reading its result. An empty result
        // counts as failure and leaves the user data untouched.
        yield return StartCoroutine(RiverServer.Instance.WaitAuth(email, UserData.Instance.iD));

        var resultJSON = RiverServer.Instance.GetJSONDataFromServer();

        if (string.IsNullOrEmpty(resultJSON))
        {
            RiverLogger.Log(TAG + "Auth Fail");
            yield break;
        }

        RiverLogger.Log(TAG + "Auth Success");
        UserData.Instance.ParseAuthData(resultJSON);
        UIManager.Instance.TopUIInfoInit();
    }

    public void GiftsRateUsBonus()
    {
        // The flag is saved before InitWindowGifts runs at the end, so the rate-us window hides and
        // stays hidden on later starts.
        SaveData.SetBool(SaveData.keyBonusRateUs, true);
        // Opens the store page and logs an analytics event before the coins are paid.
        ShareManager.Instance.ConnectEstablish();
        UIManager.Instance.AddUserCash("gifts/rateus", giftCoinBase, string.Empty);
        OnCallCoinAni(bntRateus.transform);
        InitWindowGifts();
    }

    void OnCallCoinAni(Transform origin)
    {
        // The coin animation plays only when a LobbyManager exists; the coins have already been
        // added either way.
        if (LobbyManager.Instance != null)
        {
            StartCoroutine(LobbyManager.Instance.OnGetCoinAnimation(origin, targetCoin));
        }
    }
}
