/*
 * Handles a touch on a lobby event button according to its Type. "store" closes the event window
 * if it is open and then opens the store. "inads" opens Data as a URL. "buypack" passes the button
 * to BuyItem. Every touch logs an analytics event with the type and the object's name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LobbyEvent : MonoBehaviour
{

    string type;

    public string Type
    {
        get { return type; }
        set { type = value; }
    }
    string data;

    public string Data
    {
        get { return data; }
        set { data = value; }
    }


    // Use this for initialization
    void Start()
    {

    }

    public void TouchButton()
    {
        if ("store".Equals(type))
        {
            if (UIManager.Instance.window_event.activeInHierarchy)
            {
                UIManager.Instance.window_event.SetActive(false);
            }
            UIManager.Instance.WindowOpenStore();
        }
        else if ("inads".Equals(type))
        {
            Application.OpenURL(data);
        }
        else if ("buypack".Equals(type))
        {
            // The pack id reaches BuyItem as the object's name, and the analytics call below
            // records that same name.
            gameObject.name = data;
            UIManager.Instance.BuyItem(gameObject);
        }
        GoogleAnalyticsV4.getInstance().LogEvent("event", type, gameObject.name, 0);

    }

}
