// Stand-in for the Facebook sign-in and sharing service, for running the game here. It signs in a
// local test account and answers on a later frame; nothing leaves the machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    /// <summary>
    /// Only Error and RawResult: the SDK's results also expose Cancelled and a parsed
    /// ResultDictionary, so a cancelled login here shows only in the raw JSON.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }

    public class FacebookResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public FacebookResult(string rawResult, string error)
        {
            RawResult = rawResult;
            Error = error;
        }

        public string Error { get; private set; }
        public string RawResult { get; private set; }

        public override string ToString()
        {
            return Error ?? RawResult;
        }
    }

    /// <summary>
    /// Holds only UserId; the SDK's AccessToken also carries the token string, expiry time and
    /// granted permissions.
    /// </summary>
    public class AccessToken
    {
        public AccessToken(string userId)
        {
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        public const string TestUserId = "10000001";
        public const string TestUserEmail = "player@example.com";

        // Set by a test: the next login answers as cancelled (no error, still logged out). Used once.
        public static bool CancelNextLogin;

        // Set by a test to make a call before Init has finished, which fails with no answer.
        public static bool IsInitialized { get; set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Debug.Log("[Facebook] Init");
            Engine.Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            bool cancel = CancelNextLogin;
            CancelNextLogin = false;
            Debug.Log("[Facebook] LogInWithReadPermissions " + string.Join(",", permissions ?? new string[0]) + (cancel ? " (will cancel)" : ""));
            Engine.Later(() =>
            {
                FacebookResult result;
                if (cancel)
                {
                    result = new FacebookResult("{\"cancelled\":true}", null);
                }
                else
                {
                    AccessToken.CurrentAccessToken = new AccessToken(TestUserId);
                    result = new FacebookResult("{\"user_id\":\"" + TestUserId + "\"}", null);
                }
                Answer(callback, result);
            });
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook] LogOut");
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Debug.Log("[Facebook] API " + method + " " + query);
            // Only the exact query me?fields=email is answered, with the test user; any other
            // query gets an error result instead of reaching the Graph API.
            FacebookResult result = query == "me?fields=email"
                ? new FacebookResult("{\"id\":\"" + TestUserId + "\",\"email\":\"" + TestUserEmail + "\"}", null)
                : new FacebookResult(null, "Unsupported query: " + query);
            Engine.Later(() => Answer(callback, result));
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Loaded("FeedShare");
            Debug.Log("[Facebook] FeedShare link=" + link + " name=" + linkName + " caption=" + linkCaption + " description=" + linkDescription + " picture=" + picture);
            Engine.Later(() => Answer(callback, new FacebookResult("{\"posted\":true}", null)));
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                Loaded("Mobile.AppInvite");
                Debug.Log("[Facebook] Mobile.AppInvite link=" + appLinkUrl + " preview=" + previewImageUrl);
                Engine.Later(() => Answer(callback, new FacebookResult("{\"didComplete\":true}", null)));
            }
        }

        static void Loaded(string call)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("[Facebook] " + call + " before Init has finished");
            }
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
