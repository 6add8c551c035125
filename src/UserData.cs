using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class UserData : Singleton<UserData> {

	private const String TAG = "UserData";
	/// <summary>
	/// levelMount and levelOffset only feed the exp formula in ExpLevelUpDes.
	/// </summary>
	private const int levelMount = 2;
	private const int levelOffset = 4;

	// UserEconomy
	public string iD;
	public ObscuredLong cash;

	public ObscuredInt	level;
	public ObscuredLong exp;

	public ObscuredLong spincount;

	// Use this for initialization
	void Awake () {
	
	}
	
	public void SetUserData(string _iD, long _Cash, int _Level, long _Exp, long _Spincount)
	{
		iD = _iD;
		cash = _Cash;
		level = _Level;
		exp = _Exp;
		spincount = _Spincount;
	}

	//Added Cash and preturn final cash
	public long IncCash(long _cash)
	{
		//Line for UserEconomy protection
		cash = cash + _cash;
		// Cash never goes below zero, and the returned value is the clamped one.
		if(cash < 0)
		{
			cash = 0;
		}
		
		return cash;
	}
	
	private void IncLevel()
	{
		++level;
		RiverLogger.Log(TAG + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!\nlevel = " + level + "\n!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
	}
	
	public void IncSpinCount()
	{
		++spincount;
	}
	
	/////////////////////////////////////////////////////////////////////////
	//Increase exp and auto levelup return true when levelup
	public bool IncExp(long _exp)
	{
		exp = exp + _exp;
		long levelUpDest = 0;
		bool isLevelUp = false;
		
		// The loop allows one gain to cross several levels. Leftover exp carries into the new
		// level.
		do
		{
			levelUpDest = ExpLevelUpDes();
			
			if(exp >= levelUpDest)
			{
				//UserData Level up!!, and reset exp
				IncLevel();
				exp = exp - levelUpDest;
				levelUpDest = ExpLevelUpDes();
				isLevelUp = true;
			}
		}
		while(exp >= levelUpDest);
		return isLevelUp;
	}
	
	public long ExpLevelUpDes()
	{
		// m = level + 5, and the requirement is m × 2^m. Level 1 needs 6 × 64 = 384, and level 2
		// needs 7 × 128 = 896.
		int mount = (int)level + 1 + levelOffset;
		return (long)(mount * Mathf.Pow(levelMount, mount));
	}

	public Dictionary<string, string> GetUserDataPacking()
	{
		Dictionary<string, string> values = new Dictionary<string, string> ();
		// The id key is omitted while no id is set.
		if(iD != null) values.Add ("id", iD);
		values.Add ("cash", cash.ToString());
		values.Add ("level", level.ToString());
		values.Add ("exp", exp.ToString());
		values.Add ("spincount", spincount.ToString());
		return values;
	}

	
	/////  Parse json data from google id login info and set user info by imidiate function.. /////
	public bool ParseAuthData(string fromServer)
	{
		JSONNode json = JSONNode.Parse (fromServer);
		// Returns false only when parsing yields null. Absent fields default to an empty id, level
		// 1 and zero amounts, and a non-numeric cash, exp or spincount makes long.Parse throw.
		if(json == null)
			return false;
		
		string id = string.IsNullOrEmpty(json ["id"]) ? string.Empty : json ["id"].Value;
		long cash = string.IsNullOrEmpty (json ["cash"]) ? 0 : long.Parse (json ["cash"]);
		int level = string.IsNullOrEmpty (json ["level"]) ? 1 : json ["level"].AsInt;
		long exp = string.IsNullOrEmpty (json ["exp"]) ? 0 : long.Parse (json ["exp"]);
		long spincount = string.IsNullOrEmpty (json ["spincount"]) ? 0 : long.Parse (json ["spincount"]);
		
		//set user economy data mmeber
		Singleton<UserData>.Instance.SetUserData (id, cash, level, exp, spincount);
		//Debug Log
		RiverLogger.Log (TAG + "UserData = " + fromServer);
		//Save auth data
		SaveData.SetString (SaveData.keyUserInfo, fromServer);

		return true;
	}
	/////////////////////////////////////////////////////////////////////////
	///public getter func

	public int GetLevel()
	{
		return level;
	}
	
	public long GetCash()
	{
		return cash;
	}
	public string GetID()
	{
		return iD;
	}
	public long GetExp()
	{
		return exp;
	}
}// UserData class end
