/*
 * Defines the seven coin packs sold in the store, as static values built once. Each pack pairs a
 * name, a description, an item id, a coin amount and the coin currency's id with a market purchase
 * under the same id and a price.
 */
namespace Soomla.Store.ShineAssets
{
    /// <summary>
    /// The coin packs sold in the store.
    /// </summary>
    public class ShineAssets
    {
        /// <summary>
        /// Every pack credits this currency id.
        /// </summary>
        public const string COIN_CURRENCY_ITEM_ID = "currency_coin";

        public static VirtualCurrencyPack COIN_EXTRA_PACK = new VirtualCurrencyPack(
            "Extra Pack", "10,000 coins", "coin_extra_pack", 10000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_extra_pack", 0.99));

        public static VirtualCurrencyPack COIN_BRONZE_PACK = new VirtualCurrencyPack(
            "Bronze Pack", "60,000 coins", "coin_bronze_pack", 60000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_bronze_pack", 4.99));

        public static VirtualCurrencyPack COIN_SILVER_PACK = new VirtualCurrencyPack(
            "Silver Pack", "130,000 coins", "coin_silver_pack", 130000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_silver_pack", 9.99));

        public static VirtualCurrencyPack COIN_GOLD_PACK = new VirtualCurrencyPack(
            "Gold Pack", "280,000 coins", "coin_gold_pack", 280000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_gold_pack", 19.99));

        public static VirtualCurrencyPack COIN_PLATINUM_PACK = new VirtualCurrencyPack(
            "Platinum Pack", "750,000 coins", "coin_platinum_pack", 750000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_platinum_pack", 49.99));

        public static VirtualCurrencyPack COIN_DIAMOND_PACK = new VirtualCurrencyPack(
            "Diamond Pack", "1,600,000 coins", "coin_diamond_pack", 1600000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_diamond_pack", 99.99));

        public static VirtualCurrencyPack COIN_ROYAL_PACK = new VirtualCurrencyPack(
            "Royal Pack", "3,500,000 coins", "coin_royal_pack", 3500000, COIN_CURRENCY_ITEM_ID, new PurchaseWithMarket("coin_royal_pack", 199.99));
    }
}
