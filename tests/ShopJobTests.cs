using System;
using System.Linq;
using Gardavio;
using UnityEngine;
using Xunit;

/// <summary>
/// The upgrade shop, skins, free gems, in-app purchases, the sound and music toggles,
/// save and resume.
/// </summary>
public class ShopJobTests
{
    // The General tab lists buyable upgrades by name, then grayed ones; a panel's button buys with gems or refuses.
    [Fact]
    public void ShopBuysWithGemsAndRefusesWhenShort()
    {
        GameManager gm = Sim.WithGems(5);
        Sim.Click(gm.theUI.menuShopBtn);
        UI_UpgradePanel[] panels = gm.theUI.upgradePanels;
        Assert.Equal(new[] { "Full diagonals clear too", "Gems come 20% sooner", "Start each game with +20 points and a gem chance", "Unlock ZAP! (Destroy any block, once per game)", "Requires", "Requires", "Requires" }, Shown(gm));

        Sim.Click(panels[0].uiButton);      // Diagonals cost 12
        Assert.Equal(5, gm.diamondsCurrent);
        Assert.Same(gm.theUI.audioSoundWhenCantAfford, gm.audioSourceDefault.lastOneShot);
        Assert.Equal(gm.skinCurrent.colorCantAfford, gm.theUI.upgradeDiamondTitleText.color);

        Assert.Equal(gm.theUI.upgradeGeneral.colorUpgradeButton, panels[3].uiButtonImage.color);
        Sim.Click(panels[3].uiButton);      // Zap 1 costs 3
        Assert.Equal(2, gm.diamondsCurrent);
        Assert.True(panels[3].uiCheckMark.enabled);
        Assert.False(panels[3].uiButton.enabled);
        Sim.Click(gm.theUI.upgradeClickOffMenuButton);
        Sim.StartGame(gm);
        Assert.True(gm.theUI.blockDestroyButtonRoot.gameObject.activeInHierarchy);
    }

    // Buy a skin, change back to an owned one, cycle; the board follows the skin.
    [Fact]
    public void SkinsAreBoughtChangedAndCycled()
    {
        GameManager gm = Sim.WithGems(10);
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1SkinsButton);
        UI_UpgradePanel[] panels = gm.theUI.upgradePanels;
        Assert.Equal(new[] { "Classic skin", "Night skin", "Requires 1 More Skin" }, Shown(gm));
        Assert.True(panels[0].uiCheckMark.enabled);

        Sim.Click(panels[1].uiButton);      // Night costs 6 and is put on at once
        Assert.Equal(4, gm.diamondsCurrent);
        Assert.Equal(gm.theSkins[1].colorUnfilled, BoardColour(gm));

        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1SkinsButton);
        Assert.Equal("15", panels[2].uiButtonText.text);    // two skins owned: Rainbow is for sale
        Sim.Click(panels[0].uiChangeSkinButton);
        Assert.Equal(gm.theSkins[0].colorUnfilled, BoardColour(gm));

        gm.DoCycleSkinColors();
        Assert.Equal(gm.theSkins[1].colorUnfilled, BoardColour(gm));
    }

    // The free gems come after the rewarded ad (a buyer skips the ad), then the button cools down.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FreeGemsThenCooldown(bool buyer)
    {
        GameManager gm = Sim.WithGems(1);
        gm.adHasMadeRealPurchaseBefore = buyer;
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1ShopButton);
        UI_UpgradePanel free = gm.theUI.upgradePanels[1];
        Assert.Equal("View\nAd\n", free.uiButtonText.text);

        string printed = Sim.Printed(() => Sim.Click(free.uiButton));
        Assert.Equal(!buyer, printed.Contains("[ad] "));
        Assert.Equal(11, gm.diamondsCurrent);
        Assert.Equal("Ready in\n30 mins\n", free.uiButtonText.text);
        Assert.False(free.uiButton.enabled);
        AssertGemsFlewFrom(gm, free, "10");
    }

    // A gem pack goes through billing; unpaid gives a message and no gems, paid credits them.
    [Fact]
    public void GemPackIsCreditedOnlyWhenPaid()
    {
        GameManager gm = Sim.WithGems(1);
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1ShopButton);
        Assert.Equal(new[] { "Any purchase turns off timed ads", "Watch an ad for 10 free gems", "100 gems", "50 gems every day for 10 days", "300 gems", "1000 gems", "Enjoying the game? Leave a review!" }, Shown(gm));
        UI_UpgradePanel pack = gm.theUI.upgradePanels[2];
        Assert.Equal("$0.99\n", pack.uiButtonText.text);

        string printed = Sim.Printed(() => Sim.Click(pack.uiButton));
        Assert.Contains("[billing] purchase diamonds1", printed);
        Assert.Contains("[popup] Purchase Failed", printed);
        Assert.Equal(1, gm.diamondsCurrent);

        AndroidInAppPurchaseManager.instance.isPaidForTests = true;
        Sim.Click(pack.uiButton);
        Sim.Run(5f);                        // the purchase is consumed 5 s later
        Assert.Equal(101, gm.diamondsCurrent);
        AssertGemsFlewFrom(gm, pack, "100");
    }

    // The paid 10-day pack starts the reward, which gives 50 gems in the next game.
    [Fact]
    public void TenDayPackGivesFiftyGemsInTheNextGame()
    {
        GameManager gm = Sim.WithGems(1);
        AndroidInAppPurchaseManager.instance.isPaidForTests = true;
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.tabsState1ShopButton);
        Sim.Click(gm.theUI.upgradePanels[3].uiButton);
        Sim.Run(5f);
        Assert.Equal(10, gm.purchase10DayNumDaysRemaining);
        Assert.Equal(1, gm.diamondsCurrent);

        Sim.StartGame(gm);
        Sim.Run(1f);
        Assert.Equal(51, gm.diamondsCurrent);
        Assert.Equal(9, gm.purchase10DayNumDaysRemaining);
    }

    // The toggles switch sound and music off, stay off after a restart, and music moves to the next track.
    [Fact]
    public void TogglesSurviveRestartAndMusicMovesOn()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        Sim.Click(gm.theUI.musicButtonOn);
        Sim.Click(gm.theUI.audioButtonOn);
        Assert.False(gm.audioSourceMusic.isPlaying);

        gm = Sim.Restart();
        Assert.True(gm.theUI.audioButtonOff.gameObject.activeInHierarchy);
        Sim.Click(gm.theUI.musicButtonOff);
        Assert.NotSame(gm.theUI.audioTurnedOptionOn, gm.audioSourceDefault.lastOneShot);    // sound is still off

        AudioClip[] tracks = gm.audioManager.audioGameMusic;
        int playing = Array.IndexOf(tracks, gm.audioSourceMusic.clip);
        Assert.True(gm.audioSourceMusic.isPlaying);
        RunCoarse(tracks[playing].length + 1f);
        Assert.Same(tracks[(playing + 1) % tracks.Length], gm.audioSourceMusic.clip);
        Assert.True(gm.audioSourceMusic.isPlaying);
    }

    // A game in progress comes back after a restart with gems, scores, upgrades and skin,
    // also when the restart is the first run of a new app version.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GameInProgressComesBackAfterRestart(bool appUpdated)
    {
        GameManager gm = Sim.WithGems(10);
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(gm.theUI.upgradePanels[3].uiButton);      // Zap 1 for 3 gems
        Sim.Click(gm.theUI.upgradeClickOffMenuButton);
        gm.ChangeToSkin(gm.theSkins[1]);
        gm.scoreHigh = 250f;
        Sim.StartGame(gm);
        Sim.DropPiece(gm, 1, 3, 3);                         // the tutorial clear: 100 points
        gm.tileManager.theTiles[0, 0].FillWithColor(Color.red, PlaceableType.TYPE.ONE);
        string board = Board(gm);
        string pieces = Pieces(gm);

        EngineHost.Pause(true);
        if (appUpdated)
        {
            PlayerPrefs.SetString(GardavioUtils.PLAYER_PREF_LAST_VERSION_RUN, "25");
        }
        gm = Sim.Start(true);
        Assert.True(gm.tileGameIsActive);
        Assert.Equal(board, Board(gm));
        Assert.Equal(pieces, Pieces(gm));
        Assert.Equal(7, gm.diamondsCurrent);
        Assert.Equal("100", gm.theUI.scoreTextNew.text);
        Assert.Equal("250", gm.theUI.scoreInGameHighScore.text);
        Assert.True(gm.theUI.blockDestroyButtonRoot.gameObject.activeInHierarchy);
        Assert.Equal("B1", gm.skinCurrent.skinID);
    }

    // A saved score edited while the app was closed is replaced on load; an honest one stays.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EditedSavedScoreIsCaught(bool edited)
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        Sim.DropPiece(gm, 1, 3, 3);
        gm.tileManager.gameScore = 3000f;
        EngineHost.Pause(true);             // saved as the app is closed
        if (edited)
        {
            PlayerPrefsFast.EnableEncryption(true);
            PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_SCORE_CURRENT, 5000f);
        }

        gm = Sim.Start(true);
        if (edited)
        {
            Assert.InRange(gm.tileManager.gameScore, 800f, 1198f);
        }
        else
        {
            Assert.Equal(3000f, gm.tileManager.gameScore);
        }
    }

    // A long wait in quarter-second frames, to keep the run short (the music follows Time.time).
    private static void RunCoarse(float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.25f)
        {
            EngineHost.Frame(0.25f);
        }
    }

    // The descriptions on the shop panels that show, top to bottom.
    private static string[] Shown(GameManager gm)
    {
        return gm.theUI.upgradePanels.Where(p => p.gameObject.activeInHierarchy).Select(p => p.uiDescText.text).ToArray();
    }

    // The gems earned fly from the pressed panel button, not from the origin.
    private static void AssertGemsFlewFrom(GameManager gm, UI_UpgradePanel panel, string amount)
    {
        FloatyUpgradeText flying = gm.floatyManager.myUpgradeTexts[0];
        Assert.Equal(amount, flying.myText);
        Assert.NotEqual(Vector3.zero, panel.uiButton.transform.position);
        Assert.Equal(panel.uiButton.transform.position, flying.startPosition);
    }

    private static Color BoardColour(GameManager gm)
    {
        return gm.tileManager.theTiles[7, 7].mySprite.color;
    }

    // The board: '*' a gem, '#' filled, '.' empty.
    private static string Board(GameManager gm)
    {
        string board = string.Empty;
        foreach (TileSingle tile in gm.tileManager.theTiles)
        {
            board += tile.myDiamond != null ? '*' : tile.isFilled ? '#' : '.';
        }
        return board;
    }

    // The pieces on offer with the cell carrying a gem (-1 none).
    private static string Pieces(GameManager gm)
    {
        return string.Join(",", gm.tileManager.placeables.Select(p => p.isHidden ? "-" : p.myType.myName + p.myAttachedDiamondIndex));
    }
}
