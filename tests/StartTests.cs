/*
 * Checks game start up to the lobby and the rules met on the way: progress and the Facebook
 * choice, unpacking lobby data and its version, and login with or without Facebook. It also covers
 * the minimum version and network checks, refreshing lobby data from the CDN, and the exp curve.
 * Each test calls Play.Start on a new folder unless it passes one back to restart. Play.Start's
 * second argument runs before any frame, so its changes are in place for the first checks.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartChecksUnpacksAuthenticatesAndLoadsTheLobby()
    {
        string folder = Play.Start();
        Assert.True(Play.Active("window_facebook"));
        Assert.Equal("50 %", Play.Text("txtPercent"));
        // The first start unpacks configure.json and stores the lobby data version, 1.3, under
        // s3keyLobby.
        Assert.True(File.Exists(Path.Combine(folder, "Lobby", "configure.json")));
        Assert.Equal("1.3", SaveData.GetString("s3keyLobby"));

        Play.Do("GameLoader FBLoginLater");
        Engine.Run(2f);

        Assert.Equal("lobby", Application.loadedLevelName);
        Assert.Equal(100000, UserData.Instance.GetCash());
        Assert.False(string.IsNullOrEmpty(UserData.Instance.GetID()));
        Assert.Equal("100,000", Play.Text("txtUserCash"));
    }
}

public class StartRuleTests
{
    [Fact]
    public void FacebookLoginAtStartSavesTheEmailAndAuthenticatesWithIt()
    {
        Play.Start();
        Play.Do("GameLoader FBLogin");
        Engine.Run(2f);
        Assert.Equal("lobby", Application.loadedLevelName);
        Assert.Equal(Facebook.Unity.FB.TestUserEmail, SaveData.GetString(SaveData.keyUserEmail));
        Assert.Contains(Facebook.Unity.FB.TestUserEmail, SaveData.GetString(SaveData.keyUserInfo));
    }

    [Fact]
    public void ACancelledLoginAtStartOpensTheDisconnectWindow()
    {
        Play.Start();
        // The cancelled login keeps the loader scene and opens the disconnect window.
        Facebook.Unity.FB.CancelNextLogin = true;
        Play.Do("GameLoader FBLogin");
        Engine.Run(2f);
        Assert.True(Play.Active("window_disconnect"));
        Assert.Equal("LoaderGame", Application.loadedLevelName);
    }

    [Fact]
    public void AGameBelowTheLimitVersionShowsTheUpdateWindowAndGoesNoFurther()
    {
        // The version is set before the first frame, so the check sees 0.9.0 and the update window
        // stops the flow before Facebook.
        Play.Start(null, () => Application.version = "0.9.0");
        Engine.Run(2f);
        Assert.True(Play.Active("window_update"));
        Assert.False(Play.Active("window_facebook"));
        int mark = Play.Mark;
        Play.Do("ShareManager ConnectUpdate");
        Assert.Contains("Application.OpenURL: https://play.google.com/", Play.LogSince(mark));
    }

    [Fact]
    public void NoNetworkAtStartOpensTheDisconnectWindow()
    {
        Play.Start(null, () => Application.internetReachability = NetworkReachability.NotReachable);
        Assert.True(Play.Active("window_disconnect"));
        Assert.False(Play.Active("window_facebook"));
    }

    [Fact]
    public void LobbyDataComesFromTheCdnOnlyWhenItsVersionIsNewer()
    {
        string folder = Play.Start();
        string configure = Path.Combine(folder, "Lobby", "configure.json");
        Assert.Contains("\"storemagni\": 20", File.ReadAllText(configure));

        // Restarting on the same folder: the stored 1.3 is older than the CDN's 1.4, so the file
        // is replaced with storemagni 30. On the next start the versions match and nothing is
        // fetched, so the deleted file stays missing.
        Play.Start(folder);
        Assert.Equal("1.4", SaveData.GetString("s3keyLobby"));
        Assert.Contains("\"storemagni\": 30", File.ReadAllText(configure));

        File.Delete(configure);
        Play.Start(folder);
        Assert.Equal("1.4", SaveData.GetString("s3keyLobby"));
        Assert.False(File.Exists(configure));
    }

    [Fact]
    public void ExpLevelsUpAcrossSeveralLevelsAndKeepsTheRest()
    {
        Play.Start();
        UserData user = UserData.Instance;
        user.SetUserData("1", 0, 1, 0, 0);
        Assert.Equal(384, user.ExpLevelUpDes());
        Assert.False(user.IncExp(383));
        // 907 more exp gives 1,290: 384 reaches level 2, 896 reaches level 3, and 10 remain toward
        // the 2,048 that level 3 needs.
        Assert.True(user.IncExp(1 + 896 + 10));
        Assert.Equal(3, user.GetLevel());
        Assert.Equal(10, user.GetExp());
        Assert.Equal(2048, user.ExpLevelUpDes());
    }
}
