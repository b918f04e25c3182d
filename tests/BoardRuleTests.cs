using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The board rules the play jobs rest on: legality and filling per shape at the edges, line,
/// diagonal and combo clears, the gem schedule and crediting, the end sequence and the tutorial hand.
/// </summary>
public class BoardRuleTests
{
    // Every shape the game deals (GameScene's theTypes).
    public static readonly TheoryData<PlaceableType.TYPE> Shapes = new TheoryData<PlaceableType.TYPE>
    {
        PlaceableType.TYPE.ONE, PlaceableType.TYPE.TWO_HORIZONTAL, PlaceableType.TYPE.TWO_VERTICAL,
        PlaceableType.TYPE.THREE_HORIZONTAL, PlaceableType.TYPE.THREE_VERTICAL, PlaceableType.TYPE.THREE_BOT_LEFT,
        PlaceableType.TYPE.THREE_BOT_RIGHT, PlaceableType.TYPE.THREE_TOP_LEFT, PlaceableType.TYPE.THREE_TOP_RIGHT,
        PlaceableType.TYPE.FOUR_SQUARE, PlaceableType.TYPE.FOUR_HORIZONTAL, PlaceableType.TYPE.FOUR_VERTICAL,
        PlaceableType.TYPE.FOUR_T_UP, PlaceableType.TYPE.FOUR_T_DOWN, PlaceableType.TYPE.FOUR_T_LEFT,
        PlaceableType.TYPE.FOUR_T_RIGHT, PlaceableType.TYPE.FIVE,
    };

    // Legality and filling per shape at the board edges.

    // The held shape fits at each corner where its drawn cells stay on the board, not one step
    // further out, not with any one of its cells taken; it fills exactly its drawn cells, and a gem
    // riding its last tile lands on that tile's cell.
    [Theory]
    [MemberData(nameof(Shapes))]
    public void ShapeFitsAtTheCornersAndFillsExactlyItsDrawnCells(PlaceableType.TYPE type)
    {
        GameManager gm = Sim.Start();
        gm.tileManager.isTutorialCompleted = true;
        Sim.Click(gm.theUI.menuStartBtn);
        TileManager tm = gm.tileManager;
        TilePlaceable piece = Hold(tm, Sim.SetPiece(tm, 0, type, true));
        List<(int x, int y)> cells = DrawnCells(piece);
        int left = -cells.Min(c => c.x), right = 7 - cells.Max(c => c.x);
        int bottom = -cells.Min(c => c.y), top = 7 - cells.Max(c => c.y);
        HashSet<(int x, int y)> expected = new HashSet<(int x, int y)>();
        foreach ((int x, int y) at in new[] { (left, bottom), (right, bottom), (left, top), (right, top) })
        {
            Assert.False(tm.CheckIfLegalAndFill(at.x == left ? at.x - 1 : at.x + 1, at.y, false));
            Assert.False(tm.CheckIfLegalAndFill(at.x, at.y == bottom ? at.y - 1 : at.y + 1, false));
            foreach ((int x, int y) c in cells)
            {
                Sim.Fill(tm, at.x + c.x, at.y + c.y);
                Assert.False(tm.CheckIfLegalAndFill(at.x, at.y, false));
                tm.theTiles[at.x + c.x, at.y + c.y].MarkAsUnfilled(Color.gray);
                expected.Add((at.x + c.x, at.y + c.y));
            }
            Assert.True(tm.CheckIfLegalAndFill(at.x, at.y, true));
        }
        Assert.Equal(4 * piece.myType.myNumTiles, expected.Count);
        Assert.Equal(expected.OrderBy(c => c.x * 8 + c.y), Cells(tm, t => t.isFilled));
        Assert.Equal(new[] { (left + cells.Last().x, bottom + cells.Last().y) }, Cells(tm, t => t.myDiamond != null));
    }

    // With only the shape's own cells free at a corner it has a legal move; with one of them taken
    // it has none (ONE always has one: a board with no free cell has full rows and is cleared).
    [Theory]
    [MemberData(nameof(Shapes))]
    public void ShapeHasALegalMoveOnlyWhileItsCellsAreFree(PlaceableType.TYPE type)
    {
        TileManager tm = Sim.Start().tileManager;
        TilePlaceable piece = Sim.SetPiece(tm, 0, type);
        List<(int x, int y)> cells = DrawnCells(piece);
        int right = 7 - cells.Max(c => c.x), top = 7 - cells.Max(c => c.y);
        foreach ((int x, int y) at in new[] { (-cells.Min(c => c.x), -cells.Min(c => c.y)), (right, top) })
        {
            foreach (TileSingle t in tm.theTiles)
            {
                t.FillWithColor(Color.white, PlaceableType.TYPE.ONE);
            }
            cells.ForEach(c => tm.theTiles[at.x + c.x, at.y + c.y].MarkAsUnfilled(Color.gray));
            Assert.True(tm.DoesPlaceableHaveAnyLegalMoves(piece));
            Sim.Fill(tm, at.x + cells[0].x, at.y + cells[0].y);
            Assert.Equal(type == PlaceableType.TYPE.ONE, tm.DoesPlaceableHaveAnyLegalMoves(piece));
        }
    }

    // Line clears, combo points and gem credit.

    // The dropped piece completes rows and columns 0..n-1, holding two gems: a row and a column
    // score combo 2 and credit 2 gems x 2 lines; four lines score the top tier and clear the whole
    // board; six credit 2 gems x 4 (the cap).
    [Theory]
    [InlineData(PlaceableType.TYPE.ONE, 0, 0, 1, 1, 4)]
    [InlineData(PlaceableType.TYPE.FOUR_SQUARE, 0, 0, 2, 3, 8)]
    [InlineData(PlaceableType.TYPE.FIVE, 1, 1, 3, 3, 8)]
    public void LinesClearForComboPointsAndCreditGemsTimesLines(PlaceableType.TYPE type, int x, int y, int n, int tier, int gems)
    {
        GameManager gm = Sim.LaterGame(Sim.Start());
        TileManager tm = gm.tileManager;
        TilePlaceable piece = Sim.SetPiece(tm, 0, type);
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < 8; j++)
            {
                Sim.Fill(tm, i, j);
                Sim.Fill(tm, j, i);
            }
        }
        DrawnCells(piece).ForEach(c => tm.theTiles[x + c.x, y + c.y].MarkAsUnfilled(Color.gray));
        tm.theTiles[7, 0].AttachDiamond(tm.GetNextAvailableDiamond());
        tm.theTiles[0, 7].AttachDiamond(tm.GetNextAvailableDiamond());
        Sim.Fill(tm, 5, 5);

        Sim.DropPiece(gm, 0, x, y);
        Assert.Equal(tm.scoreForNumRows[tier], tm.gameScore);
        Assert.Equal(gems, gm.diamondsCurrent);
        Assert.Equal(tier < 3 ? new[] { (5, 5) } : new (int x, int y)[0], Cells(tm, t => t.isFilled));
    }

    // A full diagonal clears for combo 2 only once Diagonals is bought.
    [Theory]
    [InlineData(true, false)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void FullDiagonalClearsOnlyWhenBought(bool bought, bool antiDiagonal)
    {
        GameManager gm = Sim.WithGems(12);
        if (bought)
        {
            Buy(gm, gm.upgradeDiagonals);
        }
        TileManager tm = Sim.LaterGame(gm).tileManager;
        Sim.SetPiece(tm, 0, PlaceableType.TYPE.ONE);
        for (int i = 1; i < 8; i++)
        {
            Sim.Fill(tm, i, antiDiagonal ? 7 - i : i);
        }

        Sim.DropPiece(gm, 0, 0, antiDiagonal ? 7 : 0);
        Assert.Equal(bought ? tm.scoreForNumRows[1] : -1f, tm.gameScore);
        Assert.Equal(bought ? 0 : 8, Cells(tm, t => t.isFilled).Length);
    }

    // The gem schedule.

    // Dealt pieces carry gems once the gap runs out (5 from the scene, then table entries 1 and 2:
    // 7 and 5), never in the first game; a bought start bonus forces one on the first piece dealt.
    [Theory]
    [InlineData(0, false, "")]
    [InlineData(1, false, "5 12 17")]
    [InlineData(1, true, "1 6 13 18")]
    public void GemsRideDealtPiecesOnTheSchedule(int gamesPlayed, bool startBonus, string expected)
    {
        GameManager gm = Sim.WithGems(4);
        gm.tileGameNumGamesPlayed = gamesPlayed;
        if (startBonus)
        {
            Buy(gm, gm.upgradeStartBonus1);
        }

        Assert.Equal(expected, string.Join(" ", GemPieces(Sim.LaterGame(gm), 6)));
    }

    // Buying gem rates 1-4 gives 2 per piece (each rate counts, 4 included) and the next refill
    // starts at table entry 0: gaps of 4/2, 7/2 and 5/2 pieces.
    [Fact]
    public void GemRatesSpeedGemsAndRestartTheGapTable()
    {
        GameManager gm = Sim.WithGems(70);
        gm.tileGameNumGamesPlayed = 1;
        foreach (Upgrade rate in new[] { gm.upgradeDiamondRate1, gm.upgradeDiamondRate2, gm.upgradeDiamondRate3, gm.upgradeDiamondRate4 })
        {
            Buy(gm, rate);
        }

        List<int> gems = GemPieces(Sim.LaterGame(gm), 8);
        Assert.Equal(new[] { 2, 4, 3 }, new[] { gems[1] - gems[0], gems[2] - gems[1], gems[3] - gems[2] });
    }

    // The end sequence and the tutorial hand.

    // No piece fits: with a zap left the countdown shows and the game waits out the window; with
    // none it goes straight to the end menu.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NoMoveShowsTheZapCountdownOnlyWithZapsLeft(bool zapLeft)
    {
        GameManager gm = NoMoveGame(zapLeft);
        Sim.Run(4f);
        Assert.Equal(zapLeft, gm.tileGameIsActive);
        Assert.Equal(zapLeft, gm.theUI.endGameCountdownText.enabled);
        if (zapLeft)
        {
            Assert.InRange(int.Parse(gm.theUI.endGameCountdownText.text), 1, 8);
        }

        Sim.Run(9f);
        Assert.False(gm.tileGameIsActive);
        Assert.True(gm.theUI.menuStartBtn.gameObject.activeInHierarchy);
    }

    // A zap used in the window makes room, the countdown goes away and the game goes on.
    [Fact]
    public void ZapInTheCountdownWindowContinuesTheGame()
    {
        GameManager gm = NoMoveGame(true);
        Sim.Run(2f);
        Assert.True(gm.theUI.endGameCountdownText.enabled);

        Sim.Click(gm.theUI.blockDestroyButtonRoot.GetComponent<Button>());
        // (2, 6) is filled and its four neighbours are empty, so the FIVE then fits around it.
        Vector3 tap = Sim.ToScreen(gm, gm.tileManager.theTiles[2, 6].transform.position);
        Input.SetMouse(tap.x, tap.y, true);
        EngineHost.Frame(Sim.Step);
        Input.SetMouse(tap.x, tap.y, false);
        Sim.Run(1f);
        Assert.False(gm.theUI.endGameCountdownText.enabled);

        Sim.Run(10f);
        Assert.True(gm.tileGameIsActive);
        Assert.False(gm.theUI.ballEndGameWindow.gameObject.activeInHierarchy);
    }

    // The tutorial hand holds at the board for tutorialAnimEndHoldTime, then goes back to its start.
    [Fact]
    public void TutorialHandHoldsAtTheEndForTheEndHoldTime()
    {
        GameManager gm = Sim.StartGame(Sim.Start());
        TileManager tm = gm.tileManager;
        Transform hand = tm.tutorialHand.transform;
        Vector3 start = hand.localPosition;
        for (int i = 0; i < 600 && hand.localPosition != tm.tutorialHandPosOffset; i++)
        {
            EngineHost.Frame(Sim.Step);
        }

        Sim.Run(tm.tutorialAnimEndHoldTime - 0.1f);
        Assert.Equal(tm.tutorialHandPosOffset, hand.localPosition);
        Sim.Run(0.2f);
        Assert.Equal(start, hand.localPosition);
        Assert.False(tm.tutorialHand.enabled);
    }

    // Helpers.

    // A later game where no piece fits: three FIVEs on a checkerboard.
    private static GameManager NoMoveGame(bool zap)
    {
        GameManager gm = Sim.WithGems(3);
        if (zap)
        {
            Buy(gm, gm.upgradeZap1);
        }
        TileManager tm = Sim.LaterGame(gm).tileManager;
        for (int slot = 0; slot < 3; slot++)
        {
            Sim.SetPiece(tm, slot, PlaceableType.TYPE.FIVE);
        }
        for (int x = 0; x < 8; x++)
        {
            for (int y = x % 2; y < 8; y += 2)
            {
                Sim.Fill(tm, x, y);
            }
        }
        return gm;
    }

    // Buys an upgrade in the shop from the main menu, then closes the shop.
    private static void Buy(GameManager gm, Upgrade upgrade)
    {
        Sim.Click(gm.theUI.menuShopBtn);
        Sim.Click(Sim.Panel(gm, upgrade).uiButton);
        Assert.Equal(1, upgrade.numTimesUpgraded);
        Sim.Click(gm.theUI.upgradeClickOffMenuButton);
        Sim.Run(1f);
    }

    // The piece is held and the drop preview takes its shape, as HandlePlaceableTapped does.
    private static TilePlaceable Hold(TileManager tm, TilePlaceable piece)
    {
        tm.curDraggingPlaceable = piece;
        tm.dropHighlight.ChangeToNewType(piece.myType, null, -1);
        return piece;
    }

    // The cells the piece's drawn tiles cover, relative to its snap cell (under its centre; for an
    // even size the cell left of or below the centre), in tile order.
    private static List<(int x, int y)> DrawnCells(TilePlaceable piece)
    {
        float unit = piece.sizeOfBoardTiles + piece.sizeTargetGap;
        return piece.myActiveTiles.Select(t => (
            (int)Math.Round(t.transform.localPosition.x / unit + (piece.isEvenHoriz ? 0.5f : 0f)),
            (int)Math.Round(t.transform.localPosition.y / unit + (piece.isEvenVert ? 0.5f : 0f)))).ToList();
    }

    private static (int x, int y)[] Cells(TileManager tm, Func<TileSingle, bool> which)
    {
        List<(int x, int y)> found = new List<(int x, int y)>();
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                if (which(tm.theTiles[x, y]))
                {
                    found.Add((x, y));
                }
            }
        }
        return found.ToArray();
    }

    // The ordinals of the pieces dealt (the game's first deal, then fresh deals) that carry a gem.
    private static List<int> GemPieces(GameManager gm, int deals)
    {
        List<int> found = new List<int>();
        for (int d = 0, n = 0; d < deals; d++)
        {
            if (d > 0)
            {
                gm.DevCyclePieces();
            }
            foreach (TilePlaceable p in gm.tileManager.placeables)
            {
                n++;
                if (p.myAttachedDiamondIndex >= 0)
                {
                    found.Add(n);
                }
            }
        }
        return found;
    }
}
