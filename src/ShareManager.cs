/*
 * Posts Facebook feed shares and app invites, and opens store or developer pages with a Google
 * Analytics event for each. ShareFacebook and InviteFriends return early when the Facebook SDK is
 * not initialised. Otherwise they freeze the game by setting Time.timeScale to 0 and rely on
 * ShareCallback to set it back to 1. LogCallback asks SettingManager to fetch the user's email
 * when the user is logged in and no email is saved.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class ShareManager : MonoBehaviour
{
    private const string TAG = "ShareManager::";
    public static ShareManager Instance;

    readonly string AppLinks = "https://fb.me/APP_LINK_ID";
    readonly string NameTitle = "Shining Slots";

    readonly string EstablishURL = "https://play.google.com/store/apps/details?id=com.example.slots";
    readonly string DeveloperURL = "https://play.google.com/store/apps/dev?id=DEVELOPER_ID";
    readonly string imgResourceRoot = "http://assets.studio.example/games/ShiningSlots/Facebook/img/";

    public List<string> FriendSelectorFilters = new List<string> { "app_non_users" };

    private void Awake()
    {
        Instance = this;
    }

    public void SendGift()
    {
    }

    //Share on Facebook
    public void ShareWin(long score, string machineName)
    {
        ShareFacebook("Big Win!", NameTitle, "I just won " + score + " coins! in " + machineName + " slot :), Click to play with me!",
            imgResourceRoot + "big_win.jpg");
    }

    public void ShareLevelup(int level)
    {
        // The level is part of the title; for example, 12 gives "Level Up! 12".
        ShareFacebook("Level Up! " + level, NameTitle, "If you want to play with me, Click right here!",
            imgResourceRoot + "level_up.jpg");
    }

    private void ShareFacebook(string title, string linkname, string message, string imgUrl)
    {
        if (!FB.IsInitialized)
        {
            RiverLogger.LogWarning("YOU MUSE FACEBOOK INIT !!!");
            return;
        }

        // The game stays paused until the SDK calls ShareCallback.
        Time.timeScale = 0;
        // The empty first argument posts to the user's own feed. The title fills the link name,
        // NameTitle the caption and the message the description.
        FB.FeedShare(
            string.Empty,
            new Uri(AppLinks),
            title,
            linkname,
            message,
            new Uri(imgUrl),
            string.Empty,
            ShareCallback
        );
    }

    public void InviteFriends()
    {
        // Checked and paused the same way as ShareFacebook, and resumed only in ShareCallback.
        if (!FB.IsInitialized)
        {
            RiverLogger.LogWarning("YOU MUSE FACEBOOK INIT !!!");
            return;
        }
        Time.timeScale = 0;
        FB.Mobile.AppInvite(new Uri(AppLinks), new Uri(imgResourceRoot + "invite.jpg"), ShareCallback);
    }

    void ShareCallback(IResult response)
    {
        RiverLogger.Log("LogCallback :: " + response.ToString());
        // Resumes time after both shares and invites, whatever the result.
        Time.timeScale = 1;
    }

    void LogCallback(IResult response)
    {
        RiverLogger.Log("LogCallback :: " + response.ToString());

        // Fetches the email only when logged in and none is saved yet.
        if (FB.IsLoggedIn && string.IsNullOrEmpty(SaveData.GetString(SaveData.keyUserEmail)))
        {
            SettingManager.Instance.FBGetUserEmail();
        }
    }

    //앱 내 설치 시작
    public void ConnectEstablish()
    {
        Application.OpenURL(EstablishURL);
        // Opens the same store page as ConnectUpdate; only the analytics category differs.
        GoogleAnalyticsV4.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("establish").SetEventAction("touched"));
    }

    //앱 내 업데이트 시작
    public void ConnectUpdate()
    {
        Application.OpenURL(EstablishURL);
        GoogleAnalyticsV4.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("update").SetEventAction("touched"));
    }

    //자사 이동
    public void ConnectDeveloperSite()
    {
        Application.OpenURL(DeveloperURL);
        GoogleAnalyticsV4.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("developersite").SetEventAction("touched"));
    }
}
