/*
 * Drives the slot screen's top bar, its spin panels and its popup windows. Setters write formatted
 * numbers into text fields, many by tweening with DOTween. Cash and exp changes go through
 * UserData first and are then animated, and nonzero cash changes are reported to RiverServer. The
 * one-argument WindowOpen shows a blocking background, plays a sound and records the window as
 * current, so Escape can close it. WindowClose clears that record and hides the window after its
 * close animation. The store labels and purchase credit add the bonus percent from the saved lobby
 * JSON to the Soomla pack amounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using SimpleJSON;
using Soomla.Store;
using Soomla.Store.ShineAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
	private const String TAG = "UIManager::";
	/// <summary>
	/// Chooses whether SetWin writes the normal or the free-spin win label.
	/// </summary>
	private UIMode currentMode;

	/// <summary>
	/// Assigned in Awake. Being static, it points at whichever instance woke last.
	/// </summary>
	public static UIManager Instance;

	//UI object
	public GameObject NormalSpinUI;
	public GameObject FreeSpinUI;
	
	public TextMeshProUGUI txtUserCash;
	public TextMeshProUGUI txtLevelPercent;
	public Text txtLevel;
	
	public TextMeshProUGUI txtNTotalBet;
	public TextMeshProUGUI txtNWin;
	public TextMeshProUGUI txtNBet;
	public TextMeshProUGUI txtNLines;
	
	public TextMeshProUGUI txtFTotalBet;
	public TextMeshProUGUI txtFSpins;
	public TextMeshProUGUI txtFWin;
	public TextMeshProUGUI txtFTotalWin;
	
	public Slider sliderExpGauge;
	public TextMeshProUGUI txtBonus;
	public float timeGuageUp;

	public TextMeshProUGUI txtGetFreeSpins;
	public TextMeshProUGUI txtWonCash;
	public TextMeshProUGUI txtBigWinCash;
	public TextMeshProUGUI txtLevelUpNum;
	public TextMeshProUGUI txtYouGotNum;
	public TextMeshProUGUI txtMaxBet;
	public TextMeshProUGUI txtMaxBetDes;
	public TextMeshProUGUI txtLevelupMessage;
	public Image imgUnlockSlot;

	public GameObject window_freespinget;
	public GameObject window_wontotal;
	public GameObject window_levelup;
	public GameObject window_disconnect;
	public GameObject window_bigwin;
	public GameObject window_store;
	public GameObject window_gifts;
	public GameObject window_dailyspinresult;
	public GameObject window_roulette;
	public GameObject window_event;
	public GameObject window_exit;
	public GameObject window_loading;

	/// <summary>
	/// Background blocker, shown when a window opens and hidden only after a close animation ends.
	/// </summary>
	public GameObject objBGforDisable;

	public GameObject window_gifts_rateus;
	public GameObject window_gifts_videowatch;
	public GameObject window_gifts_facebook;
	
	public TextMeshProUGUI txtDailyspinresult;

	public Sprite spriteLevelup;
	
	//Manange window popup Queue
	private GameObject objCurrentWindow;

	public void SetDailySpinResult(int value)
	{
		// "N0" inserts the culture's group separators, so 12345 shows as 12,345 under an English
		// culture.
		txtDailyspinresult.text = value.ToString ("N0");
	}
	
	public void SetFreeBonusEarn(int value, float timeNumberCount = 0.5f)
	{
		// Negative values are clamped to 0, so the tween never counts into negatives.
		if(value < 0)
			value = 0;
		// Counts up from 0 on every call, not from the value already shown.
		DOTween.To( ()=>0, x=> txtBonus.text = "$" + x.ToString("N0"), value, timeNumberCount);
	}
	
	void Awake()
	{
		Instance = this;
	}
	// Update is called once per frame
	void Update () {
		// Escape closes the recorded current window. With none recorded, it opens the exit dialog
		// if one is assigned.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(objCurrentWindow != null)
			{
				WindowClose(objCurrentWindow);
			}
			else
			{
				if(window_exit != null)
					WindowOpen(window_exit);
			}
		}
	}
	
	
	public void TopUIInfoInit()
	{
		// Adding 0 redraws the current cash without sending a server report. AddExp(0) likewise
		// refreshes the gauge.
		AddUserCash("default", 0);
		SetLevel(Singleton<UserData>.Instance.GetLevel());
		AddExp(0);
	}
	
	public void SetUIMode(UIMode _mode)
	{
		if(_mode == UIMode.NORMAL)
		{
			NormalSpinUI.SetActive(true);
			FreeSpinUI.SetActive(false);
		}
		else
		{
			NormalSpinUI.SetActive(false);
			FreeSpinUI.SetActive(true);
		}
		
		currentMode = _mode;
	}
	
	public UIMode GetUIMode()
	{
		return currentMode;
	}
	
	public void SetBet(int value)
	{
		txtNBet.text = value.ToString("N0");
	}
	
	public void SetWin(int value, float timeNumberCount = 0.5f)
	{
		if(value < 0)
			value = 0;
		
		// The win tween targets the label of the active mode and starts from 0.
		if(currentMode == UIMode.NORMAL)
			DOTween.To( ()=>0, x=> txtNWin.text = x.ToString("N0"), value, timeNumberCount);
		else
			DOTween.To( ()=>0, x=> txtFWin.text = x.ToString("N0"), value, timeNumberCount);
	}

	public void AddUserCash(string action, int addValue, string data = "" , float time = 0.5f)
	{
		//change user cash by imidiate function return...
		long startValue = Singleton<UserData>.Instance.GetCash();
		// IncCash returns the total clamped at zero. For example, cash 500 plus -800 gives 0, so
		// the label tweens 500→0, yet the report below still carries -800.
		long changeValue = Singleton<UserData>.Instance.IncCash(addValue);
		//Dotween draw from startValue to changeValue
		DOTween.To( ()=>startValue, x=> { txtUserCash.text = x.ToString("N0"); startValue = x; }, changeValue, time);

		//Send user economy data to server each action...
		if(addValue != 0)
		{
			// Only nonzero changes are reported. The report sends the action label, the delta, the
			// extra data and a snapshot of all user fields.
			Singleton<RiverServer>.Instance.SendUserData(action, addValue, data, Singleton<UserData>.Instance.GetUserDataPacking());
		}
	}
	
	public void SetLines(int value)
	{
		txtNLines.text = value.ToString();
	}
	
	public void SetTotalBet(int value)
	{
		txtNTotalBet.text = value.ToString("N0");
	}
	
	public void SetFreeSpins(int spinCount, int maxSpin)
	{
		if(spinCount < 0)
			spinCount = 0;
		// Shows used over total, e.g. "3/10".
		txtFSpins.text = spinCount + "/" + maxSpin;
	}
	
	public void SetFreeTotalWin(int fromvalue, int value, float timeNumberCount = 0.5f)
	{
		// Starts from the caller's value, so the running free-spin total continues instead of
		// restarting at 0.
		DOTween.To( ()=>fromvalue, x=> txtFTotalWin.text = x.ToString("N0"), value, timeNumberCount);
	}
	
	public void SetFreeTotalBet(int value)
	{
		txtFTotalBet.text = value.ToString("N0");
	}
	
	public void SetFreeWin(int value)
	{
		txtFWin.text = value.ToString("N0");
	}
	
	public void SetLevel(int level)
	{
		txtLevel.text = level.ToString();
		// The gauge maximum is the exp needed to leave this level. At level 1 that is (1+5)·2^6 =
		// 384.
		sliderExpGauge.maxValue = Singleton<UserData>.Instance.ExpLevelUpDes();
	}
	
	public bool AddExp(int addValue, float timeNumberCount=0.5f)
	{
		// IncExp can pass several levels in one call, subtracting each threshold, so leftover exp
		// carries into the new level.
		bool levelup = Singleton<UserData>.Instance.IncExp(addValue);
		
		// The label tween ignores its own value and recomputes the percent from the slider at each
		// step, so it follows the DOValue slider animation toward the carried-over exp.
		if(levelup)
			SetLevel(Singleton<UserData>.Instance.GetLevel());
		
		//Change number textmeshpro using dotween
		DOTween.To( ()=>sliderExpGauge.value, x=> txtLevelPercent.text = (sliderExpGauge.value/sliderExpGauge.maxValue).ToString("P0"), sliderExpGauge.value + addValue, timeNumberCount);
		
		//Change user level exp slider using dotween
		sliderExpGauge.DOValue(Singleton<UserData>.Instance.GetExp(), timeNumberCount);
		
		return levelup;
	}
	
	
	//SNS and social function
	private void LogCallback(IResult response)
	{
		RiverLogger.Log(response.ToString());
	}
	
	//UI Window function :: Open, Close
	public void WindowOpen(GameObject obj)
	{
		// The background goes up before the private overload plays the sound and runs the open
		// animation.
		objBGforDisable.SetActive(true);
		WindowOpen(obj, string.Empty);
	}

	public void WindowOpen(GameObject obj, Dictionary<string, int> values)
	{
		objBGforDisable.SetActive(true);
		// Shown directly. Unlike the one-argument overload, it runs no WindowControl.Open and does
		// not record the window as current.
		obj.SetActive(true);
		if(obj.Equals (window_freespinget))
		{
			// Each window needs its own keys: "freespins"; "totalwin"; "level",
			// "levelupbonusmagni" and "maxbet"; or "totalwin" and "showtime". A missing key throws
			// KeyNotFoundException.
			txtGetFreeSpins.text = values["freespins"].ToString();
		}
		else if(obj.Equals(window_wontotal))
		{
			txtWonCash.text = "$" + values["totalwin"].ToString("N0");
		}
		else if(obj.Equals(window_levelup))
		{
			int level = values["level"];
			int leveluppoint = values["levelupbonusmagni"];
		
			txtLevelUpNum.text = level.ToString();
			// The reward is the level times the bonus factor, e.g. level 7 with factor 100 shows
			// 700.
			txtYouGotNum.text = (level * leveluppoint).ToString ();
		
			// A maxbet of 0 hides both the max-bet value and its description.
			txtMaxBetDes.gameObject.SetActive (values["maxbet"] != 0);
			txtMaxBet.gameObject.SetActive (values["maxbet"] != 0);
			if(values["maxbet"] != 0)
				txtMaxBet.text = values["maxbet"].ToString("N0");
			
			string unlockSlotName = GetUnlockSlotName(level);

			if(!string.IsNullOrEmpty(unlockSlotName))
			{
				// The unlocked slot's thumbnail is loaded asynchronously from that scene's folder
				// under /Lobby.
				string url = "/Lobby/" + unlockSlotName + "/small.png";
				StartCoroutine (FileLoader.OnLoadImage(imgUnlockSlot, url, false));
				txtLevelupMessage.text = "UNLOCKED!";
			}
			else
			{
				txtLevelupMessage.text = string.Empty;
				// If no slot unlocks at this level, the message is cleared and the generic
				// level-up sprite is shown.
				imgUnlockSlot.sprite = spriteLevelup;
			}
		}
		else if(obj.Equals(window_bigwin))
		{
			// The int "showtime" becomes the tween's duration in seconds.
			DOTween.To(()=>0, x => txtBigWinCash.text = "$" + x.ToString("N0"), values["totalwin"], values["showtime"]);
		}

		PlayWindowSound(obj);
	}

	private string GetUnlockSlotName(int level)
	{
		// Reads the lobby JSON saved under keyLobbyData. Without it, no slot counts as unlocked.
		string jsonData = SaveData.GetString(SaveData.keyLobbyData);
		if(string.IsNullOrEmpty(jsonData))
		{
			RiverLogger.Log(TAG + "jsonData file is not exist..");
			return string.Empty;
		}

		JSONNode json = JSONNode.Parse(jsonData);

		int slotLevel = 0;
		JSONArray normalArray = json["normal"].AsArray;
		// The early break relies on "normal" being sorted by ascending level. With levels 1, 5,
		// 10: level 5 returns the second scene name, and level 6 stops at 10 and returns empty.
		for(int i = 0; i < normalArray.Count; i++)
		{
			slotLevel = normalArray[i]["level"].AsInt;
			if(slotLevel > level)
				break;
			if(level == slotLevel)
			{
				RiverLogger.Log(TAG + "GetUnlockSlotName = " + (string)normalArray[i]["sceneName"]);
				return normalArray[i]["sceneName"];
			}
		}
		return string.Empty;
	}

	private void WindowOpen(GameObject obj, string arg)
	{
		PlayWindowSound(obj);
		StartCoroutine(this.OnWindowOpen(obj, arg));
	}

	private void PlayWindowSound(GameObject obj)
	{
			
		// The store plays two coin sounds, the daily-spin result window plays none, and every
		// other window plays the touch sound.
		if(obj.Equals (window_store))
		{
			SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndCoinDrop);
			SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndCoinCounter);
		}
		else
		{
			// Windows opend by GetDailySpin button.. don't play sample
			if(!obj.Equals(window_dailyspinresult))
				SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndUITouch);
		}
	}
	
	IEnumerator OnWindowOpen(GameObject obj, string arg = null)
	{
		// Recorded before the open animation, so Escape can close the window while it is still
		// opening.
		objCurrentWindow = obj;
		// WindowControl.Open returns the animation length, which is waited out here.
		yield return new WaitForSeconds(WindowControl.Open(obj));
	}
	
	public void WindowClose(GameObject obj)
	{
		WindowClose (obj, string.Empty);
	}

	private void WindowClose(GameObject obj, string arg)
	{
		StartCoroutine (this.OnWindowClose (obj, arg));
	}
	
	
	IEnumerator OnWindowClose(GameObject obj, string arg)
	{
		// Cleared at once, so during the close animation Escape no longer targets this window.
		objCurrentWindow = null;
		yield return new WaitForSeconds(WindowControl.Close(obj));
		// The background and the window are deactivated only after the close duration.
		objBGforDisable.SetActive(false);
		obj.SetActive(false);
	}

	public void WindowOpenStore()
	{
		WindowOpen(window_store);
		//Setting store data
		JSONNode storedata = JSONNode.Parse(SaveData.GetString(SaveData.keyLobbyData));
		int storemagni = storedata["gameinfo"]["storemagni"].AsInt;

		// The children of store_items are matched to packs by object name. Children with no
		// matching pack keep their labels unchanged.
		Transform storeItems = window_store.transform.FindChild("store_items");
		Transform[] items = new Transform[storeItems.childCount];
		for(int i = 0; i < items.Length; i++)
		{
			items[i] = storeItems.GetChild(i);
		}

		VirtualCurrencyPack virtualpack;
		for(int i = 0; i < items.Length; i++)
		{
			virtualpack = GetCurrencyPack(items[i].name);
			if(virtualpack == null)
				continue;

			items[i].FindChild ("txtCoins").GetComponent<Text>().text = virtualpack.CurrencyAmount.ToString("N0")  + "+";
			items[i].FindChild ("txtBonusPercent").GetComponent<Text>().text = storemagni + "%";
			// Total is the amount plus the bonus, in integer math: 1000 at 20% gives 1200, and 999
			// at 15% gives 999+149 = 1148, because 14985/100 truncates.
			items[i].FindChild ("txtTotalCoins").GetComponent<Text>().text = ((virtualpack.CurrencyAmount) + (virtualpack.CurrencyAmount * storemagni / 100)).ToString("N0");
			items[i].FindChild ("txtCash").GetComponent<TextMeshProUGUI>().text = "$" + virtualpack.PurchaseType.GetPrice();

		}
	}
	
	//Quit Application func
	public void ApplicationExit()
	{
		Application.Quit();
	}
	
	//Reload scene
	public void ReLoadScene()
	{
		// Reloads the current scene asynchronously.
		Application.LoadLevelAsync( Application.loadedLevelName );
	}
	
	public void LoadLobbyScene()
	{
		Application.LoadLevelAsync( "lobby" );
	}

	VirtualCurrencyPack GetCurrencyPack(string name)
	{
		VirtualCurrencyPack vcp = null;
		// Matching is by substring, in the order listed, and the first match wins. A name with no
		// listed word gives null.
		if(name.Contains("extra"))
		{
			vcp = ShineAssets.COIN_EXTRA_PACK;
		}
		else if(name.Contains("bronze"))
		{
			vcp = ShineAssets.COIN_BRONZE_PACK;
		}
		else if(name.Contains("silver"))
		{
			vcp = ShineAssets.COIN_SILVER_PACK;
		}
		else if(name.Contains("gold"))
		{
			vcp = ShineAssets.COIN_GOLD_PACK;
		}
		else if(name.Contains("plantinum"))
		{
			vcp = ShineAssets.COIN_PLATINUM_PACK;
		}
		else if(name.Contains("diamond"))
		{
			vcp = ShineAssets.COIN_DIAMOND_PACK;
		}
		else if(name.Contains("royal"))
		{
			vcp = ShineAssets.COIN_ROYAL_PACK;
		}
		else
		{
			return null;
		} 

		return vcp;
	}

	//In App Billing for coin purschase..
	public void BuyItem(GameObject obj)
	{
		// The state is reset before buying, so the check after the market coroutine reflects this
		// purchase only.
		RiverStore.Instance.SetState (PurchaseResult.None);
		VirtualCurrencyPack virtualpack = GetCurrencyPack(obj.name);
		if(virtualpack == null)
			return;
		StartCoroutine(WaitForPurchase(virtualpack));
		// Logged when the item is touched, before the purchase finishes.
		GoogleAnalyticsV4.getInstance().LogEvent("coin_store", "touched", virtualpack.ItemId, virtualpack.CurrencyAmount);
	}
	
	IEnumerator WaitForPurchase(VirtualCurrencyPack virtualpack)
	{
		// The loading overlay covers the whole market flow and is hidden afterward, whatever the
		// result.
		window_loading.SetActive(true);
		yield return StartCoroutine (RiverStore.Instance.WaitForMarketPurchase(virtualpack));
		
		if(RiverStore.Instance.GetState() == PurchaseResult.Complete)
		{
			if(window_store != null)
				WindowClose(window_store);
			if(window_event != null)
				WindowClose(window_event);
			
			int amountAdded = virtualpack.CurrencyAmount;
			
			JSONNode json = JSONNode.Parse(SaveData.GetString(SaveData.keyLobbyData));
			int magni =  json["gameinfo"]["storemagni"].AsInt;
			// Uses the same truncating bonus formula as the store labels, so the credit matches
			// the displayed total.
			amountAdded += (amountAdded * magni / 100);
			
			// Credits the coins under action "iap" with the pack name as data, tweening over 5
			// seconds. AddUserCash also reports the change to the server.
			AddUserCash("iap", amountAdded,  virtualpack.Name, 5f);
			
			
			SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndCoinDrop);
			
			
			//Set GoogleAnalytics
			PurchaseWithMarket pwm = (PurchaseWithMarket)virtualpack.PurchaseType;
			RiverLogger.Log(TAG + "pwm.GetPrice() = " + pwm.GetPrice());
			// Records the transaction in analytics with the market item's price in USD, and zero
			// tax and shipping.
			GoogleAnalyticsV4.getInstance().LogTransaction(virtualpack.ItemId, "Store/" + Application.loadedLevelName, pwm.MarketItem.Price , 0, 0, "USD");
		}
		window_loading.SetActive(false);
	}
	
	
	public enum UIMode
	{
		NORMAL,
		FREE,
	}
}
