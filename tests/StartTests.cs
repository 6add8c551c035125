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
