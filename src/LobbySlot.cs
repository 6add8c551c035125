/*
 * Holds the bundle name, scene name, local flag and level for one lobby entry; StartGame logs the
 * bundle and scene names, then hands them and the local flag to MachineLoader to load the machine.
 */
using UnityEngine;

public class LobbySlot : MonoBehaviour{
	private const string TAG = "LobbySlot";
	
	private string strBundleName;
	private string strSceneName;
	
	private bool bLocal;
	
	private int level;
	
	public void StartGame()
	{
		RiverLogger.Log(TAG + "strBundleName = " + strBundleName);
		RiverLogger.Log(TAG + "strSceneName = " + strSceneName);
		MachineLoader.Instance.MachineLoad(strBundleName,strSceneName,bLocal);
	}

	public int Level { get{return level;} set{level = value;} }

	public string SceneName { get{return strSceneName;} set{strSceneName = value;} }
	public string BundleName { get{return strBundleName;} set{strBundleName = value;} }
	
	public bool Local { get{return bLocal;} set{bLocal = value;} }
}
