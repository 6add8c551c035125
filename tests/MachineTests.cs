/*
 * Drives the goldrush machine after entering it from the lobby. Each test queues the reels the
 * test server will answer, then presses spin through SlotManager commands. It runs frames until
 * the bet button is clickable again, which marks a finished spin. A reel is 15 symbol codes in
 * five columns of three, and Middle overwrites the middle row to set up a line win on Plain, which
 * pays nothing. The player starts with 100,000 cash at level 1 with a total bet of 45, so most
 * expected balances are 100,000 − 45 plus the win.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A machine screen: spins with reels the game server stand-in is told to answer.</summary>
public class MachineTests
{
    // Cells are column-major (index = row + 3 * col, row 0 at the bottom); this reel pays nothing.
    static readonly string[] Plain = { "CD", "MM", "CY", "EG", "BE", "BD", "CD", "MM", "CY", "EG", "BE", "BD", "CD", "MM", "CY" };

    /// <summary>The plain reel with the middle row's first cells set.</summary>
    static string[] Middle(params string[] symbols)
    {
        // Cloning keeps the shared Plain array unchanged between tests.
        string[] reel = (string[])Plain.Clone();
        for (int i = 0; i < symbols.Length; i++)
        {
            // Row 1 of column i is index 1 + 3 × i, so Middle("CD", "CD") sets indexes 1 and 4. At
            // most five symbols fit, since a sixth would be index 16.
            reel[1 + 3 * i] = symbols[i];
        }
        return reel;
    }

    static long Cash
    {
        get { return UserData.Instance.GetCash(); }
    }

    static void Press()
    {
        // A press is a down followed by an up; a down held for a while turns into auto spin
        // instead (see the auto spin test).
        Play.Do("SlotManager PressSpin true");
        Play.Do("SlotManager PressSpin false");
    }

    /// <summary>Spins once with the reel and waits until the spin button is back.</summary>
    static void Spin(string[] reel)
    {
        Play.Server.QueueReel(reel);
        Press();
        // Waits on bntBet, not bntSpin, because bntSpin turns clickable mid-spin as a stop button.
        Play.Until(() => Play.Get<Button>("bntBet").interactable);
    }

    static void Close(string window)
    {
        Play.Do("UIManager WindowClose " + window);
        Play.Until(() => !Play.Active(window));
        // One short run after the window is gone lets what its close triggers, such as a credit or
        // share, happen before the asserts.
        Engine.Run(0.05f);
    }

    [Fact]
    public void SpinChargesTheBetAddsExpShowsTheServerReelAndPaysItsLines()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Total bet 45 = 9 lines × bet 5.
        Assert.Equal("45", Play.Text("NormalSpinUI/txtTotalBet"));
        string[] reel = Middle("CD", "CD", "CD");
        // Two null answers are queued ahead of the reel; the spin still ends showing that reel and
        // no disconnect window opens.
        Play.Server.QueueReel(null);
        Play.Server.QueueReel(null);
        Spin(reel);
        Assert.False(Play.Active("window_disconnect"));

        // Three CD on the middle line pay 5 × bet 5 = 25, so cash is 100,000 − 45 + 25 = 99,975.
        // Exp grows by the total bet, 45.
        Assert.Equal(100000 - 45 + 5 * 5, Cash);
        Assert.Equal(45, UserData.Instance.GetExp());
        Engine.Run(1f);
        Assert.Equal("25", Play.Text("NormalSpinUI/txtWin"));
        // Takes the symbol shown by every reel-area object from the scene dump. Both lists are
        // sorted before comparing, so the same symbols must appear, not in the same places.
        string[] shown = Program.Show().Split('\n').Where(l => l.Contains("area/")).Select(l => l.Trim().Split(' ').Last().Trim('[', ']')).ToArray();
        Assert.Equal(reel.OrderBy(s => s), shown.OrderBy(s => s));
    }

    /// <summary>
    /// A wild counts as the line symbol in the first or second cell and pays like three CD, 25. Two
    /// ST pay 10 = 2 × 5, while two CD pay nothing.
    /// </summary>
    [Theory]
    [InlineData(new[] { "WD", "CD", "CD" }, 25)]
    [InlineData(new[] { "CD", "WD", "CD" }, 25)]
    [InlineData(new[] { "ST", "ST" }, 10)]
    [InlineData(new[] { "CD", "CD" }, 0)]
    public void LinesPayWildsAndTheirCountsByTheTable(string[] middle, int win)
    {
        Play.ToLobby();
        Play.ToMachine();
        Spin(Middle(middle));
        Assert.Equal(100000 - 45 + win, Cash);
    }

    [Fact]
    public void StopPressedDuringTheSpinStopsOnceAndChargesOnce()
    {
        Play.ToLobby();
        Play.ToMachine();
        Play.Server.QueueReel(Plain);
        Press();
        // Mid-spin the button works as stop; pressing it halts the reels, disables it again, and
        // only the first 45 is charged.
        Play.Until(() => Play.Get<Button>("bntSpin").interactable);
        Press();
        Assert.False(Play.Get<Button>("bntSpin").interactable);
        Play.Until(() => Play.Get<Button>("bntBet").interactable);
        Assert.Equal(100000 - 45, Cash);
    }

    [Fact]
    public void HoldingSpinStartsAutoSpinUntilPressedAgainThenBackToLobby()
    {
        Play.ToLobby();
        Play.ToMachine();
        Play.Server.QueueReel(Plain);
        Play.Server.QueueReel(Plain);
        Play.Do("SlotManager PressSpin true");
        // Holding 1.2 s before release switches the button to the auto sprite. Auto spin then runs
        // both queued reels, charging 2 × 45 = 90, until another press.
        Engine.Run(1.2f);
        Play.Do("SlotManager PressSpin false");
        Assert.Equal("auto", Play.Get<Image>("bntSpin").sprite.name);
        Play.Until(() => Cash == 100000 - 90);
        Play.Do("SlotManager PressSpin true");
        Play.Until(() => Play.Get<Button>("bntBet").interactable);

        Play.Do("bntLobby OnPointerClick");
        Engine.Run(1f);
        Assert.Equal("lobby", Application.loadedLevelName);
    }

    [Fact]
    public void ShortCashOpensTheStoreAndChargesNothing()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Cash 40 is below the 45 total bet, so the press opens the store, charges nothing and
        // leaves the bet control usable.
        UserData.Instance.SetUserData(UserData.Instance.GetID(), 40, 1, 0, 0);
        Press();
        Engine.Run(1f);
        Assert.True(Play.Active("window_store"));
        Assert.Equal(40, Cash);
        Assert.True(Play.Get<Button>("bntBet").interactable);
    }

    [Fact]
    public void BigWinRunsItsTiersThenCreditsAndSharesWhenTheTotalWindowCloses()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Five SK on the middle line win 1,000, which fires all three big win tiers in order.
        Play.Server.QueueReel(Middle("SK", "SK", "SK", "SK", "SK"));
        Press();
        Play.Until(() => Play.Active("window_wontotal"));
        Assert.Equal(new[] { "big", "extra", "mega" }, Play.Get<Animator>("window_bigwin").triggers);
        Assert.Equal("$1,000", Play.Text("txtWonCash"));
        // The win is held until the total window closes, then credited and shared, and time scale
        // returns to 1.
        Assert.Equal(100000 - 45, Cash);

        int mark = Play.Mark;
        Close("window_wontotal");
        Assert.Equal(100000 - 45 + 1000, Cash);
        Assert.Contains("[Facebook] FeedShare", Play.LogSince(mark));
        Play.Until(() => Time.timeScale == 1f, 1f);
    }

    [Fact]
    public void LevelUpShowsTheBonusAndUnlockThenCreditsIt()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Level 1 needs 384 exp (see StartTests); 350 + 45 from this spin = 395 reaches level 2.
        // That level pays 200, and its message reports an unlock.
        UserData.Instance.SetUserData(UserData.Instance.GetID(), 100000, 1, 350, 0);
        Play.Server.QueueReel(Plain);
        Press();
        Play.Until(() => Play.Active("window_levelup"));
        Assert.Equal("2", Play.Text("txtLevelUpNum"));
        Assert.Equal("200", Play.Text("txtYouGotNum"));
        Assert.Equal("UNLOCKED!", Play.Text("txtLevelupMessage"));
        Assert.False(Play.Active("txtMaxBet"));

        Close("window_levelup");
        // The 200 lands only on close: 100,000 − 45 + 200.
        Assert.Equal(100000 - 45 + 200, Cash);
        Assert.Equal("2", Play.Text("txtLevel"));
    }

    [Fact]
    public void ThreeScattersGiveFreeSpinsThatChargeNothingEvenOnShortCashAndPayTheirTotalAtTheEnd()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Three SR scatters give 5 free spins, served by the next five queued reels: one CD line
        // worth 25, then four plain.
        Play.Server.QueueReel(Middle("SR", "SR", "SR"));
        Play.Server.QueueReel(Middle("CD", "CD", "CD"));
        for (int i = 0; i < 4; i++)
        {
            Play.Server.QueueReel(Plain);
        }
        Press();
        Play.Until(() => Play.Active("window_freespinget"));
        Assert.Equal("5", Play.Text("txtGetFreeSpins"));
        Assert.Equal(100000 - 45, Cash);
        // Cash drops to 10, below the bet, before the free spins start; they run anyway and charge
        // nothing.
        UserData.Instance.SetUserData(UserData.Instance.GetID(), 10, 1, 45, 0);

        Close("window_freespinget");
        Assert.True(Play.Active("FreeSpinUI"));
        Play.Until(() => Play.Active("window_wontotal"), 60f);
        Assert.Equal("0/5", Play.Text("FreeSpinUI/txtSpins"));
        Assert.Equal("$25", Play.Text("txtWonCash"));
        Assert.Equal(10, Cash);
        Close("window_wontotal");
        // The free-spin total of 25 is paid on close on top of the 10, and the normal spin UI
        // returns.
        Assert.Equal(10 + 25, Cash);
        Assert.True(Play.Active("NormalSpinUI"));
    }

    [Fact]
    public void ChangeBetCyclesTheUnlockedBetsAndSavesTheChoice()
    {
        Play.ToLobby();
        Play.ToMachine();
        // At level 1 the bets are 1, 5, 10, 20 and 40, starting at 5, so the clicks run 10, 20,
        // 40, then wrap to 1 and 5.
        foreach (string bet in new[] { "10", "20", "40", "1", "5" })
        {
            Play.Do("bntBet OnPointerClick");
            Assert.Equal(bet, Play.Text("NormalSpinUI/txtBet"));
        }
        Play.Do("bntBet OnPointerClick");
        // The sixth click is back on 10, saved as index 2 of that list.
        Assert.Equal(2, SaveData.GetInt(SaveData.keyBetIndex));
    }

    [Fact]
    public void EachLevelFromFiveUnlocksOneMoreBet()
    {
        Play.ToLobby();
        Play.ToMachine();
        // Level 7 adds one bet each for levels 5, 6 and 7. From 5, the sixth click reaches the
        // last of them, 200, and the next wraps to 1.
        UserData.Instance.SetUserData(UserData.Instance.GetID(), 100000, 7, 0, 0);
        for (int i = 0; i < 6; i++)
        {
            Play.Do("bntBet OnPointerClick");
        }
        Assert.Equal("200", Play.Text("NormalSpinUI/txtBet"));
        Play.Do("bntBet OnPointerClick");
        Assert.Equal("1", Play.Text("NormalSpinUI/txtBet"));
    }
}
