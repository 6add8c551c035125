/*
 * Runs a lobby screen and its free-bonus cycle. At start it reads a JSON config and fills the
 * notice banners, the feature slot tiles and paged normal slot tiles, loading each image in turn.
 * It then opens an optional event window and starts the bonus timer. Update counts down bonusTime
 * and shows the bonus button at zero. Each claim checks the next toggle and records it in a saved
 * bitmask; once every toggle is on, a claim opens a roulette whose physics spin picks a prize from
 * bonusText. Remaining time is saved as it ticks and, on start or resume, reduced by the
 * server-time gap since a saved reference date.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

public class LobbyManager : MonoBehaviour {
	private const string TAG = "LobbyManager::";
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened lobby.
	/// </summary>
	public static LobbyManager Instance;
	public Rigidbody2D rigiSpinner;
	public Button bntSpin;
	public UIManager UIManager;
	public GameObject panel_loading;
	public GameObject objCoin;
	public Transform objCoinTarget;
	public Transform objCoinParent;

	public Transform notice_contents;
	public Transform slotscroll;
	public Transform slotscroll_contents;
	public Transform slotscroll_contents_page_feature;
	public GameObject slotscroll_contents_page_normal_prefab;

	public Toggle[] bonusToggles;
	public Text[] bonusText;
	public GameObject bonusButton;
	/// <summary>
	/// Length of one countdown in seconds; also passed to the bonus notification.
	/// </summary>
	public int bonusTimeDefaltMax;
	public TextMeshProUGUI txtBonusTime;
	public TextMeshProUGUI txtBonusEarn;
	private readonly string dateFormat = "yyyy-MM-dd HH:mm:ss";
	/// <summary>
	/// Seconds left until the bonus button appears again.
	/// </summary>
	private ObscuredFloat bonusTime = 0;
	/// <summary>
	/// The prize for toggle i is this times i + 1, so the third toggle (i = 2) pays 3000.
	/// </summary>
	private ObscuredInt bonusCoinBase = 1000;

	void Awake()
	{
		Instance = this;
	}

	void Start () {
		panel_loading.SetActive(true);
		StartCoroutine(OnInit());
		GoogleAnalyticsV4.getInstance().LogScreen (Application.loadedLevelName);
		SoundManager.Instance.PlaySoundLoop(SoundManager.SoundIndex.sndBackGround);
	}

	public void GetFreeBonus()
	{
		// Hiding the button first lets Update resume the countdown.
		SetFreeBonusActive(false);
		// The first unchecked toggle is paid. With toggles on, on, off, i is 2, the bonus is 3000
		// and the saved mask goes from binary 011 to 111.
		for (int count = bonusToggles.Length, i = 0; i < count; i++) {
			if (!bonusToggles [i].isOn) {
				int bonus = bonusCoinBase * (i + 1);
				UIManager.AddUserCash(Application.loadedLevelName + "/freebonus", bonus, string.Empty, 0.5f);
				UIManager.SetFreeBonusEarn(bonus, 0.5f);
				bonusToggles [i].isOn = true;
				int flags = SaveData.GetInt(SaveData.keyFreeBonusIsOn, 0);
				flags |= 1 << i;
				SaveData.SetInt(SaveData.keyFreeBonusIsOn, flags);
				StartCoroutine(OnGetCoinAnimation(txtBonusEarn.transform, objCoinTarget.transform));
				Singleton<SimpleNotification>.Instance.SendBonusNotification(1, bonusTimeDefaltMax);
				return;
			}
		}
		// Reached when no toggle is unchecked, so the claim opens the roulette instead of paying
		// coins.
		bntSpin.interactable = true;
		UIManager.WindowOpen(UIManager.window_roulette);
	}

	/// <summary>
	/// Spawns ten coins 0.2 s apart near origin; each flips, flies to target and flips again while
	/// shrinking from scale 3 to 1.
	/// </summary>
	public IEnumerator OnGetCoinAnimation(Transform origin, Transform target)
	{
		Sequence mySequence = null;
		GameObject obj = null;
		SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndCoinDrop);
		for (int i = 0; i < 10; i++) {
			mySequence = DOTween.Sequence ();
			obj = Instantiate (objCoin);
			obj.transform.SetParent (objCoinParent);
			obj.transform.localScale = Vector3.one * 3;
			obj.transform.position = origin.position;
			obj.transform.localPosition += new Vector3 (UnityEngine.Random.Range (-40, 40), UnityEngine.Random.Range (-40, 40), 0);
			// Duration(true) is read after the three Appends, so the scale tween spans 1 + 0.3 +
			// 0.5 = 1.8 s, the same delay Destroy uses below.
			mySequence.Append (obj.transform.DORotate (new Vector3 (0, 180f, 0), 1, RotateMode.Fast)).Append (obj.transform.DOMove (target.position, 0.3f)).Append (obj.transform.DORotate (new Vector3 (0, 180f, 0), 0.5f)).Insert (0, obj.transform.DOScale (Vector3.one, mySequence.Duration (true)));
			Destroy (obj, 1.8f);
			yield return new WaitForSeconds (0.2f);
		}
	}

	public void StartDailySpin ()
	{
		bntSpin.interactable = false;
		// Negative velocity and torque of random size make each spin clockwise with a different
		// stopping angle.
		rigiSpinner.angularVelocity = UnityEngine.Random.Range (-2000, -1000);
		rigiSpinner.AddTorque (UnityEngine.Random.Range (-2000, -1000));
		StartCoroutine (OnStartDailySpin ());
		SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndRoulette);
	}

	private IEnumerator OnStartDailySpin ()
	{
		// Polls every frame until the body has fully stopped before reading its angle.
		while (rigiSpinner.angularVelocity != 0) {
			yield return null;
		}

		RiverLogger.Log (TAG + "End OnStartDailySpin");
		RiverLogger.Log (TAG + "rigiSpinner::rigiSpinner.z = " + rigiSpinner.rotation);
		float rotation = rigiSpinner.rotation;
		// A clockwise spin leaves a negative angle; whole turns are added until it is
		// non-negative.
		while (rotation < 0) {
			rotation += 360;
		}
		// Each label covers an equal integer slice of the wheel. With 8 labels a slice is 45
		// degrees, so a rotation of 100 gives index 2.
		int stopAngleIndex = (int)(rotation / (360 / bonusText.Length));
		// The prize is the number written on the chosen segment's label, so that text must parse
		// as an integer.
		int getBonus = int.Parse (bonusText [stopAngleIndex].text);
		UIManager.SetFreeBonusEarn (getBonus, 0.5f);
		UIManager.SetDailySpinResult (getBonus);
		UIManager.WindowOpen (UIManager.window_dailyspinresult);
		// Toggles are cleared now, but the saved mask is only reset after the payout below.
		for (int i = 0; i < bonusToggles.Length; i++) {
			bonusToggles [i].isOn = false;
		}

		// Cash is credited only once the player has closed the result window.
		while (UIManager.window_dailyspinresult.activeInHierarchy) {
			yield return null;
		}
		SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndCoinDrop);
		UIManager.AddUserCash(Application.loadedLevelName + "/freebonusspin", getBonus, string.Empty, 3);
		SaveData.SetInt (SaveData.keyFreeBonusIsOn, 0);
	}

	private IEnumerator OnInit () {
		string lobbyData = FileLoader.OnLoadText("/Lobby/configure.json");
		// An empty config is only logged; parsing continues with it.
		if (string.IsNullOrEmpty(lobbyData)) {
			RiverLogger.Log(TAG + "lobbyConfig file is not exist..");
		}
		RiverLogger.Log(TAG + "lobbyConfig = " + lobbyData);
		var ConfigSlot = JSON.Parse(lobbyData);
		SaveData.SetString(SaveData.keyLobbyData, lobbyData);

		JSONArray noticeArray = ConfigSlot["notice"].AsArray;
		// A count mismatch is only logged; the loop runs by child count and reads noticeArray at
		// the same index.
		if (notice_contents.childCount != noticeArray.Count) {
			RiverLogger.LogError (TAG + "no match localdata & notice gameobject"); 
		}
		for (int i = 0; i < notice_contents.childCount; i++)
		{
			Image objImg = notice_contents.GetChild(i).FindChild("imgNotice").GetComponent<Image>();
			LobbyEvent lobbynotice = notice_contents.GetChild(i).GetComponent<LobbyEvent>();
			string resPath = noticeArray[i]["img"];
			RiverLogger.Log(TAG + (string)noticeArray[i]["type"]);
			RiverLogger.Log(TAG + (string)noticeArray[i]["img"]);
			lobbynotice.Type = noticeArray[i]["type"];
            lobbynotice.Data = noticeArray[i]["url_android"];
			// Each load is awaited, so images load one at a time in order.
			yield return StartCoroutine(FileLoader.OnLoadImage(objImg, "/Lobby/" + resPath));
		}

		JSONArray featureArray = ConfigSlot["feature"].AsArray;
		for (int i = 0; i < slotscroll_contents_page_feature.childCount; i++)
		{
			var obj = slotscroll_contents_page_feature.GetChild(i).gameObject;
			LobbySlot lobbyslot = obj.GetComponent<LobbySlot>();
			// Feature tiles already exist in the scene; the i-th child takes the i-th config
			// entry.
			lobbyslot.SceneName = featureArray[i]["sceneName"];
			lobbyslot.BundleName = "machine/" + lobbyslot.SceneName;
			lobbyslot.Local = featureArray[i]["isLocal"].AsBool;
			string type = featureArray[i]["type"];
			bool isNew = type.Contains ("new");
			obj.transform.FindChild ("boxnew").gameObject.SetActive (isNew);
			Image objImg = obj.transform.FindChild ("slotIcon").GetComponent<Image>();
			string resPath = (string)featureArray[i]["sceneName"] + "/large.png";
			RiverLogger.Log(TAG + resPath);
			yield return StartCoroutine(FileLoader.OnLoadImage(objImg, "/Lobby/" + resPath));
		}

		JSONArray normalArray = ConfigSlot["normal"].AsArray;
		int childloop = 0;
		if (normalArray.Count != 0) {
			// Pages hold eight tiles, so this is the count rounded up: 19 entries give (18 / 8) +
			// 1 = 3 pages.
			childloop = ((normalArray.Count - 1) / 8) + 1;
		}
		int userLevel = Singleton<UserData>.Instance.GetLevel();
		for (int i = 0; i < childloop; i++)
		{
			var obj = Instantiate(slotscroll_contents_page_normal_prefab);
			obj.transform.SetParent(slotscroll_contents);
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			for (int j = 0; j < obj.transform.childCount; j++)
			{
				// Position across all pages; page i = 2, child j = 3 maps to entry 19.
				int index = i * 8 + j;
				// Entries that are null have their tile destroyed in the else branch.
				if (normalArray[index] != null) {
					string type = normalArray[index]["type"];
					// "coming" entries skip all setup and keep the prefab tile as it is.
					if (type.Contains ("coming")) {
						continue;
					}
					bool isNew = type.Contains ("new");
					obj.transform.GetChild(j).FindChild("boxnew").gameObject.SetActive (isNew);
					LobbySlot lobbyslot = obj.transform.GetChild(j).GetComponent<LobbySlot>();
					lobbyslot.SceneName = normalArray[index]["sceneName"];
					lobbyslot.BundleName = "machine/" + lobbyslot.SceneName;
					lobbyslot.Local = normalArray[index]["isLocal"].AsBool;
					lobbyslot.Level = normalArray[index]["level"].AsInt;
					Image objImg = obj.transform.GetChild(j).FindChild("slotIcon").GetComponent<Image>();
					string resPath = lobbyslot.SceneName + "/small.png";
					// A tile is playable when the user's level reaches the slot's level; otherwise
					// the lock shows the required level and the button is disabled.
					bool canPlay = userLevel >= lobbyslot.Level;
					obj.transform.GetChild(j).FindChild("imgLock").gameObject.SetActive(!canPlay);
					Button slotButton = obj.transform.GetChild(j).GetComponent<Button>();
					slotButton.interactable = canPlay;
					TextMeshProUGUI txtLevel = obj.transform.GetChild(j).FindChild("imgLock").FindChild("txtLevel").GetComponent<TextMeshProUGUI>();
					txtLevel.text = "LEVEL " + lobbyslot.Level.ToString();
					RiverLogger.Log(TAG + resPath);
					yield return StartCoroutine(FileLoader.OnLoadImage(objImg, "/Lobby/" + resPath));
				} else {
					Destroy(obj.transform.GetChild(j).gameObject);
				}
			}
		}
		// Snapping is enabled only after every page has been added.
		slotscroll.GetComponent<HorizontalScrollSnap>().enabled = true;
		InitUIInfo ();

		// The event window is opened only when the config has an "event" entry; its "price" value
		// becomes the script's Data.
		var eventArray = ConfigSlot["event"];
		if (eventArray != null) {
			Image img = UIManager.window_event.transform.FindChild("img_event").GetComponent<Image>();
			yield return StartCoroutine(FileLoader.OnLoadImage(img, "/Lobby/" + (string)eventArray["img"], false));
			LobbyEvent script = UIManager.window_event.transform.FindChild("script").GetComponent<LobbyEvent>();
			script.Type = eventArray["type"];
			script.Data = eventArray["price"];
			UIManager.WindowOpen(UIManager.window_event);
		}
		panel_loading.SetActive(false);
		// Bonus timing starts only after all lobby content has loaded.
		StartCoroutine(OnProcessDate());
	}

	private void InitUIInfo()
	{
		UIManager.TopUIInfoInit ();
		UIManager.SetFreeBonusEarn (0, 0.5f);
		// Bit i of the mask sets toggle i; a saved 5 (binary 101) turns on toggles 0 and 2.
		int flags = SaveData.GetInt (SaveData.keyFreeBonusIsOn, 0);
		for (int i = 0; i < bonusToggles.Length; i++) {
			bonusToggles [i].isOn = ((flags >> i) & 1) == 1;
		}
	}

	void Update()
	{
		// Work is done only when the whole-second value changes. The countdown advances only while
		// the bonus button is hidden.
		int seconds = (int)bonusTime;
		if (!bonusButton.activeInHierarchy) {
			bonusTime -= Time.deltaTime;
		}
		if (seconds != (int)bonusTime) {
			// The int cast truncates, so the button appears once less than one second remains, and
			// the timer refills to the maximum.
			if ((int)bonusTime <= 0) {
				bonusTime = bonusTimeDefaltMax;
				SetFreeBonusActive(true);
			}
			SetFreeBonusTimeText ();
		}
	}

	private void SetFreeBonusActive(bool active)
	{
		bonusButton.SetActive(active);
		if (active) {
			SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndBonus);
		}
	}

	private void InitFreeBonusTime()
	{
		bonusTime = SaveData.GetFloat (SaveData.keyFreeBonusTime);
		// A saved 0 or exactly the maximum means the bonus was ready, or nothing was saved, so the
		// button shows with a full timer.
		if (bonusTime == 0 || bonusTime == bonusTimeDefaltMax) {
			bonusTime = bonusTimeDefaltMax;
			SetFreeBonusActive (true);
		} else {
			SetFreeBonusActive (false);
		}
		SetFreeBonusTimeText ();
	}

	private IEnumerator OnProcessDate(bool chargeTime = true)
	{
		InitFreeBonusTime ();
		// If the server time comes back empty, the disconnect window opens and the saved reference
		// date is left unchanged.
		yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitGetServerTime(string.Empty));
		string serverDate = Singleton<RiverServer>.Instance.GetJSONDataFromServer();
		if (string.IsNullOrEmpty (serverDate)) {
			UIManager.WindowOpen (UIManager.window_disconnect);
		} else {
			try 
			{
				// A missing or malformed saved date jumps to the catch block, which stores the
				// device's UTC time as the new reference without charging any time.
				DateTime oldDate = DateTime.ParseExact(SaveData.GetString(SaveData.keyFreeBonusPauseDate), dateFormat, null);
				DateTime newDate = DateTime.ParseExact(serverDate, dateFormat, null);
				TimeSpan timespan = newDate.Subtract(oldDate);
				RiverLogger.Log (TAG + "oldDate.ToString() = " + oldDate.ToString(dateFormat));
				RiverLogger.Log (TAG + "newDate.ToString() = " + newDate.ToString(dateFormat));
				RiverLogger.Log (TAG + "timespan = " + timespan.ToString ());
				// Elapsed time is charged only while a countdown is running; a bonus that is
				// already ready is left alone. A pause charges nothing: Update has counted it.
				if (chargeTime && !bonusButton.activeInHierarchy) {
					// A gap of four hours or more empties the timer. Otherwise whole seconds are
					// charged, so a 3 h 59 m gap removes 14340 s, floored at zero.
					if (timespan.Days > 0 || timespan.Hours > 3) {
						bonusTime = 0;
					} else {
						bonusTime -= (timespan.Hours * 3600 + timespan.Minutes * 60 + timespan.Seconds);
						RiverLogger.Log (TAG + "Charge Time = " + (timespan.Hours * 3600 + timespan.Minutes * 60 + timespan.Seconds) + " sec");
						if (bonusTime < 0) {
							bonusTime = 0;
						}
					}
				}
				// The server time becomes the reference for the next resume.
				SaveData.SetString (SaveData.keyFreeBonusPauseDate, newDate.ToString(dateFormat));
			} 
			catch 
			{
				SaveData.SetString (SaveData.keyFreeBonusPauseDate, DateTime.UtcNow.ToString(dateFormat));
			}
			SetFreeBonusTimeText ();
		}
	}

	public void RestartScene()
	{
		Application.LoadLevel("LoaderGame");
	}

	private void SetFreeBonusTimeText()
	{
		// Fractions are dropped, so 3725.6 s shows as 01:02:05. Each call also saves the current
		// value.
		TimeSpan timespan = TimeSpan.FromSeconds((int)bonusTime);
		txtBonusTime.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);
		SaveData.SetFloat (SaveData.keyFreeBonusTime, bonusTime);
	}

	private void OnApplicationPause(bool pauseStatus) 
	{
		// Unity calls this on both pause and resume, so the saved reference date is refreshed both
		// times, and only the resume charges the time away.
		StartCoroutine (OnProcessDate (!pauseStatus));
	}
}
