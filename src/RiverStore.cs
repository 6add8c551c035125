using System;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;

public enum PurchaseResult
{
    None,
    Complete,
    Cancelled
}

/// <summary>
/// Buys coin packs through the market and keeps the answer for the caller to read.
/// </summary>
public class RiverStore : Singleton<RiverStore>
{
    private const string TAG = "RiverStore::";

    private PurchaseResult state = PurchaseResult.None;

    public void SetState(PurchaseResult result)
    {
        state = result;
    }

    public PurchaseResult GetState()
    {
        return state;
    }

    //Buy the pack on the market and wait until the market answers
    public IEnumerator WaitForMarketPurchase(VirtualCurrencyPack virtualpack)
    {
        Action<PurchasableVirtualItem, string, Dictionary<string, string>> onPurchase = (item, payload, extra) => SetState(PurchaseResult.Complete);
        Action<PurchasableVirtualItem> onCancelled = item => SetState(PurchaseResult.Cancelled);
        StoreEvents.OnMarketPurchase += onPurchase;
        StoreEvents.OnMarketPurchaseCancelled += onCancelled;

        SetState(PurchaseResult.None);
        RiverLogger.Log(TAG + "WaitForMarketPurchase = " + virtualpack.ItemId);
        virtualpack.Buy(string.Empty);

        while (state == PurchaseResult.None)
        {
            yield return null;
        }

        StoreEvents.OnMarketPurchase -= onPurchase;
        StoreEvents.OnMarketPurchaseCancelled -= onCancelled;
        RiverLogger.Log(TAG + "WaitForMarketPurchase result = " + state);
    }
}
