// Stand-in for the Soomla store billing service, for running the game here. Nothing is ever charged:
// a purchase answers cancelled on a later frame, unless a test called SoomlaStore.PayNextPurchaseForTest.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Soomla.Store
{
    public abstract class PurchaseType
    {
        public abstract string GetPrice();
    }

    public class MarketItem
    {
        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }

        public string ProductId { get; private set; }
        public double Price { get; private set; }
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }

        public MarketItem MarketItem { get; private set; }

        public override string GetPrice()
        {
            return MarketItem.Price.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    public class PurchasableVirtualItem
    {
        public PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
            PurchaseType = purchaseType;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ItemId { get; private set; }
        public PurchaseType PurchaseType { get; private set; }

        public void Buy(string payload)
        {
            bool pay = SoomlaStore.TakePayNext();
            Debug.Log("[Soomla] Buy " + ItemId + " payload=" + payload + (pay ? " (paid by test)" : " (unpaid)"));
            Engine.Later(() =>
            {
                if (pay)
                {
                    // The extra dictionary is always empty here, where Soomla fills it with store
                    // details of the order. This stub also neither adds a currency pack's amount
                    // to any balance nor raises Soomla's item-purchased event after a paid
                    // purchase.
                    StoreEvents.RaiseMarketPurchase(this, payload, new Dictionary<string, string>());
                }
                else
                {
                    StoreEvents.RaiseMarketPurchaseCancelled(this);
                }
            });
        }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }

        public int CurrencyAmount { get; private set; }
        public string CurrencyItemId { get; private set; }
    }

    public static class StoreEvents
    {
        public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;

        internal static void RaiseMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
            Action<PurchasableVirtualItem, string, Dictionary<string, string>> handler = OnMarketPurchase;
            if (handler != null)
            {
                handler(item, payload, extra);
            }
        }

        internal static void RaiseMarketPurchaseCancelled(PurchasableVirtualItem item)
        {
            Action<PurchasableVirtualItem> handler = OnMarketPurchaseCancelled;
            if (handler != null)
            {
                handler(item);
            }
        }
    }

    public static class SoomlaStore
    {
        static bool payNext;

        // For tests only: the next Buy is paid (raises OnMarketPurchase) instead of cancelled. Used once.
        public static void PayNextPurchaseForTest()
        {
            Debug.Log("[Soomla] PayNextPurchaseForTest");
            payNext = true;
        }

        internal static bool TakePayNext()
        {
            bool pay = payNext;
            payNext = false;
            return pay;
        }
    }
}
