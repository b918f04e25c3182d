/*
 * Drives one draggable piece built from up to five pooled sub-tiles. ChangeToNewType lays out
 * sub-tiles and the collider for a PlaceableType shape and may attach a diamond, the drag methods
 * switch between resting and dragged scale, and DoUpdate, given a time step by its caller, runs
 * whichever timed motion is active. Awake must cache the BoxCollider2D and SetupForUI must fill
 * the pool before any type change. Fall-back, intro, bounce and end-game motion all start from or
 * return to the shared rest position posTargetUnselected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Inspector-editable description of a piece kind: the shape in myType selects the layout in
/// TilePlaceable.ChangeToNewType, myColor tints every shown sub-tile, and myNumTiles bounds the
/// random sub-tile chosen for a diamond.
/// </summary>
[Serializable]
public class PlaceableType
{
    /// <summary>
    /// Shapes are numbered in bands by tile count: 0 and 1 for empty and single, 2 and 3 for two
    /// tiles, 10 to 15 for three, 20 to 26 for four and 30 to 32 for five.
    /// </summary>
    public enum TYPE
    {
        NONE = 0,
        ONE = 1,

        TWO_HORIZONTAL = 2,
        TWO_VERTICAL = 3,

        THREE_HORIZONTAL = 10,
        THREE_VERTICAL = 11,
        THREE_BOT_LEFT = 12,
        THREE_BOT_RIGHT = 13,
        THREE_TOP_LEFT = 14,
        THREE_TOP_RIGHT = 15,

        FOUR_SQUARE =20,
        FOUR_HORIZONTAL = 21,
        FOUR_VERTICAL=22,
        FOUR_T_LEFT=23,
        FOUR_T_UP=24,
        FOUR_T_RIGHT=25,
        FOUR_T_DOWN=26,

        FIVE = 30,
        FIVE_HORIZONTAL=31,
        FIVE_VERTICAL=32,   
    }

    public string myName;
    public TYPE myType;
    public Color myColor;
    public int myWeightInt;
    public int myWeightIntMax;
    [HideInInspector]
    public int myWeightCurrent;
    /// <summary>
    /// Number of sub-tiles in the shape; ChangeToNewType draws a random diamond sub-tile from 0 up
    /// to but not including this value, so it has to match the tiles the shape lays out.
    /// </summary>
    public int myNumTiles;
}

/// <summary>
/// Rest position and scale are posTargetUnselected and sizeTargetUnselected; the selected scale
/// applies while dragged, during the fall-back slide and during the end-game fling.
/// </summary>
public class TilePlaceable : MonoBehaviour
{
    public PlaceableType myType;

    [HideInInspector]
    public Color myColor = Color.white;

    /// <summary>
    /// Edge length of one board cell, set by SetupForUI; every sub-tile offset and collider size in
    /// ChangeToNewType is built from it plus the gap.
    /// </summary>
    [HideInInspector]
    public float sizeOfBoardTiles = 1 ;

    [HideInInspector]
    public BoxCollider2D myCollider;

    /// <summary>
    /// Uniform scale while resting at posTargetUnselected; 0.65 draws the piece at about two thirds
    /// of the size it has at sizeTargetSelected (1) while dragged.
    /// </summary>
    public float sizeTargetUnselected = 0.65f ;
	[HideInInspector]
    public float sizeTargetSelected = 1 ;
	/// <summary>
	/// Spacing added between neighbouring sub-tiles; with a cell of 1 and this 0.03, adjacent
	/// centres sit 1.03 apart.
	/// </summary>
	[HideInInspector]
    public float sizeTargetGap = 0.03f;

	/// <summary>
	/// Rest position in the parent's space, set by SetTargetPosition; every animation in DoUpdate
	/// starts from or settles on it.
	/// </summary>
	[HideInInspector]
    public Vector3 posTargetUnselected = Vector3.zero;

    [HideInInspector]
    public bool isBeingDragged;

	/// <summary>
	/// Where the piece was released after a failed drop; the fall-back lerp runs from here back to
	/// posTargetUnselected.
	/// </summary>
	[HideInInspector]
    public Vector3 posFallBackStartPos = Vector3.zero;
    /// <summary>
    /// Remaining intro time; DoUpdate only counts it down once animCountdownDelay has reached zero.
    /// </summary>
    [HideInInspector]
    public float animCountdownTime;
	[HideInInspector]
    public float animCountdownDelay=0.1f;
	[HideInInspector]
    public float animCountdownDuration=1.0f;

    /// <summary>
    /// Seconds the slide back takes after EndDraggingWithError; fallBackCountdown counts down from
    /// it, and while it is positive the intro and bounce branches of DoUpdate are skipped.
    /// </summary>
    public float fallBackDuration = 0.6f ;
    [HideInInspector]
    public float fallBackCountdown;

    public TileSingle myTilePrefab;
    /// <summary>
    /// Sub-tiles making up the current shape, in layout order; Hide, Show, recolouring and the
    /// end-game fling act only on these.
    /// </summary>
    [HideInInspector]
    public List<TileSingle> myActiveTiles = new List<TileSingle>();
    /// <summary>
    /// Five sub-tiles created by SetupForUI, enough for the largest shape; ChangeToNewType reuses
    /// them by index rather than spawning, and unused ones stay hidden.
    /// </summary>
    [HideInInspector]
    public List<TileSingle> myTilePool = new List<TileSingle>();

    /// <summary>
    /// True when the shape has an even number of tiles along that axis, which is when
    /// ChangeToNewType puts tile centres half a step off the piece centre; FOUR_T_UP is 2 tall and
    /// 3 wide, so isEvenVert is true and isEvenHoriz false.
    /// </summary>
    [HideInInspector]
    public bool isEvenVert;
    [HideInInspector]
    public bool isEvenHoriz;

	public bool isHidden = true ;

    /// <summary>
    /// Extent of the shape in cells, reset to 1 by each type change and raised by its case; FIVE
    /// gives 3 by 3.
    /// </summary>
    [HideInInspector]
    public int numVertTiles = 1;
    [HideInInspector]
    public int numHorizTiles = 1;

	/// <summary>
	/// Position the intro begins from; it must be set before StartAnimIn, which moves the piece
	/// there at once.
	/// </summary>
	[HideInInspector]
	public Vector3 animInStartPos = Vector3.zero;

	/// <summary>
	/// Random landing spot for the end-game slide, chosen by StartAnimEndGame.
	/// </summary>
	Vector3 endGameTargetPos = Vector3.one;

    /// <summary>
    /// Last status given to ToggleIsPlacableStatus; while false and the piece is idle, DoUpdate
    /// jitters it around its rest position.
    /// </summary>
    bool isPieceCurrentlyPlacable = true;

    /// <summary>
    /// Clips for the start of the end-game fling; one is picked at random, and an empty array plays
    /// nothing.
    /// </summary>
    public AudioClip[] audioEndGameAnimStarted;
    bool isEndGameAnimActive = false;
    float endGameAnimDuration;
    float endGameAnimTime;
    float endGameAnimDelay;

    /// <summary>
    /// Time left until the next bounce step; each step resets it to bounceUpdateTime, so with 0.15
    /// the piece moves about six or seven times a second.
    /// </summary>
    float bounceCountdown = 0.1f;
    public float bounceUpdateTime = 0.15f;
    /// <summary>
    /// Each bounce step moves up to maxBouncePerSec times bounceUpdateTime per axis (0.7 × 0.15 =
    /// 0.105), the piece stays near maxBounceDistance (0.12) of rest, and both are scaled by
    /// endingGameBounceMult (1.5) while the tile manager reports the end in progress.
    /// </summary>
    public float maxBouncePerSec = 0.7f;
    public float maxBounceDistance = 0.12f;
    public float endingGameBounceMult = 1.5f;

    public TileDiamond myAttachedDiamond;
    /// <summary>
    /// Pool index of the sub-tile holding myAttachedDiamond, or -1 for none; the unattach methods
    /// clear it together with myAttachedDiamond.
    /// </summary>
    public int myAttachedDiamondIndex = -1;

    // Use this for initialization
    void Awake()
    {
        // Cached first so SetupForUI, Hide, Show and ChangeToNewType can toggle and resize the
        // collider; they need a BoxCollider2D on this same object.
        myCollider = GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Prepares a fresh piece: stores sizes, clears drag, fall-back and intro timers, and builds
    /// the pool that ChangeToNewType indexes, so it must run before the first type change.
    /// </summary>
    public void SetupForUI(float sizeOfBoardTilesNew, float sizeTargetGapNew)
    {
        this.sizeOfBoardTiles = sizeOfBoardTilesNew;
        sizeTargetSelected = 1 ;
        sizeTargetGap = sizeTargetGapNew;

        myCollider.enabled = true;
        isBeingDragged = false;
        fallBackCountdown = 0;
        posFallBackStartPos = Vector3.zero;


        animCountdownTime = 0;
        // Zeroing the delay overrides the field's 0.1 default, so the intro waits only if
        // StartAnimIn later sets a delay.
        animCountdownDelay = 0;

        // Returning here leaves myTilePool empty, so no later shape layout has sub-tiles to index.
        if (myTilePrefab == null)
        {
            Debug.LogError("myTilePrefab == null on TilePlaceable. GAME WILL FAIL");
            return;
        }
        // Five matches the largest shape; each sub-tile starts hidden at the piece centre,
        // parented so it moves and scales with the piece, and is named with a 1-based number.
        for (int i = 0; i < 5; i++)
        {
            TileSingle singleTile = GameObject.Instantiate(myTilePrefab);
            singleTile.InitializeAfterSpawn(i, 0, 0, 0, sizeOfBoardTiles);
            singleTile.transform.parent = this.transform;
            singleTile.name = "Placeable [" + this.name + "] SubTile [" + (i + 1) + "]";
            singleTile.Hide();
            myTilePool.Add(singleTile);
        }
    }

    /// <summary>
    /// Moves the piece and records the spot as its rest position in one step, so later animations
    /// return exactly here.
    /// </summary>
    public void SetTargetPosition(Vector3 targetPosNew)
    {
        this.transform.localPosition = targetPosNew;
        posTargetUnselected = targetPosNew;
    }

    /// <summary>
    /// Jumps to animInStartPos and arms the intro; DoUpdate then waits animDelayNew seconds before
    /// easing the piece to posTargetUnselected over animDurationNew seconds.
    /// </summary>
    public void StartAnimIn(float animDelayNew, float animDurationNew)
    {
        this.transform.localPosition = animInStartPos;
        animCountdownDuration = animDurationNew;
        animCountdownTime = animCountdownDuration;
        animCountdownDelay = animDelayNew;
    }

    /// <summary>
    /// Starts the end-game sequence from the rest position; DoUpdate flings the sub-tiles once the
    /// delay runs out, slides the piece toward a random target, then hides it.
    /// </summary>
    public void StartAnimEndGame(float endGameAnimDelayNew, float animEndGameDurationNew, int myIndex)
    {
        this.transform.localPosition = posTargetUnselected;
        endGameAnimDuration = animEndGameDurationNew;
        endGameAnimTime = animEndGameDurationNew;

        // The added 0.01 keeps the delay positive, so DoUpdate's delay branch runs at least once
        // and performs the fling even when zero is passed.
        endGameAnimDelay = endGameAnimDelayNew + 0.01f;
        isEndGameAnimActive = true;

        // The target keeps z, shifts x by up to one unit either way and scales y by 0.6 to 0.8; a
        // rest y of -3 lands between -2.4 and -1.8, and a rest y of 0 stays at 0.
        endGameTargetPos = new Vector3(UnityEngine.Random.Range(-1f, 1f) + posTargetUnselected.x, UnityEngine.Random.Range(0.6f, 0.8f) * posTargetUnselected.y, posTargetUnselected.z);
    }

    /// <summary>
    /// The delta is added to localPosition without clamping, so it must be given in the parent's
    /// space.
    /// </summary>
    public void HandlePlayerDraggedDelta(Vector3 delta)
    {
        this.transform.localPosition += delta;
    }

    /// <summary>
    /// Acts only on a real change; when the piece becomes placeable while no drag, fall-back, intro
    /// delay or end-game animation is running, it snaps back to rest to remove any bounce offset.
    /// Becoming unplaceable just lets DoUpdate start bouncing.
    /// </summary>
    public void ToggleIsPlacableStatus(bool newLegalStatus)
    {
        if(isPieceCurrentlyPlacable != newLegalStatus)
        {
            isPieceCurrentlyPlacable = newLegalStatus;

            if(isBeingDragged == false && fallBackCountdown <= 0 && animCountdownDelay <= 0 && isEndGameAnimActive == false)
            {
                if(isPieceCurrentlyPlacable == true)
                {
                    this.transform.localPosition = posTargetUnselected;
                }
            }
        }
    }

    /// <summary>
    /// Hides only the active sub-tiles, since pooled spares are already hidden, and disables the
    /// collider so the piece no longer receives collider hits.
    /// </summary>
    public void Hide()
    {
        int numTiles = myActiveTiles.Count;
        for(int i = 0; i < numTiles; i++)
        {
            myActiveTiles[i].Hide();
        }
        myCollider.enabled = false;
        isHidden = true;
    }

    /// <summary>
    /// Reverse of Hide over the same active sub-tiles, re-enabling the collider.
    /// </summary>
    public void Show()
    {
        int numTiles = myActiveTiles.Count;
        for (int i = 0; i < numTiles; i++)
        {
            myActiveTiles[i].Show();
        }
        myCollider.enabled = true;
        isHidden = false;
    }

    /// <summary>
    /// Reapplies the current type's colour to the shown sub-tiles, for use after myType.myColor
    /// changes without a shape change.
    /// </summary>
    public void HandleTypeColorChange()
    {
        myColor = myType.myColor;
        int numSubTiles = myActiveTiles.Count;
        for(int i = 0; i < numSubTiles; i++)
        {
            myActiveTiles[i].mySprite.color = myColor;
        }
    }

    /// <summary>
    /// Rebuilds the piece for a new shape: hides and drops the current sub-tiles, then the matching
    /// case places pooled sub-tiles at offsets, sizes the collider and sets the even flags and
    /// extents, and finally attaches the diamond if one is given. Pass -1 as diamondAttachIndex to
    /// pick a random sub-tile.
    /// </summary>
    public void ChangeToNewType(PlaceableType myTypeNew, TileDiamond diamondToAttach, int diamondAttachIndex)
    {
        // With a cell of 1 and a gap of 0.03: sizeUnit 1.03 is the centre-to-centre spacing,
        // sizeCenterToGap 0.515 is half of it for axes with an even count, and the default
        // collider is 3.09 wide by 4.12 tall.
        float sizeUnit = sizeOfBoardTiles + sizeTargetGap;
        float sizeGap = sizeTargetGap * 0.5f;
        float centerOffset = sizeOfBoardTiles * 0.5f;
        float sizeCenterToGap = sizeGap + centerOffset;
        // These defaults stay in effect on any axis a case does not override; ONE keeps both.
        float boxCollSizeHoriz = sizeUnit * 3f;
        float boxCollSizeVert = sizeUnit * 4f;

        // Old tiles are hidden before the list is cleared, otherwise sub-tiles the new shape
        // doesn't reuse would stay visible.
        int numTiles = myActiveTiles.Count;
        for(int i = 0; i < numTiles; i++)
        {
            myActiveTiles[i].Hide();
        }
        myActiveTiles.Clear();

        myType = myTypeNew;
        myColor = myType.myColor;
        // Extents reset here so each case sets only the axes it widens.
        numVertTiles = 1;
        numHorizTiles = 1;
        switch (myType.myType)
        {
            #region none

            // NONE shows nothing and keeps the previous collider size and even flags.
            case PlaceableType.TYPE.NONE:
                {
                
                }
                break;

            #endregion

            #region 1

            case PlaceableType.TYPE.ONE:
                    // The third and fourth arguments of InitializeAfterSpawn carry each sub-tile's
                    // offset: the third changes along horizontal shapes and the fourth along
                    // vertical ones; a single tile sits at the centre.
                    myTilePool[0].InitializeAfterSpawn(0, 0, 0, 0, sizeOfBoardTiles);
                    myTilePool[0].ShowWithColor(myColor);
                    myActiveTiles.Add(myTilePool[0]);
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = false;
                break;

            #endregion

            #region 2

            // Two cells side by side at x = -0.515 and +0.515 with the worked numbers, so their
            // centres are 1.03 apart; the collider widens to 4 cells.
            case PlaceableType.TYPE.TWO_HORIZONTAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, 0, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = true;
                numHorizTiles = 2;
                break;

            case PlaceableType.TYPE.TWO_VERTICAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, 0, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                boxCollSizeVert = 4f * sizeOfBoardTiles;
                myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = false;
                numVertTiles = 2;
                break;
            #endregion

            #region 3

            // Odd count: the middle tile sits on the centre and the others one sizeUnit below and
            // above, so isEvenVert stays false; the collider height becomes 3.5 cells.
            case PlaceableType.TYPE.THREE_VERTICAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, 0, -sizeUnit, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, 0, +sizeUnit, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                boxCollSizeVert = 3.5f * sizeOfBoardTiles;
                myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = false;
                numVertTiles = 3;
                break;

            case PlaceableType.TYPE.THREE_HORIZONTAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeUnit, 0, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0f, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, +sizeUnit, 0, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = false;
                numHorizTiles = 3;
                break;

            // L-shapes use the 2 by 2 grid at ±sizeCenterToGap and leave out one corner, here the
            // top right; every three-tile L has a 4 by 4 cell collider.
            case PlaceableType.TYPE.THREE_BOT_LEFT:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, -sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    boxCollSizeVert = boxCollSizeHoriz;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = true;
                numVertTiles = 2;
                numHorizTiles = 2;
                break;

            // Empty corner is the top left.
            case PlaceableType.TYPE.THREE_BOT_RIGHT:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    boxCollSizeVert = boxCollSizeHoriz;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = true;
                numVertTiles = 2;
                numHorizTiles = 2;
                break;

            // Empty corner is the bottom right.
            case PlaceableType.TYPE.THREE_TOP_LEFT:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, -sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    boxCollSizeVert = boxCollSizeHoriz;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = true;
                numVertTiles = 2;
                numHorizTiles = 2;
                break;

            // Empty corner is the bottom left.
            case PlaceableType.TYPE.THREE_TOP_RIGHT:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    boxCollSizeVert = boxCollSizeHoriz;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = true;
                numVertTiles = 2;
                numHorizTiles = 2;
                break;
            #endregion

            #region 4

            // All four corners of the 2 by 2 grid, so both axes are even.
            case PlaceableType.TYPE.FOUR_SQUARE:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, sizeCenterToGap, +sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, -sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, sizeCenterToGap, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);


                boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                boxCollSizeVert = boxCollSizeHoriz;
                myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = true;
                numVertTiles = 2;
                numHorizTiles = 2;
                break;

            // Inner pair at ±0.515 and outer pair one sizeUnit further out, at ±1.545 with the
            // worked numbers; the collider is 5 cells wide.
            case PlaceableType.TYPE.FOUR_HORIZONTAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap -sizeUnit, 0 , sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, -sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, sizeCenterToGap + sizeUnit, 0f, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);

                boxCollSizeHoriz = 5f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = true;
                numHorizTiles = 4;
                break;

            // Same spacing as FOUR_HORIZONTAL on the vertical axis, with a 5-cell tall collider.
            case PlaceableType.TYPE.FOUR_VERTICAL:
                myTilePool[0].InitializeAfterSpawn(0, 0, 0, -sizeCenterToGap - sizeUnit, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, 0, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, 0, sizeCenterToGap + sizeUnit, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                    boxCollSizeVert = 5f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = false;
                numVertTiles = 4;
                break;

            // T-shapes put a row of three at -1.03, 0 and +1.03 on one axis, half a step off
            // centre on the other, with the fourth tile half a step on the opposite side of the
            // middle; here the row is below and the stem points up.
            case PlaceableType.TYPE.FOUR_T_UP:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeUnit, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeUnit, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, 0, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = false;
                numVertTiles = 2;
                numHorizTiles = 3;
                break;

            // Row above, stem pointing down.
            case PlaceableType.TYPE.FOUR_T_DOWN:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeUnit, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeUnit, sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, 0, -sizeCenterToGap, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = true;
                    isEvenHoriz = false;
                numVertTiles = 2;
                numHorizTiles = 3;
                break;

            // Column of three on the left, stem pointing right, so the horizontal axis is the even
            // one.
            case PlaceableType.TYPE.FOUR_T_RIGHT:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeCenterToGap, sizeUnit, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, -sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, -sizeCenterToGap, -sizeUnit, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = true;
                numVertTiles = 3;
                numHorizTiles = 2;
                break;

            // Column of three on the right, stem pointing left.
            case PlaceableType.TYPE.FOUR_T_LEFT:
                myTilePool[0].InitializeAfterSpawn(0, 0, sizeCenterToGap, sizeUnit, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, sizeCenterToGap, -sizeUnit, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, -sizeCenterToGap, 0f, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                    boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = true;
                numVertTiles = 3;
                numHorizTiles = 2;
                break;
            #endregion

            #region 5

            // Plus shape: a centre tile with one neighbour a full sizeUnit away in each direction,
            // so both axes are odd and the collider is 4 by 4 cells.
            case PlaceableType.TYPE.FIVE:
                myTilePool[0].InitializeAfterSpawn(0, 0, -sizeUnit, 0f, sizeOfBoardTiles);
                myTilePool[0].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[0]);
                myTilePool[1].InitializeAfterSpawn(0, 0, 0f, 0f, sizeOfBoardTiles);
                myTilePool[1].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[1]);
                myTilePool[2].InitializeAfterSpawn(0, 0, +sizeUnit, 0f, sizeOfBoardTiles);
                myTilePool[2].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[2]);
                myTilePool[3].InitializeAfterSpawn(0, 0, 0f, -sizeUnit, sizeOfBoardTiles);
                myTilePool[3].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[3]);
                myTilePool[4].InitializeAfterSpawn(0, 0, 0f, +sizeUnit, sizeOfBoardTiles);
                myTilePool[4].ShowWithColor(myColor);
                myActiveTiles.Add(myTilePool[4]);

                boxCollSizeHoriz = 4f * sizeOfBoardTiles;
                boxCollSizeVert = 4f * sizeOfBoardTiles;
                    myCollider.size = new Vector2(boxCollSizeHoriz, boxCollSizeVert);
                    isEvenVert = false;
                    isEvenHoriz = false;
                numVertTiles = 3;
                numHorizTiles = 3;
                break;

            #endregion

            default:
                break;
        }

        // Reset first so the index reads -1 unless an attach below succeeds.
        myAttachedDiamondIndex = -1;
        if(diamondToAttach != null)
        {
            int placementSubTile = diamondAttachIndex;
            if(placementSubTile == -1)
            {
                // Unity's integer Random.Range excludes the maximum, so with myNumTiles 4 this
                // picks 0 to 3, matching the four pool slots a four-tile shape fills.
                placementSubTile = UnityEngine.Random.Range(0, myType.myNumTiles);
            }

            // Only a sub-tile whose sprite is currently enabled takes the diamond; otherwise
            // nothing is attached.
            if(myTilePool[placementSubTile].mySprite.enabled == true)
            {
                myTilePool[placementSubTile].AttachDiamond(diamondToAttach);
                myAttachedDiamond = diamondToAttach;
                myAttachedDiamondIndex = placementSubTile;
            }
        }
    }

    /// <summary>
    /// Detaches the diamond from its sub-tile and clears both references when the index is in pool
    /// range, returning the diamond held before the call.
    /// </summary>
    public TileDiamond UnattachDiamond()
    {
        TileDiamond diamondOut = myAttachedDiamond;

        if(myAttachedDiamondIndex >= 0 && myAttachedDiamondIndex < myTilePool.Count)
        {
            myTilePool[myAttachedDiamondIndex].UnattachDiamond();
            myAttachedDiamondIndex = -1;
            myAttachedDiamond = null;
        }

        return diamondOut;
    }

    /// <summary>
    /// Same return and clearing as UnattachDiamond but without calling the sub-tile's
    /// UnattachDiamond, so only this piece forgets the diamond.
    /// </summary>
    public TileDiamond UnattachDiamondFromAMove()
    {
        TileDiamond diamondOut = myAttachedDiamond;

        if (myAttachedDiamondIndex >= 0 && myAttachedDiamondIndex < myTilePool.Count)
        {
            myAttachedDiamondIndex = -1;
            myAttachedDiamond = null;
        }

        return diamondOut;
    }

    /// <summary>
    /// Snaps straight to rest position and scale without animating; timers are left as they are.
    /// </summary>
    public void ForceToUnselectedPosAndScale()
    {
        this.transform.localPosition = posTargetUnselected;
        this.transform.localScale = new Vector3(sizeTargetUnselected, sizeTargetUnselected, 1f);
    }

    /// <summary>
    /// Grows to full size for dragging; the flag blocks bouncing and the snap in
    /// ToggleIsPlacableStatus until a drag end method clears it.
    /// </summary>
    public void StartDragging()
    {
        this.transform.localScale = new Vector3(sizeTargetSelected, sizeTargetSelected, 1f);
        isBeingDragged = true;
    }

    /// <summary>
    /// Starts the fall-back from wherever the piece was dropped; it keeps its dragged scale until
    /// DoUpdate shrinks it over fallBackDuration.
    /// </summary>
    public void EndDraggingWithError()
    {
        isBeingDragged = false;
        fallBackCountdown = fallBackDuration;
        posFallBackStartPos = this.transform.localPosition;
    }

    /// <summary>
    /// A successful drop returns the piece to rest at small scale and hides it at once; the zero
    /// countdown means no fall-back slide runs.
    /// </summary>
    public void EndDraggingWithSuccess()
    {
        isBeingDragged = false;
        fallBackCountdown = 0;
        posFallBackStartPos = this.transform.localPosition;
        this.transform.localPosition = posTargetUnselected;
        this.transform.localScale = new Vector3(sizeTargetUnselected, sizeTargetUnselected, 1f);
        Hide();
    }

	/// <summary>
	/// Advances at most one of fall-back, intro delay, intro glide or bounce per call, in that
	/// priority, then the end-game animation independently; the caller supplies deltaTime, so
	/// nothing moves unless it is called each frame.
	/// </summary>
	public void DoUpdate(float deltaTime)
	{
		if(fallBackCountdown > 0)
		{
			fallBackCountdown -= deltaTime;
			if(fallBackCountdown <= 0)
			{
				this.transform.localPosition = posTargetUnselected;
				this.transform.localScale = new Vector3(sizeTargetUnselected, sizeTargetUnselected, 1f);
			}
			else
			{
				// Progress runs from 1 at release to 0 at rest and the lerp goes from rest toward
				// the release point, so the piece starts where it was dropped; with 0.6 seconds,
				// 0.3 seconds in gives progress 0.5 before easing.
				float currProgress = fallBackCountdown / fallBackDuration;
				float currProgressEase = GardavioEasing.EaseInOut(currProgress, MeEasingType.Cubic);
				this.transform.localPosition = Vector3.Lerp(posTargetUnselected, posFallBackStartPos, currProgressEase);
            
				// Scale follows the same eased progress, from sizeTargetSelected at release down
				// to sizeTargetUnselected.
				float currScale = GardavioUtils.LerpFloat(sizeTargetUnselected, sizeTargetSelected, currProgressEase);
				this.transform.localScale = new Vector3(currScale, currScale, 1f);
			}
		}
		else if(animCountdownDelay > 0)
		{
			// The frame that uses up the delay does not also advance the glide; that starts on the
			// next call.
			animCountdownDelay -= deltaTime;
		}
		else if(animCountdownTime > 0)
		{
			animCountdownTime -= deltaTime;
			// If the time lands exactly on 0 the else branch lerps with progress 0, which already
			// gives posTargetUnselected.
			if(animCountdownTime < 0)
			{
				this.transform.localPosition = posTargetUnselected;
			}
			else
			{
				// Same reversed progress as the fall-back, moving from animInStartPos to rest.
				float currProgress = animCountdownTime / animCountdownDuration;
				float currProgressEase = GardavioEasing.EaseInOut(currProgress, MeEasingType.Cubic);
				this.transform.localPosition = Vector3.Lerp(posTargetUnselected, animInStartPos, currProgressEase);

			}
			}
        else if(isPieceCurrentlyPlacable == false && isBeingDragged == false && isEndGameAnimActive == false)
        {       //Bounce
            // Steps only when the countdown expires rather than every frame, so step size and rate
            // don't depend on frame rate.
            bounceCountdown -= deltaTime;
            if(bounceCountdown <= 0)
            {
                float leftRightMult = 1;
                if(GameManager.Inst().tileManager.endIsInProgress == true)
                {
                    leftRightMult = endingGameBounceMult;
                }
                // A random step of up to ±0.105 with default tuning, or ±0.1575 while the end is
                // in progress.
                float xDif = UnityEngine.Random.Range(-maxBouncePerSec, maxBouncePerSec) * bounceUpdateTime * leftRightMult;
                float xNew = this.transform.localPosition.x + xDif;
                // A step past the limit places the piece at the limit and pulls it back by twice
                // the step: with rest x 0, current x 0.1 and a step of 0.05, 0.15 passes 0.12, so
                // x becomes 0.12 - 0.1 = 0.02.
                if(xNew < posTargetUnselected.x - maxBounceDistance * leftRightMult)
                {
                    xNew = posTargetUnselected.x - maxBounceDistance * leftRightMult - (2 * xDif);
                }
                else if(xNew > posTargetUnselected.x + maxBounceDistance * leftRightMult)
                {
                    xNew = posTargetUnselected.x + maxBounceDistance * leftRightMult - (2 * xDif);
                }

                // The y axis uses the same step and reflection rules, chosen independently of x.
                float yDif = UnityEngine.Random.Range(-maxBouncePerSec, maxBouncePerSec) * bounceUpdateTime*leftRightMult;
                float yNew = this.transform.localPosition.y + yDif;
                if (yNew < posTargetUnselected.y - maxBounceDistance * leftRightMult)
                {
                    yNew = posTargetUnselected.y - maxBounceDistance * leftRightMult - (2 * yDif);
                }
                else if (yNew > posTargetUnselected.y + maxBounceDistance * leftRightMult)
                {
                    yNew = posTargetUnselected.y + maxBounceDistance * leftRightMult - (2 * yDif);
                }
                this.transform.localPosition = new Vector3(xNew, yNew, this.transform.localPosition.z);

                bounceCountdown = bounceUpdateTime;
            }
        }

        // Runs even when a branch above has already moved the piece this frame.
        if (isEndGameAnimActive == true)
        {
            // ------ END GAME ANIM ------------

            if (endGameAnimDelay >= 0)
            {
                endGameAnimDelay -= deltaTime;
                if(endGameAnimDelay < 0)
                {       // Start the anim with the flinging of the tiles
                    // Fling start: play a random clip if any, grow to selected scale, and give
                    // each active sub-tile a random velocity, x from -1.2 to 1.2 and y from -0.6
                    // to 0.3, which HandleEndGameUpdateForVelocity applies below.
                    if(this.audioEndGameAnimStarted.Length > 0)
                    {
                        int rand = UnityEngine.Random.Range(0, this.audioEndGameAnimStarted.Length);
                        GameManager.Inst().audioManager.PlayOneShot(this.audioEndGameAnimStarted[rand]);
                    }
                    this.transform.localScale = new Vector3(this.sizeTargetSelected, this.sizeTargetSelected, 1);

                    int count = this.myActiveTiles.Count;
                    for (int i = 0; i < count; i++)
                    {
                        this.myActiveTiles[i].tempAnimVelocity = new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), UnityEngine.Random.Range(-0.6f, 0.3f), 0);
                        
                    }

                }
            }
            else if (endGameAnimTime > 0)
            {
                endGameAnimTime -= deltaTime;
                // Progress climbs from 0 to 1 as time runs out; with a duration of 2 and 0.5 left
                // it is 0.75 before easing.
                float animPercent = 1f - (endGameAnimTime / endGameAnimDuration);
                float animPercentEase = GardavioEasing.EaseOut(animPercent, MeEasingType.Cubic);
                this.transform.localPosition = Vector3.Lerp(posTargetUnselected, endGameTargetPos, animPercentEase);

                int count = this.myActiveTiles.Count;
                for(int i = 0; i < count; i++)
                {
                    this.myActiveTiles[i].HandleEndGameUpdateForVelocity(deltaTime);
                }
                
            }
            else
            {
                // When time is up the piece returns to rest at unselected scale and hides, which
                // also disables its collider.
                isEndGameAnimActive = false;
                this.transform.localScale = new Vector3(this.sizeTargetUnselected, this.sizeTargetUnselected, 1);
                this.transform.localPosition = posTargetUnselected;
                Hide();
            }

                    // ------ END END GAME ANIM ------------
        }
    }
}
