/*
 * Every test starts at the lobby via Play.ToLobby and drives it with text commands given to
 * Play.Do, each naming an object or manager, then a method, event or key. Game time advances only
 * through Engine.Run for a number of seconds or Engine.RunFrame for one frame, and delayed effects
 * such as closing animations and server or Facebook replies appear then. Checks read active
 * objects, animator triggers, saved settings, cash, the log since Play.Mark, and the records kept
 * by the Facebook, push, analytics and server classes.
 */
using System.Linq;
using Amazon.SimpleNotificationService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Windows, settings, sharing, push, sounds and the server calls, from the lobby.</summary>
public class AppTests
{
    static long Cash
    {
        get { return UserData.Instance.GetCash(); }
    }

    [Fact]
    public void WindowsAnimateOpenAndCloseEscapeClosesOrOffersExitAndTheAppQuits()
    {
        Play.ToLobby();
        Play.Do("UIManager WindowClose window_event");
        Engine.Run(0.6f);
        Play.Do("UIManager WindowOpen window_store");
        Assert.Equal("Open", Play.Get<Animator>("window_store").triggers.Last());
        Assert.True(Play.Active("objBGforDisable"));

        // The first Escape only triggers Close; the store and the dimming background stay active
        // until 0.5 s of game time have run.
        Play.Do("key Escape");
        Assert.Equal("Close", Play.Get<Animator>("window_store").triggers.Last());
        Assert.True(Play.Active("window_store"));
        Engine.Run(0.5f);
        Assert.False(Play.Active("window_store"));
        Assert.False(Play.Active("objBGforDisable"));

        // With no window open, Escape offers window_exit instead.
        Play.Do("key Escape");
        Assert.True(Play.Active("window_exit"));
        GameObject loading = WindowControl.Loading();
        Assert.Equal("Canvas/Panel", Engine.Path(loading.transform.parent.gameObject));
        Play.Do("UIManager ReLoadScene");
        Engine.Run(0.5f);
        Assert.False(Play.Active("window_exit"));
        Assert.Equal("lobby", Application.loadedLevelName);
        Play.Do("UIManager ApplicationExit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void SettingsToggleSoundSendMailGiveGiftsAndSignInToFacebook()
    {
        Play.ToLobby();
        Assert.Equal("GID : " + UserData.Instance.GetID(), Play.Text("txtUID"));
        Assert.Equal("Version : v1.0.0", Play.Text("txtVersion"));
        Assert.Equal("WATCH", Play.Text("bntVideo/Text"));
        Play.Do("UIManager WindowOpen window_setting");

        // Reading with a default of true makes the check fail when nothing was saved, rather than
        // pass on a missing key.
        Play.Do("toggleSoundOff OnPointerClick");
        Assert.False(SaveData.GetBool(SaveData.keySettingSound, true));
        Assert.False(SoundManager.bBgSound);

        // Only log lines after the mark count; the regex accepts %2f or %2F for the escaped slash.
        int mark = Play.Mark;
        Play.Do("SettingManager ContactUs");
        Assert.Matches("OpenURL: mailto:help@support.example\\?subject=FEEDBACK%2[fF]SUGGESTION&body=Please%20Enter", Play.LogSince(mark));

        // Rating brings cash to 100150, and a repeat click is refused. The video then adds 150
        // after 0.5 s, reaching 100300, which shows the refused click paid nothing.
        Play.Do("bntRateus OnPointerClick");
        Assert.Equal(100150, Cash);
        Assert.False(Program.Execute("bntRateus OnPointerClick"));
        Play.Do("bntVideo OnPointerClick");
        Engine.Run(0.5f);
        Assert.Equal(100300, Cash);

        // Login completes within 0.5 s: it stores the test user's email and user info containing
        // it, and shows the logout view.
        Play.Do("bntFacebook OnPointerClick");
        Engine.Run(0.5f);
        Assert.Equal(Facebook.Unity.FB.TestUserEmail, SaveData.GetString(SaveData.keyUserEmail));
        Assert.True(Play.Active("window_setting_facebook_logout"));
        Assert.Contains(Facebook.Unity.FB.TestUserEmail, SaveData.GetString(SaveData.keyUserInfo));
        Play.Do("SettingManager FaceBookLogOut");
        Assert.False(Facebook.Unity.FB.IsLoggedIn);
        Assert.True(Play.Active("window_setting_facebook_login"));
    }

    [Fact]
    public void SharingPausesTheGameUntilFacebookAnswersAndLinksAreLogged()
    {
        Play.ToLobby();
        int mark = Play.Mark;
        // Sharing pauses at once with timeScale 0; one frame later Facebook has answered and
        // timeScale is 1 again.
        ShareManager.Instance.ShareLevelup(3);
        Assert.Equal(0f, Time.timeScale);
        Engine.RunFrame();
        Assert.Equal(1f, Time.timeScale);
        Play.Do("ShareManager InviteFriends");
        Engine.RunFrame();
        Assert.Equal(1f, Time.timeScale);
        // Without Facebook initialised, inviting must not pause, and this is checked with no frame
        // run. The static flag is restored at once because it outlives this test.
        Facebook.Unity.FB.IsInitialized = false;
        Play.Do("ShareManager InviteFriends");
        Assert.Equal(1f, Time.timeScale);
        Facebook.Unity.FB.IsInitialized = true;
        Play.Do("ShareManager ConnectEstablish");
        Play.Do("ShareManager ConnectDeveloperSite");

        string log = Play.LogSince(mark);
        Assert.Contains("[Facebook] FeedShare", log);
        Assert.Contains("AppInvite link=https://fb.me/", log);
        Assert.Contains("OpenURL: https://play.google.com/store/apps/dev", log);
        Assert.Contains("event category=developersite action=touched", GoogleAnalyticsV4.getInstance().Hits.Last());
    }

    [Fact]
    public void PushRegistersTheDeviceSubscribesAndUnsubscribesWithTheSetting()
    {
        Play.ToLobby();
        string token = UTNotifications.Manager.DeviceToken();
        // Single fails unless exactly one endpoint carries this device's token, so a duplicate
        // registration breaks the test.
        string endpoint = AmazonSimpleNotificationServiceClient.Endpoints.Single(e => e.Value["Token"] == token).Key;
        Assert.Equal("true", AmazonSimpleNotificationServiceClient.Endpoints[endpoint]["Enabled"]);
        Assert.Single(AmazonSimpleNotificationServiceClient.Subscriptions.Values, s => s.EndpointArn == endpoint);

        Play.Do("UIManager WindowOpen window_setting");
        Play.Do("toggleNotiOff OnPointerClick");
        // Unsubscribing takes effect after one frame; while notifications are off, claiming the
        // bonus must add no scheduled notification.
        Engine.RunFrame();
        Assert.DoesNotContain(AmazonSimpleNotificationServiceClient.Subscriptions.Values, s => s.EndpointArn == endpoint);
        int scheduled = UTNotifications.Manager.Instance.Scheduled.Count;
        Play.Do("bntBonus OnPointerClick");
        Assert.Equal(scheduled, UTNotifications.Manager.Instance.Scheduled.Count);

        // Turning notifications back on must leave exactly one subscription for the endpoint, not
        // a second copy.
        Play.Do("toggleNotiOn OnPointerClick");
        Engine.RunFrame();
        Assert.Single(AmazonSimpleNotificationServiceClient.Subscriptions.Values, s => s.EndpointArn == endpoint);
    }

    [Fact]
    public void SoundsPlayLoopAndStopAndTheSettingSilencesThem()
    {
        Play.ToLobby();
        AudioSource[] sources = Play.Object("SoundManager").GetComponents<AudioSource>();
        // AudioSource components are indexed by SoundManager.SoundIndex, so their order on
        // SoundManager must match the enum.
        AudioSource background = sources[(int)SoundManager.SoundIndex.sndBackGround];
        AudioSource touch = sources[(int)SoundManager.SoundIndex.sndUITouch];
        Assert.True(background.isPlaying && background.loop);
        // Opening a window plays the touch sound once, not looped, and it has ended within 1.1 s.
        Play.Do("UIManager WindowOpen window_exit");
        Assert.True(touch.isPlaying && !touch.loop);
        Engine.Run(1.1f);
        Assert.False(touch.isPlaying);

        Play.Do("UIManager WindowOpen window_setting");
        Play.Do("toggleSoundOff OnPointerClick");
        Assert.False(background.isPlaying);
        Play.Do("UIManager WindowOpen window_store");
        Assert.False(sources[(int)SoundManager.SoundIndex.sndCoinDrop].isPlaying);
    }

    [Fact]
    public void ServerCallsSaveUserDataAfterCashChangesAndKeepIapAndLogs()
    {
        Play.ToLobby();
        Play.Do("bntBonus OnPointerClick");
        Play.Do("RiverServer WaitSendIapInfo bono_0.99");
        Play.Do("RiverServer WaitSendUserLog entry");
        Assert.Equal("bono_0.99", Play.Server.Iaps.Last());
        Assert.Equal("entry", Play.Server.UserLogs.Last());
        RiverServer server = RiverServer.Instance;
        server.GetJSONDataFromServer();

        // After one frame, the auth reply holds cash 101000, which reflects that the bonus claimed
        // above was saved to the server.
        server.StartCoroutine(server.WaitAuth(string.Empty, UserData.Instance.GetID()));
        Engine.RunFrame();
        SimpleJSON.JSONNode user = SimpleJSON.JSON.Parse(server.GetJSONDataFromServer());
        Assert.Equal(101000, user["cash"].AsInt);

        // Server time arrives as text in yyyy-MM-dd HH:mm:ss form, as the anchored regex demands.
        server.StartCoroutine(server.WaitGetServerTime(string.Empty));
        Engine.RunFrame();
        Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d$", server.GetJSONDataFromServer());
    }
}
