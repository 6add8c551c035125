/*
 * Exercises the lobby end to end through the Play helpers. Each test starts a new game with
 * Play.ToLobby or Play.Start and drives it with Play.Do command strings. It advances game time
 * with Engine.Run or Play.Until, then reads the outcome back from scene objects, UserData cash and
 * SaveData keys. Every test starts from 100,000 cash at level 1. The bonus tests rely on
 * keyFreeBonusIsOn acting as a set of bits: 1 after the first claim, 3 after the second, and 31
 * makes the next press open the roulette. They also rely on keyFreeBonusPauseDate holding the
 * pause time.
 */
using System;
using System.Globalization;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The lobby as configure.json fills it: bonus, roulette, pages, notices, store, machines.</summary>
public class LobbyTests
{
    /// <summary>
    /// Reads the live balance on each access, so asserts made after a frame run see credits that
    /// land when windows close or timers fire.
    /// </summary>
    static long Cash
    {
        get { return UserData.Instance.GetCash(); }
    }

    [Fact]
    public void LobbyFillsNoticesMachinesPagesLocksBadgesEventAndTopBar()
    {
        Play.ToLobby();
        // The two notices carry different actions: the first has a store type and the second
        // carries its target in Data. The click test further down relies on both.
        Assert.Equal("store", Play.Get<LobbyEvent>("notice1").Type);
        Assert.Equal("https://ads.example/offer", Play.Get<LobbyEvent>("notice2").Data);
        Assert.Equal("machine/goldrush", Play.Get<LobbySlot>("feature1").BundleName);
        // Only the first featured machine is marked new, so the badge follows per-machine data.
        Assert.True(Play.Active("feature1/boxnew"));
        Assert.False(Play.Active("feature2/boxnew"));

        // Three pages are built, and the second copy of the page prefab holds just two slots, so
        // the last pages need not be full.
        Assert.Equal(3, Play.Object("contents").transform.childCount);
        Assert.Equal(2, Play.Object("page_normal(Clone)#2").transform.childCount);
        Assert.True(Play.Active("page_normal(Clone)/slot3/boxnew"));
        Assert.False(Play.Active("page_normal(Clone)/slot1/imgLock"));
        // Slot 6 needs level 5 while the new player is level 1, so it shows the lock, refuses
        // clicks and prints the required level.
        Assert.True(Play.Active("page_normal(Clone)/slot6/imgLock"));
        Assert.False(Play.Get<Button>("page_normal(Clone)/slot6").interactable);
        Assert.Equal("LEVEL 5", Play.Text("page_normal(Clone)/slot6/imgLock/txtLevel"));
        // A slot may come through with no scene to load; feature1, opened in the machine tests,
        // loads goldrush.
        Assert.Null(Play.Get<LobbySlot>("page_normal(Clone)#2/slot2").SceneName);

        Assert.True(Play.Active("window_event"));
        Assert.Equal("buypack", Play.Get<LobbyEvent>("window_event/script").Type);
        Assert.Equal("100,000", Play.Text("txtUserCash"));
        Assert.Equal("1", Play.Text("txtLevel"));
        Assert.False(Play.Active("panel_loading"));
    }

    [Fact]
    public void FreeBonusPaysBaseTimesPositionSavesFlagsRemindsAndCountsDown()
    {
        Play.ToLobby();
        // Counts the notifications already scheduled, so Skip and Single isolate the one added by
        // this claim; two new ones would fail Single.
        int scheduled = UTNotifications.Manager.Instance.Scheduled.Count;
        Play.Do("bntBonus OnPointerClick");
        // First claim: 100,000 + 1,000 × position 1 = 101,000, with flag bit 1 set.
        Assert.Equal(101000, Cash);
        Assert.True(Play.Get<Toggle>("bonus1").isOn);
        Assert.Equal(1, SaveData.GetInt(SaveData.keyFreeBonusIsOn));
        Assert.Equal(600, UTNotifications.Manager.Instance.Scheduled.Skip(scheduled).Single().TriggerInSeconds);
        Assert.False(Play.Active("bntBonus"));

        // After 5 s of the 600 s wait the timer reads 9:55, hence the 00:09:5 prefix.
        Engine.Run(5f);
        Assert.StartsWith("00:09:5", Play.Text("txtBonusTime"));
        // 5 + 596 = 601 s passes the 600 s wait, so the button comes back.
        Engine.Run(596f);
        Assert.True(Play.Active("bntBonus"));
        Play.Do("bntBonus OnPointerClick");
        // Second claim pays 1,000 × 2 = 2,000, giving 103,000, and adds the second bit: 1 | 2 = 3.
        Assert.Equal(103000, Cash);
        Assert.Equal(3, SaveData.GetInt(SaveData.keyFreeBonusIsOn));
    }

    [Theory]
    [InlineData(123, "00:07:5")]
    [InlineData(5 * 3600, null)]
    [InlineData(-1, "00:09:5")]
    public void TimeAwayIsChargedToTheBonusTimerOnResume(int secondsAway, string timer)
    {
        DateTime now = new DateTime(2026, 12, 13, 12, 0, 0);
        Play.ToLobby();
        // A fixed server clock makes both the planted pause date and the away time exact.
        Play.Server.Clock = () => now;
        Play.Do("bntBonus OnPointerClick");
        string away = secondsAway < 0 ? string.Empty : now.AddSeconds(-secondsAway).ToString("yyyy-MM-dd HH:mm:ss");
        SaveData.SetString(SaveData.keyFreeBonusPauseDate, away);

        // Resume charges the clock minus the pause date to the timer. With 123 s away: 600 − 123 =
        // 477 s = 7:57, and less the 1.5 s run that is 7:55. Five hours exceed 600 s, so the bonus
        // is ready. An empty date charges nothing, leaving 9:58.
        Play.Do("resume");
        Engine.Run(1.5f);
        if (timer == null)
        {
            Assert.True(Play.Active("bntBonus"));
        }
        else
        {
            Assert.StartsWith(timer, Play.Text("txtBonusTime"));
        }
        // Whatever was stored before, resume leaves a pause date in the format the code parses
        // back.
        Assert.True(DateTime.TryParseExact(SaveData.GetString(SaveData.keyFreeBonusPauseDate), "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out _));
    }

    [Fact]
    public void TimePlayedBeforeAPauseIsNotChargedAgainOnResume()
    {
        Play.ToLobby();
        Play.Do("bntBonus OnPointerClick");
        Engine.Run(100f);
        SaveData.SetString(SaveData.keyFreeBonusPauseDate, DateTime.UtcNow.AddSeconds(-100).ToString("yyyy-MM-dd HH:mm:ss"));
        // Pause records its own time over the planted date 100 s back, so only the 115 s clock
        // jump is charged: 600 − 100 − 115 = 385 s = 6:25, which is 6:23 after 1.5 s. Charging the
        // planted date too would show 4:4x.
        Play.Do("pause");
        Play.Server.Clock = () => DateTime.UtcNow.AddSeconds(115);
        Play.Do("resume");
        Engine.Run(1.5f);
        Assert.StartsWith("00:06:2", Play.Text("txtBonusTime"));
    }

    [Fact]
    public void RouletteOnceEveryBonusIsClaimedCreditsTheSectorWhenTheResultCloses()
    {
        Play.Start();
        // 31 sets five bits, every free bonus claimed, so the press opens the roulette instead of
        // paying. The flag is written before the lobby loads.
        SaveData.SetInt(SaveData.keyFreeBonusIsOn, 31);
        Play.Do("GameLoader FBLoginLater");
        Engine.Run(2f);
        Play.Do("bntBonus OnPointerClick");
        Assert.True(Play.Active("window_roulette"));
        Assert.Equal(100000, Cash);

        Play.Do("bntSpin OnPointerClick");
        Rigidbody2D wheel = Play.Get<Rigidbody2D>("wheel");
        Assert.NotEqual(0, wheel.angularVelocity);
        Play.Until(() => Play.Active("window_dailyspinresult"), 60f);
        // Adding 360 after the first modulo makes a negative angle positive. For example, −30
        // becomes 330, which is sector 330 / 45 = 7 of the eight 45° sectors.
        float rotation = wheel.rotation % 360 + 360;
        int bonus = int.Parse(Play.Text("sector" + (int)(rotation % 360 / 45)));
        Assert.Equal(bonus.ToString("N0"), Play.Text("txtDailyspinresult"));
        // The result window only shows the amount; nothing is paid and the fifth toggle stays off
        // until it closes.
        Assert.False(Play.Get<Toggle>("bonus5").isOn);
        Assert.Equal(100000, Cash);

        Play.Do("UIManager WindowClose window_dailyspinresult");
        Engine.Run(1f);
        Assert.Equal(100000 + bonus, Cash);
        // Closing the result credits the sector and clears every claim bit, restarting the bonus
        // cycle.
        Assert.Equal(0, SaveData.GetInt(SaveData.keyFreeBonusIsOn));
    }

    [Fact]
    public void PagesMoveByButtonsSwipeAndAutoScrollWithTheirBullets()
    {
        Play.ToLobby();
        HorizontalScrollSnap snap = Play.Get<HorizontalScrollSnap>("slotscroll");
        Assert.Equal(0, snap.CurrentScreen());
        Assert.False(Play.Active("bntPrev"));

        Play.Do("bntNext OnPointerClick");
        Engine.Run(1f);
        Assert.Equal(1, snap.CurrentScreen());
        Assert.True(Play.Get<Toggle>("bullet2").isOn);
        Assert.True(Play.Active("bntPrev"));

        Play.Do("drag slotscroll -400");
        Engine.Run(1f);
        Assert.Equal(2, snap.CurrentScreen());
        Assert.False(Play.Active("bntNext"));

        // A 50-unit drag back from the last page is too short to change the page.
        Play.Do("drag slotscroll 50");
        Engine.Run(1f);
        Assert.Equal(2, snap.CurrentScreen());

        // With no input for 4 s the pager moves on by itself; from the last page it wraps to page
        // 0 and the first bullet.
        Engine.Run(4f);
        Assert.Equal(0, snap.CurrentScreen());
        Assert.True(Play.Get<Toggle>("bullet1").isOn);
    }

    [Fact]
    public void NoticesAndTheEventOpenTheStoreAnAdLinkOrBuyAPack()
    {
        Play.ToLobby();
        // Mark is the current log length, so LogSince returns only what these clicks write.
        int mark = Play.Mark;
        Play.Do("notice2 OnPointerClick");
        Assert.Contains("Application.OpenURL: https://ads.example/offer", Play.LogSince(mark));

        // The event's buy-pack action starts a purchase that is never paid, so cash stays put, no
        // loading window remains and the event window stays open.
        Play.Do("script OnPointerClick");
        Engine.Run(0.5f);
        Assert.Contains("[Soomla] Buy coin_gold_pack", Play.LogSince(mark));
        Assert.False(Play.Active("window_loading"));
        Assert.True(Play.Active("window_event"));
        Assert.Equal(100000, Cash);

        // The store notice replaces the open event window with the store.
        Play.Do("notice1 OnPointerClick");
        Assert.True(Play.Active("window_store"));
        Assert.False(Play.Active("window_event"));
    }

    [Fact]
    public void StoreShowsPacksWithBonusAndAPaidPurchaseCreditsCoinsPlusBonus()
    {
        Play.ToLobby();
        Play.Do("UIManager WindowOpenStore");
        Assert.Equal("280,000+", Play.Text("item_gold/txtCoins"));
        Assert.Equal("20%", Play.Text("item_gold/txtBonusPercent"));
        // 280,000 plus 20% is 336,000; the 20 matches storemagni in the lobby data checked in
        // StartTests.
        Assert.Equal("336,000", Play.Text("item_gold/txtTotalCoins"));
        Assert.Equal("$19.99", Play.Text("item_gold/txtCash"));

        // Only the next purchase is paid. After a frame run it credits the total and closes the
        // store.
        SoomlaStore.PayNextPurchaseForTest();
        Play.Do("UIManager BuyItem item_gold");
        Engine.Run(1f);
        Assert.Equal(100000 + 336000, Cash);
        Assert.False(Play.Active("window_store"));
        // The purchase is reported as the latest analytics hit, tagged with the product id.
        Assert.Contains("transaction id=coin_gold_pack", GoogleAnalyticsV4.getInstance().Hits.Last());
    }

    [Fact]
    public void OpeningAMachineShowsItsLoadingGetsItsInfoAndLoadsItsScene()
    {
        Play.ToLobby();
        Play.Do("feature1 OnPointerClick");
        // The loading window opens on the click, before the machine scene finishes loading over
        // the next 2 s.
        Assert.True(Play.Active("window_loadingMachine"));
        Engine.Run(2f);
        Assert.Equal("goldrush", Application.loadedLevelName);
        // The machine info fetched from the server is saved as the pay table, and the machine UI
        // shows its 9 lines.
        Assert.Contains("payindex", SaveData.GetString(SaveData.keyMachinePayTable));
        Assert.Equal("9", Play.Text("NormalSpinUI/txtLines"));
    }

    [Fact]
    public void AMachineTheServerDoesNotKnowOpensTheDisconnectWindow()
    {
        Play.ToLobby();
        // An unknown scene name makes the server lookup fail, so the game stays in the lobby
        // behind the disconnect window.
        Play.Get<LobbySlot>("feature2").SceneName = "nosuchmachine";
        Play.Do("feature2 OnPointerClick");
        Engine.Run(2f);
        Assert.True(Play.Active("window_disconnect"));
        Assert.Equal("lobby", Application.loadedLevelName);
    }
}
