using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: the game server stand-in in this process on a free loopback
/// port, a fresh data folder for each start, the host's scenes and frame loop.
/// </summary>
public static class Play
{
    public static readonly Server Server;
    public static readonly StringWriter Log = new StringWriter();

    static Play()
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "GameServer", "data")))
        {
            root = Path.GetDirectoryName(root);
        }
        Server = new Server(Path.Combine(root, "stubs", "GameServer", "data"));
        Server.Start(Server.FreePort());
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url + "index.php/");
        Environment.SetEnvironmentVariable("GAME_CDN_URL", Server.Url + "cdn/");
    }

    /// <summary>Starts the game on a new data folder and runs it up to the Facebook choice.</summary>
    public static string Start(string dataFolder = null, Action beforeFrames = null)
    {
        Facebook.Unity.FB.LogOut();
        SoundManager.bBgSound = true;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.Log = Log;
        Server.ClearReels();
        Server.Clock = () => DateTime.UtcNow;
        dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Program.StartGame(dataFolder);
        if (beforeFrames != null)
        {
            beforeFrames();
        }
        Engine.Run(1f);
        return dataFolder;
    }

    /// <summary>Starts the game, answers "later" to Facebook and waits for the lobby.</summary>
    public static string ToLobby(string dataFolder = null)
    {
        dataFolder = Start(dataFolder);
        Do("GameLoader FBLoginLater");
        Engine.Run(2f);
        Assert.Equal("lobby", Application.loadedLevelName);
        return dataFolder;
    }

    /// <summary>From the lobby, opens a machine through its lobby entry.</summary>
    public static void ToMachine(string slot = "feature1")
    {
        Do(slot + " OnPointerClick");
        Engine.Run(2f);
        Assert.Equal("goldrush", Application.loadedLevelName);
    }

    public static void Do(string command)
    {
        Assert.True(Program.Execute(command), command);
    }

    public static GameObject Object(string nameOrPath)
    {
        GameObject go = Engine.Find(nameOrPath);
        Assert.True(go != null, nameOrPath);
        return go;
    }

    public static T Get<T>(string nameOrPath)
    {
        return Object(nameOrPath).GetComponent<T>();
    }

    public static bool Active(string nameOrPath)
    {
        return Object(nameOrPath).activeInHierarchy;
    }

    public static string Text(string nameOrPath)
    {
        GameObject go = Object(nameOrPath);
        return go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TextMeshProUGUI>()?.text;
    }

    /// <summary>Runs frames until the condition holds, for at most the given game time.</summary>
    public static void Until(Func<bool> condition, float seconds = 30f)
    {
        for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
        {
            Engine.RunFrame();
        }
        Assert.True(condition(), "condition not reached in " + seconds + " s");
    }

    /// <summary>The log lines written since the mark.</summary>
    public static string LogSince(int mark)
    {
        return Log.ToString().Substring(mark);
    }

    public static int Mark
    {
        get { return Log.ToString().Length; }
    }
}
