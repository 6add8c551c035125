/*
 * Wraps PlayerPrefs for the game's saved values, under fixed key names kept as constants. Strings,
 * ints and floats pass straight through; a bool is stored as the int 1 or 0.
 */
using UnityEngine;

/// <summary>
/// The game's saved values, kept in PlayerPrefs so they survive a restart.
/// </summary>
public class SaveData
{
    /// <summary>
    /// Each key's stored string is the same as its constant's name.
    /// </summary>
    public const string keyUserEmail = "keyUserEmail";
    public const string keyUserInfo = "keyUserInfo";
    public const string keyMachinePayTable = "keyMachinePayTable";
    public const string keyLobbyData = "keyLobbyData";
    public const string keyFreeBonusIsOn = "keyFreeBonusIsOn";
    public const string keyFreeBonusTime = "keyFreeBonusTime";
    public const string keyFreeBonusPauseDate = "keyFreeBonusPauseDate";
    public const string keySettingSound = "keySettingSound";
    public const string keySettingNoti = "keySettingNoti";
    public const string keyBonusRateUs = "keyBonusRateUs";
    public const string keyBetIndex = "keyBetIndex";

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        // Only a stored 1 reads as true, so a stored 2 reads false; the default goes in as 1 or 0
        // the same way.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBool(string key, bool value)
    {
        // Writes 1 for true and 0 for false, matching GetBool.
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
