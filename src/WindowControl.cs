/*
 * Opens and closes UI windows by firing the Open or Close trigger on their Animator and returns
 * how long the caller should wait. The durations are fixed per animator controller name rather
 * than read from the clips. Close does not deactivate the object, leaving that to the caller.
 * Loading spawns a loading overlay prefab.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WindowControl
{
    private static Dictionary<string, int> lq;

    private static string strOpen = "Open";
    private static string strClose = "Close";

    /// <summary>
    /// 애니메이션의 길이를 리턴한다.
    /// </summary>
    public static float Open(GameObject obj)
    {
        obj.SetActive(true);
        return GetAnimationLength(obj, strOpen);
    }

    /// <summary>
    /// 애니메이션의 길이를 리턴한다.
    /// </summary>
    public static float Close(GameObject obj)
    {
        return GetAnimationLength(obj, strClose);
    }

    /// <summary>
    /// animation clip 의 길이를 리턴한다.
    /// </summary>
    private static float GetAnimationLength(GameObject obj, string trigger)
    {
        // The object needs an Animator with a controller. The trigger fires before the duration is
        // chosen.
        Animator animator = obj.GetComponent<Animator>();
        animator.SetTrigger(trigger);

        // Matched by controller name, so renaming a controller asset falls through to the 2-second
        // default.
        switch (animator.runtimeAnimatorController.name)
        {
            case "Window_LTR":
                if (strOpen.Equals(trigger))
                    return 0.417f;
                else
                    return 0.5f;
            case "Window_UTD":
                if (strOpen.Equals(trigger))
                    return 2f;
                else
                    return 0.9f;
            default:
                return 2f;
        }
    }
    
    public static void MenuToggle(GameObject obj, GameObject background)
    {
    }

    public static GameObject Loading()
    {
        GameObject loadingObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/loading/Loading"));
        // Parented under the first object named Panel found in the scene, then centred on its
        // anchors.
        loadingObj.transform.SetParent(GameObject.Find("Panel").transform);
        RectTransform rectTransform = loadingObj.transform.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = Vector3.zero;
        return loadingObj;
    }
}
