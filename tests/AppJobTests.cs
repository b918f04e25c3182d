using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameAnalyticsSDK;
using Gardavio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Time away, store and board buttons, timed ads and the server's ad settings, Escape,
/// floating texts, the analytics picker names and the developer helpers.
/// </summary>
public class AppJobTests
{
    // The free-gems cooldown started by watching the ad runs on while the app is closed.
    [Fact]
    public void FreeGemsCooldownRunsOnWhileTheAppIsClosed()
    {
        GameManager gm = OpenShopTab(Sim.WithGems(20));
        Sim.Click(Sim.Panel(gm, gm.upgradeFreeDiamonds).uiButton);

        // Closed for 20 minutes: the saved time is rewound as the game stores it.
        EngineHost.Pause(true);
        float now = GardavioUtils.ComputeCrudeSecsFromTime(DateTime.Now);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_LAST_TIME, now - 20f * 60f);
        gm = OpenShopTab(Sim.Start(true));
        Assert.Equal("Ready in\n10 mins\n", Sim.Panel(gm, gm.upgradeFreeDiamonds).uiButtonText.text);
    }

    // Rate and More open the store pages; past the first achievement score the
    // Leaderboard and Achievements buttons show the boards.
    [Fact]
    public void MenuButtonsOpenStorePagesAndBoards()
    {
        UI_2D ui = WithHighScore(150f).theUI;
        Assert.Contains("[url] market://details?id=", Sim.Printed(() => Sim.Click(ui.menuRateBtn)));
        Assert.Contains("[url] market://search?q=pub:", Sim.Printed(() => Sim.Click(ui.menuMoreBtn)));
        Assert.Contains("[leaderboard] ", Sim.Printed(() => Sim.Click(ui.menuLeaderboardBtn)));
        Assert.Contains("[achievements] ", Sim.Printed(() => Sim.Click(ui.menuAchievementBtn)));
    }

    // At exactly the first achievement score the board buttons stay hidden.
    [Fact]
    public void BoardButtonsStayHiddenAtTheFirstThreshold()
    {
        UI_2D ui = WithHighScore(GardavioUtils.ACHIEVEMENT_SCORE_1).theUI;
        Assert.True(ui.menuRateBtn.gameObject.activeInHierarchy);
        Assert.False(ui.menuLeaderboardBtn.gameObject.activeInHierarchy);
        Assert.False(ui.menuAchievementBtn.gameObject.activeInHierarchy);
    }

    // Signed out, the board buttons sign in instead of showing; once signed in they show.
    [Fact]
    public void SignedOutBoardButtonsSignInFirst()
    {
        GameManager gm = WithHighScore(150f);
        GooglePlayConnection.instance.dispatch("player_disconnected", null);
        Assert.DoesNotContain("[leaderboard]", Sim.Printed(() => Sim.Click(gm.theUI.menuLeaderboardBtn)));
        Assert.DoesNotContain("[achievements]", Sim.Printed(() => Sim.Click(gm.theUI.menuAchievementBtn)));

        GooglePlayConnection.instance.dispatch("player_connected", null);
        Assert.Contains("[leaderboard] ", Sim.Printed(() => Sim.Click(gm.theUI.menuLeaderboardBtn)));
    }

    // A game that ends with the ad timer run out shows the network its weight picks
    // (Chartboost shows nothing here) and rearms the timer (330 s plus up to 40); before the timer
    // runs out, no ad.
    [Theory]
    [InlineData(0f, 1f, 0f, 0f, "[ad] unity ad shown")]
    [InlineData(0f, 0f, 1f, 0f, "[ad] interstitial shown")]
    [InlineData(0f, 0f, 0f, 1f, null)]
    [InlineData(100f, 1f, 0f, 0f, null)]
    public void TimedAdBetweenGamesByWeight(float timer, float unity, float native, float chartboost, string expected)
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        gm.adTimerCountdown = timer;
        gm.adPercentUnityAds = unity;
        gm.adPercentNative = native;
        gm.adPercentChartboost = chartboost;
        string printed = Sim.Printed(() => EndGame(gm));
        if (expected == null)
        {
            Assert.DoesNotContain("[ad]", printed);
        }
        else
        {
            Assert.Contains(expected, printed);
        }
        Assert.InRange(gm.adTimerCountdown, 90f, 370f);
    }

    // The eighth finished game asks for a rating instead of showing a timed ad.
    [Fact]
    public void EighthGameAsksForARatingInsteadOfAnAd()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        gm.tileGameNumGamesPlayed = 7;
        gm.adTimerCountdown = 0f;
        string printed = Sim.Printed(() => EndGame(gm));
        Assert.Contains("[popup] Did you know?", printed);
        Assert.DoesNotContain("[ad]", printed);
    }

    // The server's ad settings replace the defaults: after the next timed ad the timer
    // rearms from the server's 120 s interval (plus up to 40 s), not the default 330 s.
    [Fact]
    public void ServerAdIntervalPacesTheNextTimedAd()
    {
        try
        {
            Sim.ServerReply = "STATUS_GOOD=120=0.5=1.0=0.2";
            GameManager gm = Sim.Start();
            for (int i = 0; i < 300 && gm.adTimerBaseTime != 120f; i++)
            {
                Thread.Sleep(10);
                EngineHost.Frame(Sim.Step);
            }
            Sim.StartGame(gm).adTimerCountdown = 0f;
            EndGame(gm);
            Assert.InRange(gm.adTimerCountdown, 119f, 160f);
        }
        finally
        {
            Sim.ServerReply = null;
        }
    }

    // Escape closes the open shop (held briefly, it does not also quit); with no menu
    // open it quits.
    [Fact]
    public void EscapeClosesTheShopThenQuits()
    {
        GameManager gm = Sim.WithGems(20);
        Sim.Click(gm.theUI.menuShopBtn);
        PressEscape(0.3f);
        Assert.False(gm.theUI.upgradePanelRootNew.gameObject.activeSelf);
        Assert.False(Application.isQuitRequested);
        PressEscape(Sim.Step);
        Assert.True(Application.isQuitRequested);
    }

    // A line clear punches the score pop-up in place, then flies it to the score; on
    // arrival the pop-up is put away and the score flashes with the new total.
    [Fact]
    public void ScorePopupPunchesThenFliesAndNotifiesOnArrival()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        Hold(gm, 1, 3, 3);
        Input.SetMouse(Input.mousePosition.x, Input.mousePosition.y, false);
        EngineHost.Frame(Sim.Step);
        FloatyUpgradeText popup = gm.floatyManager.myUpgradeTexts.Single(p => p.gameObject.activeSelf);
        Assert.Equal("10", popup.mySoloText.text);
        Sim.Run(1.7f);
        Assert.Equal("100", popup.mySoloText.text);
        Assert.NotEqual("100", gm.theUI.scoreTextNew.text);
        Sim.Run(1.2f);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal("100", gm.theUI.scoreTextNew.text);
        Assert.Equal(gm.skinCurrent.colorScoreFlash, gm.theUI.scoreTextNew.color);
    }

    // ShowFloatyText shows a pooled label that fades out; the next text reuses it.
    [Fact]
    public void FloatyTextFadesAndItsLabelIsReused()
    {
        FloatyTextManager fm = Sim.Start().floatyManager;
        fm.ShowFloatyText("Nice!", Vector2.zero);
        Text label = fm.poolParentFloatyTexts.GetComponentsInChildren<Text>().Single();
        Assert.Equal("Nice!", label.text);
        Sim.Run(0.5f);
        Assert.InRange(label.color.a, 0.1f, 0.9f);
        Sim.Run(0.6f);
        Assert.False(label.gameObject.activeSelf);

        fm.ShowFloatyText("Again", Vector2.zero);
        Assert.Same(label, fm.poolParentFloatyTexts.GetComponentsInChildren<Text>().Single());
        Assert.Equal("Again", label.text);
        Assert.Equal(1f, label.color.a);
    }

    // Picker names start with "-" (unless left out), and repeated names stay distinct by
    // one more trailing space each.
    [Fact]
    public void StudioAndGameNamesForAPicker()
    {
        List<Studio> studios = new List<Studio>
        {
            new Studio("Acme", "1", new List<Game> { new Game("Run"), new Game("Run"), new Game("Jump") }),
            new Studio("Acme", "2", null),
        };
        Assert.Equal(new[] { "-", "Acme", "Acme " }, Studio.GetStudioNames(studios));
        Assert.Equal(new[] { "Acme", "Acme " }, Studio.GetStudioNames(studios, false));
        Assert.Equal(new[] { "-", "Run", "Run ", "Jump  " }, Studio.GetGameNames(0, studios));
        Assert.Equal(new[] { "-" }, Studio.GetGameNames(1, studios));
    }

    // With no studio list the pickers still get the one "-" entry.
    [Fact]
    public void PickerNamesOfNoStudios()
    {
        Assert.Equal(new[] { "-" }, Studio.GetStudioNames(null, false));
        Assert.Equal(new[] { "-" }, Studio.GetGameNames(0, null));
    }

    // DevCyclePieces deals a fresh set mid-game; a piece held at a legal snap is dropped
    // first, so letting go places nothing.
    [Fact]
    public void DevCyclePiecesDealsAFreshSetAndDropsTheHeldPiece()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Hold(gm, 1, 3, 3);
        gm.DevCyclePieces();
        Input.SetMouse(Input.mousePosition.x, Input.mousePosition.y, false);
        Sim.Run(1f);
        Assert.All(tm.placeables, p => Assert.False(p.isHidden));
        Assert.False(tm.theTiles[3, 3].isFilled);
        Assert.Null(tm.curDraggingPlaceable);
    }

    // DEBUG_EndGameAndReset clears gems, games played and bought upgrades, and the shop
    // then lists each upgrade once.
    [Fact]
    public void DebugResetClearsProgressAndTheShopListsEachUpgradeOnce()
    {
        GameManager gm = Sim.Start();
        gm.tileGameNumGamesPlayed = 3;
        gm = Sim.WithGems(20, gm);
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(Sim.Panel(gm, gm.upgradeZap1).uiButton);
        Sim.Click(gm.theUI.upgradeClickOffMenuButton);

        gm.DEBUG_EndGameAndReset();
        Assert.Equal(0, gm.diamondsCurrent);
        Assert.Equal(0, gm.tileGameNumGamesPlayed);
        Sim.Click(gm.theUI.menuShopBtn);
        List<Upgrade> listed = gm.theUI.upgradePanels.Where(p => p.gameObject.activeSelf).Select(p => p.myUpgrade).ToList();
        Assert.Equal(listed.Distinct().Count(), listed.Count);
        Assert.Equal("3", Sim.Panel(gm, gm.upgradeZap1).uiButtonText.text);
    }

    // Helpers.

    private static GameManager WithHighScore(float score)
    {
        GameManager gm = Sim.Start();
        gm.scoreHigh = score;
        return Sim.Restart();
    }

    private static GameManager OpenShopTab(GameManager gm)
    {
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1ShopButton);
        return gm;
    }

    private static void PressEscape(float seconds)
    {
        Input.SetKey(KeyCode.Escape, true);
        Sim.Run(seconds);
        Input.SetKey(KeyCode.Escape, false);
        Sim.Run(1f);
    }

    // As Sim.DropPiece, but the mouse stays down with the piece snapped at cell (x, y).
    private static void Hold(GameManager gm, int slot, int x, int y)
    {
        TileManager tm = gm.tileManager;
        TilePlaceable piece = tm.placeables[slot];
        Vector3 grab = Sim.ToScreen(gm, piece.transform.position);
        Input.SetMouse(grab.x, grab.y, true);
        EngineHost.Frame(Sim.Step);
        float step = tm.theTiles[1, 0].transform.position.x - tm.theTiles[0, 0].transform.position.x;
        Vector3 target = tm.theTiles[x, y].transform.position + new Vector3(piece.isEvenHoriz ? step / 2f : 0f, piece.isEvenVert ? step / 2f : 0f, 0f);
        Vector3 delta = Sim.ToScreen(gm, target) - Sim.ToScreen(gm, piece.transform.position);
        for (int i = 1; i <= 6; i++)
        {
            float part = Mathf.Min(i, 5) / 5f;
            Input.SetMouse(grab.x + delta.x * part, grab.y + delta.y * part, true);
            EngineHost.Frame(Sim.Step);
        }
        Assert.False(tm.dropHighlight.isHidden);
    }

    // Fills every empty cell (the tutorial's hidden ones too) so no piece fits, and lets the end
    // sequence run out.
    private static void EndGame(GameManager gm)
    {
        foreach (TileSingle tile in gm.tileManager.theTiles)
        {
            if (!tile.isFilled)
            {
                tile.FillWithColor(Color.white, PlaceableType.TYPE.ONE);
            }
        }
        for (int i = 0; i < 40 && gm.tileGameIsActive; i++)
        {
            Sim.Run(0.2f);
        }
        Assert.False(gm.tileGameIsActive);
    }
}
