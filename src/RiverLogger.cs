/*
 * Wraps Unity's Debug.Log, LogError and LogWarning, each with and without a context object, behind
 * the static debug flag, and appends hr to every message. While the flag is false, each call
 * returns without calling ToString on the message.
 */
using UnityEngine;

class RiverLogger
{
    /// <summary>
    /// This field is private and is assigned only here, so every method below logs nothing unless
    /// this value is changed.
    /// </summary>
    static bool debug = false;
    static string hr = string.Empty;

    public static void Log(object message)
    {
        if (debug)
        {
            Debug.Log(message.ToString() + hr);
        }
    }

    public static void Log(object message, Object context)
    {
        if (debug)
        {
            Debug.Log(message.ToString() + hr, context);
        }
    }

    public static void LogError(object message)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr);
        }
    }
    public static void LogError(object message, Object context)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr, context);
        }
    }
    
    public static void LogWarning(object message)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr);
        }
    }
    public static void LogWarning(object message, Object context)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr, context);
        }
    }
}
