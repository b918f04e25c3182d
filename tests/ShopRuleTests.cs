using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Gardavio;
using UnityEngine;
using Xunit;

public class ShopRuleTests : IDisposable
{
    // Later tests get the studio server's 404 again.
    public void Dispose()
    {
        Sim.ServerReply = null;
    }

    // Upgrades: unlock, gray, cap and the shop's sort order. The fresh list and the skin
    // count rule are pinned by ShopJobTests.

    [Fact]
    public void BuyingWithExactGemsCapsItAndOpensTheNextInChain()
    {
        // Zap 2 turns buyable and Zap 3 shows, grayed behind Zap 2; Zap 4 stays hidden.
        GameManager gm = Sim.WithGems(3);
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Run(1f);
        Sim.Click(Sim.Panel(gm, gm.upgradeZap1).uiButton);
        Sim.Run(2f);
        Assert.Equal(0, gm.diamondsCurrent);
        Assert.Equal("Diagonals:buy, Gem Rate 1:buy, Start Bonus 1:buy, Zap 1:done, Zap 2:buy, Gem Rate 2:gray, Start Bonus 2:gray, Zap 3:gray", Shown(gm));
    }

    [Fact]
    public void GrayCappedUpgradeSortsAfterGrayUncapped()
    {
        // A save holding Gem Rate 2 bought but not Gem Rate 1: it is capped and still gray.
        Sim.WithGems(100);
        EngineHost.Pause(true);
        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED_PREFIX + "RATE2", 1);
        GameManager gm = Sim.Start(true);
        Sim.Click(gm.theUI.menuShopBtn);
        Assert.Equal("Diagonals:buy, Gem Rate 1:buy, Start Bonus 1:buy, Zap 1:buy, Start Bonus 2:gray, Zap 2:gray, Gem Rate 2:done", Shown(gm));
    }

    // The studio server's reply: STATUS_GOOD=secs=native=unity=chartboost.

    [Fact]
    public void GoodServerReplyReplacesAdDefaultsAndIsSaved()
    {
        GameManager gm = Poll("STATUS_GOOD=1000=1=0=0.5");
        Assert.Equal(new float[] { 1000f, 1f, 0f, 0.5f }, Ads(gm));
        Sim.ServerReply = null;
        gm = Sim.Restart();
        Assert.Equal(new float[] { 1000f, 1f, 0f, 0.5f }, Ads(gm));
    }

    [Theory]
    [InlineData("STATUS_BAD=120=0.5=0.25=0.2")]
    [InlineData("STATUS_GOOD=120=0.5=0.25")]
    [InlineData("STATUS_GOOD=120=0.5=x=0.2")]
    public void BadServerReplyKeepsEveryDefault(string reply)
    {
        GameManager gm = Poll(reply);
        Assert.Equal(new float[] { 330f, 0f, 1f, 0f }, Ads(gm));
    }

    [Fact]
    public void OutOfRangeServerValuesKeepTheOldOnesWhileOthersApply()
    {
        // Interval over 1000, native weight below 0, Chartboost weight over 1; only Unity's applies.
        GameManager gm = Poll("STATUS_GOOD=1001=-0.5=0.25=1.5");
        Assert.Equal(new float[] { 330f, 0f, 0.25f, 0f }, Ads(gm));
    }

    [Fact]
    public void MissingServerReplySchedulesARetryInTenMinutes()
    {
        GameManager gm = Poll(null);
        float countDown = (float)typeof(GameManager).GetField("countDownToPollServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gm);
        Assert.InRange(countDown, 590f, 600f);
    }

    // The edited-score check on load (edited and honest saves: ShopJobTests).

    [Fact]
    public void SavedScoreOver10000IsAlwaysReplaced()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        gm.tileManager.gameScore = 12000f;
        gm = Sim.Restart();
        float score = gm.tileManager.gameScore;
        Assert.True(score >= 800f && score <= 1198f && score % 2f == 0f, "score " + score);
    }

    // The daily reward of the 10-day pack.

    // In a game (outside one it waits: ShopJobTests); the gems show once the reward animation lands.
    [Theory]
    [InlineData(90000f, true, true)]    // a day since the last reward
    [InlineData(8000f, false, true)]    // over 2 h and the calendar day changed
    [InlineData(8000f, true, false)]    // over 2 h but the same day
    public void TenDayRewardIsDueAfterADayOrTwoHoursIntoANewDay(float secsSinceReward, bool lastRewardToday, bool due)
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        gm.purchase10DayNumDaysRemaining = 3;
        gm.purchased10DaySecsSinceLastReward = secsSinceReward;
        gm.purchased10DayLastRewardDayOfMonth = (lastRewardToday ? DateTime.Now : DateTime.Now.AddDays(-1)).Day;
        Sim.Run(3f);
        Assert.Equal(due ? 2 : 3, gm.purchase10DayNumDaysRemaining);
        Assert.Equal("", GemsShown(gm));
        Sim.Run(12f);
        Assert.Equal(due ? "50" : "", GemsShown(gm));
    }

    [Fact]
    public void TenDayClockStepBackCountsAsOneHour()
    {
        GameManager gm = Sim.Start();
        gm.purchase10DayNumDaysRemaining = 3;
        gm.purchased10DaySecsSinceLastReward = 100f;
        gm.HandleTimePassedForPurchased10DayReward(-50f);
        Assert.Equal(3700f, gm.purchased10DaySecsSinceLastReward);
    }

    // The visible shop panels in order, each as upgrade name and state.
    private static string Shown(GameManager gm)
    {
        List<string> shown = new List<string>();
        foreach (UI_UpgradePanel p in gm.theUI.upgradePanels)
        {
            if (p.gameObject.activeInHierarchy)
            {
                string state = p.uiButton.enabled ? "buy"
                    : p.uiCheckMark.enabled ? "done"
                    : p.uiDescText.text.StartsWith("Requires") ? "gray" : "?";
                shown.Add(p.myUpgrade.name + ":" + state);
            }
        }
        return string.Join(", ", shown);
    }

    // The in-game gem count as shown ("" while hidden).
    private static string GemsShown(GameManager gm)
    {
        return gm.theUI.diamondText.gameObject.activeInHierarchy ? gm.theUI.diamondText.text : "";
    }

    private static float[] Ads(GameManager gm)
    {
        return new float[] { gm.adTimerBaseTime, gm.adPercentNative, gm.adPercentUnityAds, gm.adPercentChartboost };
    }

    // A fresh install whose first poll gets the reply (null = 404), run until the reply is handled.
    private static GameManager Poll(string reply)
    {
        Sim.ServerReply = reply;
        int hits = Sim.ServerHits;
        GameManager gm = Sim.Start();
        WaitForHit(hits);
        return gm;
    }

    // Runs frames until the server has been asked once more than hits, then a little longer for its reply to land.
    private static void WaitForHit(int hits)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (Sim.ServerHits <= hits && clock.ElapsedMilliseconds < 5000)
        {
            Sim.Run(0.1f);
            Thread.Sleep(5);
        }
        clock.Restart();
        while (clock.ElapsedMilliseconds < 300)
        {
            Sim.Run(0.1f);
            Thread.Sleep(10);
        }
    }
}
