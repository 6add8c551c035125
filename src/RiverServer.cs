/*
 * Wraps the game's HTTP endpoints as coroutines. Each Wait method builds a URL from the base host
 * and game folder, puts its arguments into a dictionary of form fields, and yields on POST. POST
 * sends a WWWForm and waits in WaitForRequest. The reply body, or an empty string on error, goes
 * into one field shared by every request. A caller yields on a Wait coroutine and then calls
 * GetJSONDataFromServer, which hands over that text and clears it. SendUserData starts an economy
 * upload without waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class RiverServer : Singleton<RiverServer>
{
	/// <summary>
	/// Read from the GAME_SERVER_URL environment variable when it is set, otherwise a built-in
	/// default. Endpoint paths are appended with no separator, so the value needs a trailing slash.
	/// </summary>
	private readonly static string sHost = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://gameserver.example/index.php/";
	private const string TAG = "RIVERSERVER::";
	private const string Gamefolder = "bonoslots/";
	public const string sPlatform = "Android";
	public const string sGameTitle = "ShiningSlots";


	/// <summary>
	/// Holds the last reply body. WaitForRequest writes it and GetJSONDataFromServer empties it.
	/// </summary>
	private string resultJSON;
	//Send iap info to server to compare with iap info in google play store..
	public IEnumerator WaitSendIapInfo(string iap)//bono_0.99
	{
		string newUrl = sHost + Gamefolder + "auth/registeriap";
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("iap", iap);
		RiverLogger.Log (TAG + "WaitSendIapInfo :: iap = " + iap);

		yield return StartCoroutine (POST (newUrl, values));
	}

	//Get Server time by timezone
	public IEnumerator WaitGetServerTime(string timezone)
	{
		string newUrl = sHost + Gamefolder + "auth/getservertime";

		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("timezone", timezone);

		yield return StartCoroutine (POST (newUrl, values));
	}

	//Get server version
	public IEnumerator WaitVersion()
	{
		// The version endpoint sits directly under the host, without the game folder, and
		// identifies the game by title and platform fields.
		string newUrl = sHost + "version";
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("title", sGameTitle);
		values.Add ("platform", sPlatform);
		RiverLogger.Log (TAG + "title = " + sGameTitle);
		RiverLogger.Log (TAG + "platform = " + sPlatform);
		
		yield return StartCoroutine (POST (newUrl, values));
	}

	//Google id authorization, get key value and user data
	public IEnumerator WaitAuth(string email, string id)
	{
		string newUrl = sHost + Gamefolder + "auth";
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		// The credentials travel as one JSON string in a single "auth" field, built by
		// PackingAuthData.
		values.Add ("auth", PackingAuthData (email, id));

		yield return StartCoroutine (POST (newUrl, values));
	}

	//Get result value from server
	public IEnumerator WaitGetRnd(string machine)
	{
		string newUrl = sHost + Gamefolder + "machinedata/getrnd"; 
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("machine", machine);

		yield return StartCoroutine (POST (newUrl, values));
	}

	//Get each machine Info from server
	public IEnumerator WaitGetMachineInfo(string machine)
	{
		string newUrl = sHost + Gamefolder + "machinedata/getmachineinfo"; 
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("machine", machine);
		
		yield return StartCoroutine (POST (newUrl, values));
	}

	//Send user log to server..
	public IEnumerator WaitSendUserLog(string userlog)
	{
		string newUrl = sHost + Gamefolder + "userdata/loguserLog";
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("userlog", userlog);
		RiverLogger.Log (TAG + "WaitSendUserLog :: userlog = " + userlog);
		
		yield return StartCoroutine (POST (newUrl, values));
	}

	//Send user economy data to server..
	public void SendUserData(string action, int amount, string data, Dictionary<string, string> userData)
	{
		// Returns at once. The reply still overwrites the shared result field, like any other
		// request.
		StartCoroutine (OnSendUserData (action, amount, data, userData));
	}

	public IEnumerator OnSendUserData(string action, int amount, string data, Dictionary<string, string> userdata)
	{
		string newUrl = sHost + Gamefolder + "userdata/saveuserdata";

		JSONClass sendto = new JSONClass();
		
		// Each user field becomes a string property of one JSON object, which is sent whole in the
		// "userdata" field beside the action, amount and data fields.
		foreach (KeyValuePair<string, string> v in userdata)
		{
			sendto.Add(v.Key, v.Value);
		}
		
		Dictionary<string, string> values = new Dictionary<string, string> ();
		values.Add ("userdata", sendto.ToString());
		values.Add ("action", action);
		values.Add ("amount", amount.ToString());
		values.Add ("data", data);
		RiverLogger.LogWarning (TAG + "OnSendUserData = " + sendto.ToString());

		yield return StartCoroutine (POST (newUrl, values));

	}

	private string PackingAuthData(string email, string id)
	{
		JSONClass dataClass = new JSONClass();
		dataClass.Add ("title", sGameTitle);
		dataClass.Add ("platform", sPlatform);
		dataClass.Add ("email", email);
		dataClass.Add ("id", id);
		// Adds Unity's device identifier, so the device goes to the server along with the account
		// fields.
		dataClass.Add ("udid", SystemInfo.deviceUniqueIdentifier);
		
		RiverLogger.Log (TAG + "packingAuthData = " + dataClass.ToString ());
		return dataClass.ToString ();
	}

	/// <summary>
	/// Yields the request until it reports done. Unlike WaitForRequest, it sets no result.
	/// </summary>
	public IEnumerator HandleWWW (WWW request)
	{
		while (!request.isDone) {
			yield return request;
		}
	}

	public IEnumerator GET (string url)
	{
		WWW www = new WWW (url);
		yield return StartCoroutine (WaitForRequest (www));
	}

	public IEnumerator POST (string url, Dictionary <string, string> post)
	{
		WWWForm form = new WWWForm ();
		// Every dictionary entry becomes one form field, and only string values are sent.
		foreach (KeyValuePair<string, string> post_arg in post) {
			form.AddField (post_arg.Key, post_arg.Value);
		}
		WWW www = new WWW (url, form);
		yield return StartCoroutine (WaitForRequest (www));
	}

	private IEnumerator WaitForRequest(WWW www)
	{
		// Yielding a WWW suspends the coroutine until the download finishes or fails.
		yield return www;
		
		// A null error means success. On failure the result is set to empty, so a caller never
		// reads an earlier reply as this one's.
		if (www.error == null) {
			RiverLogger.Log(TAG + "WWW Ok!: " + www.text);
			resultJSON = www.text;
		} else {
			RiverLogger.LogError(TAG + "WWW Error: "+ www.error);
			resultJSON = string.Empty;
		}
	}

	public string GetJSONDataFromServer()
	{
		// Reads and clears the result, so a second call with no new request in between returns an
		// empty string.
		string temp = resultJSON;
		resultJSON = string.Empty;
		return temp;
	}
}
