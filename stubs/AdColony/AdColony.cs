// Stand-in for the AdColony video ad service, for running the game here. A video is available once
// configured; showing one "plays" it and reports it finished on a later frame.
using System;
using UnityEngine;

public static class AdColony
{
    static bool configured;

    // Read when the video finishes, so a handler assigned right after ShowVideoAd is the one called.
    public static Action<bool> OnVideoFinished;

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        Debug.Log("[AdColony] Configure version=" + appVersion + " app=" + appId + " zones=" + string.Join(",", zoneIds ?? new string[0]));
        configured = true;
    }

    public static bool IsVideoAvailable(string zoneId)
    {
        Debug.Log("[AdColony] IsVideoAvailable " + zoneId + " -> " + configured);
        return configured;
    }

    public static void ShowVideoAd(string zoneId)
    {
        Debug.Log("[AdColony] ShowVideoAd " + zoneId + (configured ? "" : " (not configured, nothing plays)"));
        if (!configured)
        {
            return;
        }
        Engine.Later(() =>
        {
            Action<bool> handler = OnVideoFinished;
            if (handler != null)
            {
                handler(true);
            }
        });
    }
}
