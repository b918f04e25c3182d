using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test per playing job: start, play, drag and drop, clear and score,
/// deal again, gems, game over and zap.
/// </summary>
public class PlayJobTests
{
    // The main menu comes up with its music, the one-time IAP notice, sign-in, ads, store and server poll.
    [Fact]
    public void StartBringsUpTheMainMenuAndTheServices()
    {
        GameManager gm = null;
        int hitsBefore = Sim.ServerHits;
        string printed = Sim.Printed(() => { gm = Sim.Start(); Sim.Run(2f); });
        for (int i = 0; i < 200 && Sim.ServerHits == hitsBefore; i++)
        {
            Thread.Sleep(10);
        }

        Assert.True(gm.theUI.menuStartBtn.gameObject.activeInHierarchy);
        Assert.Equal(gm.audioManager.mainMenuMusic, gm.audioSourceMusic.clip);
        Assert.True(gm.audioSourceMusic.isPlaying);
        Assert.Single(Regex.Matches(printed, @"\[popup\] .*IAP Notice"));
        Assert.True(gm.androidIsGooglePlayConnected);
        Assert.True(UnityEngine.Advertisements.Advertisement.isReady());
        Assert.Equal("$0.99", gm.upgradeIAPDiamonds1.IAP_price);
        Assert.True(Sim.ServerHits > hitsBefore);
        Assert.DoesNotContain("IAP Notice", Sim.Printed(() => { Sim.Restart(); Sim.Run(2f); }));
    }

    // The first game is the tutorial (plus-shaped board, one 2x2 piece, the hand), which the
    // square clears for 100 points; a later game deals three pieces on the whole board.
    [Fact]
    public void FirstGameIsTheTutorialAndLaterGamesDealThree()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        TileManager tm = gm.tileManager;
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                bool inPlus = x == 3 || x == 4 || y == 3 || y == 4;
                bool middle = (x == 3 || x == 4) && (y == 3 || y == 4);
                Assert.Equal(inPlus, tm.theTiles[x, y].mySprite.enabled);
                Assert.Equal(inPlus && !middle, tm.theTiles[x, y].isFilled);
            }
        }
        Assert.True(tm.placeables[0].isHidden && tm.placeables[2].isHidden);
        Assert.Equal(PlaceableType.TYPE.FOUR_SQUARE, tm.placeables[1].myType.myType);
        Assert.True(tm.tutorialHand.enabled);

        Sim.DropPiece(gm, 1, 3, 3);
        Assert.Equal(100f, tm.gameScore);

        gm = Sim.LaterGame(Sim.Start());
        Assert.All(gm.tileManager.placeables, p => Assert.False(p.isHidden));
        Assert.All(gm.tileManager.theTiles.Cast<TileSingle>(), t => Assert.True(t.CanFill()));
    }

    // A legal drop fills the cells under the piece; an illegal one sends it back to its slot
    // with the error sound and fills nothing.
    [Fact]
    public void DropFillsWhereLegalAndSendsThePieceBackWhereNot()
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Sim.SetPiece(tm, 0, PlaceableType.TYPE.FOUR_SQUARE);
        Sim.SetPiece(tm, 1, PlaceableType.TYPE.FOUR_SQUARE);
        Sim.Fill(tm, 6, 6);

        Sim.DropPiece(gm, 0, 0, 0);
        Assert.True(tm.placeables[0].isHidden);
        Assert.True(tm.theTiles[0, 0].isFilled && tm.theTiles[1, 0].isFilled && tm.theTiles[0, 1].isFilled && tm.theTiles[1, 1].isFilled);

        Sim.DropPiece(gm, 1, 5, 5);
        Assert.Equal(tm.audioPlacedError, gm.audioSourceDefault.lastOneShot);
        Assert.False(tm.placeables[1].isHidden);
        Assert.Equal(tm.placeables[1].posTargetUnselected, tm.placeables[1].transform.localPosition);
        Assert.False(tm.theTiles[5, 5].isFilled || tm.theTiles[6, 5].isFilled || tm.theTiles[5, 6].isFilled);
    }

    // A full row clears for scoreForNumRows[0] points, the score text follows, and passing
    // the first threshold reports the first achievement.
    [Fact]
    public void FullRowClearsScoresAndReportsTheAchievement()
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Sim.SetPiece(tm, 0, PlaceableType.TYPE.ONE);
        for (int x = 1; x < 8; x++)
        {
            Sim.Fill(tm, x, 0);
        }
        tm.gameScore = 95f;

        Sim.DropPiece(gm, 0, 0, 0);
        Assert.Equal(95f + tm.scoreForNumRows[0], tm.gameScore);
        Assert.All(tm.theTiles.Cast<TileSingle>(), t => Assert.False(t.isFilled));
        Assert.Equal("105", gm.theUI.scoreTextNew.text);
        Assert.Contains(GardavioUtils.ACHIEVEMENT_ID_1, Sim.Printed(() => GooglePlayManager.instance.showAchievementsUI()));
    }

    // Placing the last of the three pieces brings a new set of three.
    [Fact]
    public void PlacingTheLastOfThreePiecesDealsANewSet()
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        for (int slot = 0; slot < 3; slot++)
        {
            Sim.SetPiece(tm, slot, PlaceableType.TYPE.ONE);
        }

        Sim.DropPiece(gm, 0, 0, 0);
        Sim.DropPiece(gm, 1, 2, 0);
        Assert.True(tm.placeables[0].isHidden && tm.placeables[1].isHidden);
        Sim.DropPiece(gm, 2, 4, 0);
        Assert.All(tm.placeables, p => Assert.False(p.isHidden));
        Assert.True(tm.theTiles[0, 0].isFilled && tm.theTiles[2, 0].isFilled && tm.theTiles[4, 0].isFilled);
    }

    // A gem on a dealt piece moves to the board cell it lands on; clearing that line credits
    // the gem and the gem text shows the new count.
    [Fact]
    public void GemMovesToTheBoardAndClearingItsLineCreditsIt()
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Sim.SetPiece(tm, 0, PlaceableType.TYPE.ONE, true);
        Sim.SetPiece(tm, 1, PlaceableType.TYPE.ONE);
        for (int x = 1; x < 7; x++)
        {
            Sim.Fill(tm, x, 0);
        }

        Sim.DropPiece(gm, 0, 0, 0);
        Assert.NotNull(tm.theTiles[0, 0].myDiamond);
        Assert.Null(tm.placeables[0].myAttachedDiamond);

        Sim.DropPiece(gm, 1, 7, 0);
        Sim.Run(2f);
        Assert.Equal(1, gm.diamondsCurrent);
        Assert.Null(tm.theTiles[0, 0].myDiamond);
        // The gem that flew to the counter is back in the pool at its spawn centre.
        Assert.All(tm.diamonds.Where(d => d != null), d => Assert.True(!d.isInUse && new Vector3(d.xTargetPosCenter, d.yTargetPosCenter, d.zTarget) == d.transform.localPosition, d.name));
        Assert.True(gm.theUI.diamondText.gameObject.activeInHierarchy);
        Assert.Equal("1", gm.theUI.diamondText.text);
    }

    // With no legal move and no zaps the game ends: the end menu shows SCORE/HIGH, the
    // leaderboard gets the score and the high score is kept across a restart.
    [Fact]
    public void NoLegalMoveEndsTheGameAndKeepsTheHighScore()
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Assert.Equal(0, gm.numZapsCurrent);
        tm.gameScore = 150f;
        for (int slot = 0; slot < 3; slot++)
        {
            Sim.SetPiece(tm, slot, PlaceableType.TYPE.FOUR_SQUARE);
        }
        // Everything but the diagonal: no full line and no 2x2 gap.
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (x != y)
                {
                    Sim.Fill(tm, x, y);
                }
            }
        }

        Sim.Run(6f);
        Assert.False(gm.tileGameIsActive);
        Assert.All(tm.placeables, p => Assert.True(p.isHidden));
        Assert.Equal("SCORE  150", gm.theUI.ballEndGameScoreCurrent.text);
        Assert.Equal("HIGH  150", gm.theUI.ballEndGameScoreHigh.text);
        Assert.True(gm.theUI.menuStartBtn.gameObject.activeInHierarchy);
        Assert.Contains(GardavioUtils.ANDROID_LEADERBOARD_MAIN_ID + " 150", Sim.Printed(() => GooglePlayManager.instance.showLeaderBoardsUI()));

        gm = Sim.Restart();
        Assert.Equal(150f, gm.scoreHigh);
        Assert.Equal("HIGH  150", gm.theUI.ballEndGameScoreHigh.text);
    }

    // The zap button enters block-destroy mode; tapping a filled tile clears it with the
    // glass explosion and uses the zap.
    [Fact]
    public void ZapClearsATappedTileAndUsesOneZap()
    {
        GameManager gm = Sim.Start();
        gm.upgradeZap1.numTimesUpgraded = 1;
        Sim.LaterGame(gm);
        TileManager tm = gm.tileManager;
        Sim.Fill(tm, 2, 2);
        Assert.Equal(1, gm.numZapsCurrent);

        Sim.Click(gm.theUI.blockDestroyButtonRoot.GetComponent<Button>());
        Assert.True(gm.theUI.blockDestroyActive);
        Vector3 tap = Sim.ToScreen(gm, tm.theTiles[2, 2].transform.position);
        Input.SetMouse(tap.x, tap.y, true);
        EngineHost.Frame(Sim.Step);
        Input.SetMouse(tap.x, tap.y, false);
        EngineHost.Frame(Sim.Step);

        Assert.False(tm.theTiles[2, 2].isFilled);
        Assert.Equal(0, gm.numZapsCurrent);
        Assert.True(tm.explodeGlassEffects[0].isActive);
        Assert.False(gm.theUI.blockDestroyActive);
        Assert.False(gm.theUI.blockDestroyButtonRoot.gameObject.activeInHierarchy);
    }
}
