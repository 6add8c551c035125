/*
 * Installs the lobby asset archive and records which version is installed. Start builds the
 * download folder URL, and OnVersionCheck must run after it. OnVersionCheck compares the server
 * version with the version stored in SaveData. With no usable local version it unpacks the bundled
 * default archive; with a newer server version it downloads that archive and hands the bytes to
 * SaveAdData. Both paths unzip into persistentDataPath/Lobby through a temporary file under
 * persistentDataPath/tmp, and then store the new version.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using SimpleJSON;

public class FileFromS3DonwLoader : MonoBehaviour
{
    private const string TAG = "FileFromS3Loader::";

    public static FileFromS3DonwLoader Instance;

    /// <summary>
    /// The CDN root comes from the GAME_CDN_URL environment variable when it is set, and from the
    /// fallback URL otherwise; SetBaseURL appends the game and platform folders to it.
    /// </summary>
    readonly string HostPath = System.Environment.GetEnvironmentVariable("GAME_CDN_URL") ?? "http://cdn.gamehost.example/games/";
    string attProperty = "Lobby";
    string defaultVersion = "1.3";
    private string m_BaseURL;

    /// <summary>
    /// Archive name set by OnVersionCheck and read back by SaveAdData to name its temporary file,
    /// so SaveAdData relies on OnVersionCheck having set it first.
    /// </summary>
    private string fileName;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        SetBaseURL(attProperty);
    }

    void SetBaseURL(string property)
    {
        m_BaseURL = HostPath + "ShiningSlots/" + property + "/Android/";
    }

    public IEnumerator OnVersionCheck(string version) // downlaod from s3
    {
        string localVersion = GetVersion();
        RiverLogger.LogError(TAG + "version = " + version);
        int serverV = 0;
        int currentV = 0;
        try
        {    
            // Versions become integers by dropping the dots, so "1.3" gives 13 and "1.4" gives 14;
            // a string that still has non-digits throws FormatException, and the value that failed
            // stays 0.
            serverV = int.Parse(version.Replace(".", string.Empty));
            currentV = int.Parse(localVersion.Replace(".", string.Empty));
        }
        catch (FormatException)
        {
            RiverLogger.LogError(TAG + "limit Version Check Error");
        }

        // An empty local version fails to parse, so currentV stays 0 and takes this branch, like
        // any version below 13; the default archive then records version 1.3.
        if (string.IsNullOrEmpty(localVersion) || currentV < 13)
        {
            yield return StartCoroutine(DefaultLobbyData());           
        }
        else if (!version.Equals(localVersion) && currentV < serverV)
        {            
            // Reached only when the versions differ and the server one parses higher, for example
            // server "1.5" (15) over local "1.4" (14), which requests Lobby_1.5.zip from the base
            // URL.
            fileName = attProperty + "_" + version + ".zip";
            string filePath = m_BaseURL + fileName;
            RiverLogger.Log(TAG + "filePath = " + filePath);

            WWW webSite = new WWW(filePath);
            yield return webSite;
            if (webSite.error == null)
            {
                // The version is saved only after a download without error; on error the stored
                // version is unchanged, so a later check compares against the old one.
                SaveAdData(version, webSite.bytes);
            }
            else
            {
                RiverLogger.Log(TAG + "OnVersionCheck webSite.error = " + webSite.error);
            }
        }
    }

    IEnumerator OnGetAndroidStreamingAssetData(string filePath, string exportLocation)
    {
        // Android only use WWW to read file
        WWW www = new WWW(filePath);
        yield return www;
        // The archive is copied to tmp/tmp.zip before unzipping, so the tmp folder must already
        // exist, which DefaultLobbyData ensures before starting this.
        string tmpPath = Application.persistentDataPath + "/tmp/tmp.zip";
        File.WriteAllBytes(tmpPath, www.bytes);

        ZipUtil.Unzip(tmpPath, exportLocation);
        string[] files = Directory.GetFiles(exportLocation);
        foreach (string file in files)
        {
            RiverLogger.Log(TAG + "file = " + file);
        }

        File.Delete(tmpPath);
    }

    public IEnumerator DefaultLobbyData()
    {
        RiverLogger.Log("DefaultMapSetting Called..");

        string tmpPath = Application.persistentDataPath + "/tmp";
        string mapPath = Application.streamingAssetsPath + "/lobby_default.zip";
        string exportLocation = Application.persistentDataPath + "/" + attProperty;

        if (!Directory.Exists(exportLocation))
        {
            Directory.CreateDirectory(exportLocation);
        }
        if (!Directory.Exists(tmpPath))
        {
            Directory.CreateDirectory(tmpPath);
        }

        yield return StartCoroutine(OnGetAndroidStreamingAssetData(mapPath, exportLocation));

        // Storing 1.3 makes later checks compare against it instead of falling back to the default
        // archive again.
        SetVersion(defaultVersion);
    }

    private void SaveAdData(string version, byte[] dataBytes)
    {
        // save
        string filePath = Application.persistentDataPath + "/tmp";
        string tmpPath = filePath + "/" + fileName;

        string exportLocation = Application.persistentDataPath + "/" + attProperty;

        if (!Directory.Exists(exportLocation))
        {
            Directory.CreateDirectory(exportLocation);
        }
        if (!Directory.Exists(filePath))
        {
            Directory.CreateDirectory(filePath);
        }

        File.WriteAllBytes(tmpPath, dataBytes);

        ZipUtil.Unzip(tmpPath, exportLocation);

        File.Delete(tmpPath);

        SetVersion(version);
    }

    private void SetVersion(string version)
    {
        // The key includes the property name, so each property keeps its own installed version.
        SaveData.SetString("s3key" + attProperty, version);
    }

    public string GetVersion()
    {
        string version = SaveData.GetString("s3key" + attProperty);
        return version;
    }

}
