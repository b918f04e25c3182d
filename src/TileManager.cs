// General gameplay struture is in the GameManager class.
//
// This class manages all of the game play after the game has been started.
// Some of its responsiblities include:
//
// Taking note of all the prefabs necessary during the game play
// Spawning and setting up elements needed during the game play (such as the placeables)
// Handle how the game moves from mode to mode (establish a tutorial, for example)

using UnityEngine;
using System.Collections.Generic;
using System;
using Gardavio;

/// <summary>
/// Owns the 8 by 8 grid of TileSingle objects, the three TilePlaceable slots, the drop highlight
/// and a pool of TileDiamond objects, and advances all of them from DoUpdate. A drag runs
/// HandlePlaceableTapped, then HandlePlayerDraggedTouchThisFrame on every frame of movement, then
/// HandlePlayerNotTouchingScreen. That last handler fills the tiles, calls CheckAndClearRowCol for
/// scoring and calls CheckAndUpdatePlaceables for a refill. A timed legality poll in DoUpdate
/// starts the end sequence once no visible piece fits anywhere on the board.
/// </summary>
public class TileManager : MonoBehaviour
{
    /// <summary>
    /// Board side length, used by every grid loop, bounds test and save key. CreateAndSetupTiles
    /// centres the board with a fixed factor of 3.5, which is (8 - 1) / 2 and is not derived from
    /// this value, so a different size needs both changed together.
    /// </summary>
    public static readonly int NUM_ROWSCOLS = 8;

    /// <summary>
    /// Cached in Start from GameManager.Inst(). Initialize and almost every method after it
    /// dereference it, so Start must have run before Initialize is called.
    /// </summary>
    private GameManager gm;

    public ParticleSystem mainParticleSystem;
    /// <summary>
    /// The system that is currently playing. SwitchToParticleSystem tracks it so it can stop and
    /// clear it before starting another one.
    /// </summary>
    private ParticleSystem activeParticleSystem;

    // AUDIO CLIPS
    public AudioClip audioMainMenuMusic;
    public AudioClip[] audioGameMusic;
    /// <summary>
    /// Indexed 0 to 3 by CheckAndClearRowCol, one clip per cleared line up to four, so it needs at
    /// least four entries. Entry 0 also plays at the end of the daily reward animation.
    /// </summary>
    public AudioClip[] audioRowColCleared;
    public AudioClip audioPlacedPiece;
    public AudioClip audioPickedUpPlaceable;
    public AudioClip audioPlacedError;
    public AudioClip audioGameOver;
    public AudioClip audioClearedAllPieces;
    public AudioClip audioWhenPieceIsLegal;
    /// <summary>
    /// Spacing in seconds between the staged line-clear sounds. It also sets the length of each
    /// tile's clear animation, the delay step between cleared lines (capped at three steps), the
    /// length of each score punch stage and the spacing between reward diamonds from one tile.
    /// </summary>
    public float audioDelayBetweenRowSounds = 0.4f;
    /// <summary>
    /// Seconds left before another legal-snap sound may play. DoUpdate counts it down, and the drag
    /// handler resets it to delayBeforeNextLegalPieceAudioMax after each sound, so rapid snapping
    /// across cells plays at most one sound per 0.3 s with the default.
    /// </summary>
    public float delayBeforeNextLegalPieceAudio = 0.0f;
    public float delayBeforeNextLegalPieceAudioMax = 0.3f;

    public float volumeMainMenuMusic = 0.7f;
    public float volumeGameMusic = 1f;

    [HideInInspector]
    // NOTE - unfortunately there is sort of a "backdoor" to access this score. There
    // are methods that assume that they are working with the score, and they require this
    // score to be not null. Those are:
    // 1.) CheckAndclearRowCol
    // Anyway, you should only modify this score after checking if it's null. It's just too
    // much boilerplate otherwise.
    public float gameScore = -1f;
    /// <summary>
    /// Points per clear, indexed by min(combo, 4) minus 1. The floaty score text also steps through
    /// entries 0 up to that index, so four entries are required.
    /// </summary>
    public float[] scoreForNumRows; 

    /// <summary>
    /// Indexed [column, row]: the first index follows x and the second follows y, with [0,0] at the
    /// smallest x and y that CreateAndSetupTiles assigns.
    /// </summary>
    public TileSingle[,] theTiles = new TileSingle[NUM_ROWSCOLS, NUM_ROWSCOLS];
    // Theres a potential list that we'll use to move them along until they die. 
    private List<TileSingle> theTilesAnimating = new List<TileSingle>();
    /// <summary>
    /// Tiles whose clear animation finished during the DoUpdate loop are gathered here and removed
    /// after the loop, so the loop's indices stay valid while it runs.
    /// </summary>
    private List<TileSingle> theTilesTempDeletionList = new List<TileSingle>();
    public float tileDesignSize = 50f;
    public float tileDesignGap = 3f;
    /// <summary>
    /// Sizes actually used for layout, snapping and reward spacing; CreateAndSetupTiles copies them
    /// from the design values.
    /// </summary>
    private float tileActualSize = 50f;
    private float tileActualGap = 3f;
    public Color menuBackgroundColor;
    public Transform tileParent;

    public TileSingle tilePrefab;

    /// <summary>
    /// Tiles currently pulsing during block destroy mode. DoUpdate drives their pulse, the tap
    /// handler removes a tile it empties, and CleanUpAllPulsing stops and empties the list on game
    /// start, resume, ending and mode exit.
    /// </summary>
    private List<TileSingle> theTilesPulsingForBlockDestroy = new List<TileSingle>();
    public float tweenPulsingForBlockDestroyAnimTime = 0.7f;
    public float tweenPulsingForBlockDestroyAnimAmplitude = 0.4f;
    public float tweenPulsingForBlockDestroyRandIntervalMult = 2.5f;

    /// <summary>
    /// Vertical shift of the whole board. Tile placement adds it to every y, and drag snapping
    /// subtracts it before the grid lookup, then adds it back when positioning the highlight.
    /// </summary>
    public float tileYOffset = 0f;

    /// <summary>
    /// Board edges computed in CreateAndSetupTiles. With size 50 and gap 3 they are -210.5 and
    /// 210.5 on both axes; the Y edges are copied from the X edges, so they do not include
    /// tileYOffset.
    /// </summary>
    [HideInInspector]
    public float boardMinX;
    [HideInInspector]
    public float boardMaxX;
    [HideInInspector]
    public float boardMinY;
    [HideInInspector]
    public float boardMaxY;

    /// <summary>
    /// The three bottom slots. Index order matches the save keys and restore arrays, and the slots
    /// sit left to right at x -4, 0 and 4 with the default placeableXIncrement of 4.
    /// </summary>
    [HideInInspector]
    public List<TilePlaceable> placeables = new List<TilePlaceable>();
    public TilePlaceable placePrefab;
    public TilePlaceable placeSnapHighlightPrefab;

    /// <summary>
    /// CreateAndSetupTiles sets this to one full camera width along x, so each slot's anim-in start
    /// sits that far to the right of its resting spot.
    /// </summary>
    [HideInInspector]
    public Vector3 placeableAnimInOffset = Vector3.one;
    public float placeableBotYOffset = 2f;
    public float placeableXIncrement = 4f;
    public float placeableAnimInDuration = 1f;
    public float placeableAnimInPerItemDelay = 0.4f;
    public float placeableAnimPreDelay = 1f;
    /// <summary>
    /// Seconds until the current batch of placeables finishes sliding in. DoUpdate counts it down
    /// to 0, and DoBeginEndingTheGame copies it so the ending waits for the pieces to arrive.
    /// </summary>
    private float placeableAnimInCountdown = 0f;

    /// <summary>
    /// Snapped preview of the dragged piece. Its myType is also the shape CheckIfLegalAndFill tests
    /// and fills, so it must be switched to the dragged type before any legality test runs.
    /// </summary>
    [HideInInspector]
    public TilePlaceable dropHighlight;
    public Color dragHighlight = Color.white;
    public float dragYOffset = 1f;
    /// <summary>
    /// Grid anchor of the last legal snap during a drag, or -1 when the current position is illegal
    /// or off the board. On release the piece is placed only when both values are other than -1.
    /// </summary>
    public int dragLastLegalSnapX = -1;
    public int dragLastLegalSnapY = -1;

    /// <summary>
    /// Set on pickup and cleared on release. Refill and restore check it to force-end a drag in
    /// progress before they replace the pieces.
    /// </summary>
    public bool isCurrentlyDragging = false;

    /// <summary>
    /// Last known "every visible piece fits" state. The zap button bounce is toggled only when a
    /// check finds a value different from this one.
    /// </summary>
    [HideInInspector]
    public bool isAllPiecesLegal = true;

    /// <summary>
    /// The piece being dragged, or null. While it is non-null, no other piece can be picked up.
    /// </summary>
    public TilePlaceable curDraggingPlaceable;

    /// <summary>
    /// Floaty text reused across clears. A new clear aborts and restarts it instead of fetching
    /// another, so two quick clears never leave two score texts on screen.
    /// </summary>
    private FloatyUpgradeText specialScoreAnimText;
    /// <summary>
    /// specialScoreAnimStage runs from 1 up to specialScoreAnimNumStages, which is min(combo, 4),
    /// advancing one stage per audioDelayBetweenRowSounds.
    /// </summary>
    private int specialScoreAnimStage = 0;
    private int specialScoreAnimNumStages = 0;
    private bool specialScoreAnimIsActive = false;
    private float specialScoreStageCountdown = 0f;
    private Vector3 specialScoreStartPos = Vector3.zero;
    private Vector3 specialScoreEndPos = Vector3.zero;
    public float specialAnimPercentPreDelayRand = 0.3f;

    /// <summary>
    /// Daily reward animation state: how many diamonds are still to launch, whether a run is
    /// active, and timers that accumulate between launches and sounds.
    /// </summary>
    private int purchase10DayNumRemaining = 0;
    private bool purchase10DayIsActive = false;
    private float purchase10DayTimeSinceSpawn = 0f;
    private float purchase10DayTimeUntilAudio = 0f;
    public AudioClip purchase10DayAudioClip1;
    public AudioClip purchase10DayAudioClip2;
    public AudioClip purchase10DayAudioClip3;
    /// <summary>
    /// Seconds until the reward amount text appears. The value -1 keeps it idle; only the step from
    /// positive to zero or below shows the text, and it shows once.
    /// </summary>
    private float purchase10DayFlyTextCountdown = -1f;
    public float purchase10DayFlyTime = 1.5f;
    public float purchase10DayDelayAfterSpawn = 0.5f;
    public float purchase10DayTimeBetween = 0.2f;
    public float purchase10DayTimeBetweenAudio = 0.19f;
    /// <summary>
    /// Flying diamonds per daily reward. Each launch draws an entry from the diamond pool and
    /// launches nothing when the pool has no free entry.
    /// </summary>
    public int purchase10DayNumToSpawn = 50;
    private float purchase10DayMaxAnimTime = 0f;
    public Vector3 purchase10DayFlyTextOffset;


    /// <summary>
    /// Score range over which spawn weights move from myWeightInt to myWeightIntMax. At or below
    /// the easy score the fraction is 0; at or above the hard score it is 1.
    /// </summary>
    public float difficultyScoreEasy = 100f;
    public float difficultyScoreHard = 500f;
    public PlaceableType[] theTypes;
    /// <summary>
    /// Sentinel returned by type lookups that find nothing. Callers compare against this reference,
    /// not against TYPE.NONE.
    /// </summary>
    public PlaceableType theTypeNONE;
    /// <summary>
    /// Sum of myWeightCurrent over theTypes, rebuilt by RecomputeTypeWeights.
    /// GetRandomPlaceableType draws an integer below it, so it must be refreshed whenever the
    /// weights change.
    /// </summary>
    [HideInInspector]
    public int totalTypeWeightInt;

    /// <summary>
    /// Set by the first clear and saved with the prefs. While it is false, a new game builds the
    /// tutorial board instead of a normal batch.
    /// </summary>
    [HideInInspector]
    public bool isTutorialCompleted = false;
    public PlaceableType.TYPE tutorialFirstFillType = PlaceableType.TYPE.FOUR_SQUARE;
    /// <summary>
    /// Resolved from tutorialFirstFillType in Initialize; it stays null if no entry in theTypes
    /// matches.
    /// </summary>
    private PlaceableType tutorialFirstFill;
    /// <summary>
    /// Step 1 waits with the hand hidden, step 2 shows it still, step 3 moves it, and any later
    /// step holds it at the end.
    /// </summary>
    private int tutorialCurStep = 1; // aka the attract animation step
    public float tutorialAnimPreDelayTime = 2f;
    public float tutorialAnimFirstShowTime = 1.25f;
    public float tutorialAnimTravelTime = 2.5f;
    public float tutorialAnimEndHoldTime = 1.0f;
    private float tutorialAnimCurTime = 0f;

    /// <summary>
    /// Added to both endpoints of the hand's path.
    /// </summary>
    public Vector3 tutorialHandPosOffset = new Vector3(2f, 0f, -2f);
    private bool tutorialIsAnimatingHand = false;
    private Vector3 tutorialHandStartPos;
    private Vector3 tutorialHandEndPos;
    public SpriteRenderer tutorialHand;

    /// <summary>
    /// Step 1 wait of the ending, copied from placeableAnimInCountdown.
    /// </summary>
    private float endAllowPlaceablesToAppearDelay = 0f;
    public float endPlayerZapAllowedReactionTime = 8.5f;
    public float endBetweenPlaceableDelay = 0.3f;
    public float endInitialDelayTime = 0.3f;
    public float endPlaceableRiseUpTime = 0.5f;
    private float endComputedFlyUpTime = 0f;
    /// <summary>
    /// Step 1 waits for the pieces, step 2 waits out the reaction time, and step 3 waits for the
    /// rise-up animation before the game ends.
    /// </summary>
    private int endGameCurStep = 1;
    [HideInInspector]
    public float endCurTime = 0f;
    /// <summary>
    /// Step 2 wait: endPlayerZapAllowedReactionTime if a zap or shuffle remains, otherwise
    /// endInitialDelayTime.
    /// </summary>
    private float endGameEndPhase2Time = 0f;
    [HideInInspector]
    public bool endIsInProgress = false;
    public AudioClip endAudioTappingSound;
    public AudioClip endAudioLongTappingSound;
    public AudioClip endAudioExplosion;

    /// <summary>
    /// Seconds until the next legality poll. It starts at 1 and is reset to 0.4 each time it runs
    /// out.
    /// </summary>
    private float legalityCheckCountdown = 1f;

    /// <summary>
    /// Count of hidden reset presses; DoUpdate zeroes it after 2 seconds pass without a new press.
    /// </summary>
    private int debugNumTimesPressedHiddenReset = 0;
    public int debugNumHiddenPressesNeeded = 4;
    private float debugTimeSinceLastPress = 0f;

    /// <summary>
    /// Diamond spawn counter. Each slot filled while diamonds are supported lowers
    /// numPiecesUntilNextDiamond by pieceValueForNextDiamond times the upgrade multiplier, and
    /// reaching zero puts a diamond on that piece.
    /// </summary>
    public float pieceValueForNextDiamond = 1f;
    public float numPiecesUntilNextDiamond = 15f;

    /// <summary>
    /// Position in randomishNumPiecesBetweenDiamonds used for the last refill of the counter. It is
    /// advanced and wrapped before each read, and saved with the prefs.
    /// </summary>
    private int randomishNumPiecesBetweenDiamondsLastIndex;
    public float[] randomishNumPiecesBetweenDiamonds;

    public TileDiamond diamondPrefab;
    /// <summary>
    /// Pool of diamonds. Only the first numDiamondPrefabs entries are created and searched, so that
    /// count must not exceed the array length of 30.
    /// </summary>
    public TileDiamond[] diamonds = new TileDiamond[30];
    public int numDiamondPrefabs = 10;

    /// <summary>
    /// Added to previousDiamondChanceFailedBonus after each game start that rolls no diamond; a
    /// successful roll resets the carried bonus to 0.
    /// </summary>
    public float nextBonusForFailedDiamondChance = 0.08f;
    private float previousDiamondChanceFailedBonus = 0f;

    // animating diamond gui objects
    private List<TileDiamond> diamondsAnimating = new List<TileDiamond>();
    /// <summary>
    /// Same deferred-removal pattern as the tile list: finished diamonds are removed after the
    /// update loop.
    /// </summary>
    private List<TileDiamond> diamondsTempDeletionList = new List<TileDiamond>();

    /// <summary>
    /// Scratch results of one CheckAndClearRowCol call: whether each column and each row is full,
    /// plus the tiles whose diamonds the clear collected.
    /// </summary>
    private bool[] tempRowsCleared = new bool[NUM_ROWSCOLS];
    private bool[] tempColsCleared = new bool[NUM_ROWSCOLS];
    private List<TileSingle> tempTilesClearedThatHadDiamonds = new List<TileSingle>();

    /// <summary>
    /// Restore buffers. LoadPrefsAndReconfigure fills them, and RestoreTilesFromSaveData and
    /// RestorePlaceablesFromSaveData consume them, so reading the prefs is kept separate from
    /// rebuilding the board.
    /// </summary>
    private PlaceableType.TYPE[,] restoreSaveTileData = new PlaceableType.TYPE[NUM_ROWSCOLS, NUM_ROWSCOLS];
    private bool[,] restoreSaveDiamondData = new bool[NUM_ROWSCOLS, NUM_ROWSCOLS];
    private PlaceableType.TYPE[] restoreSavePlaceableData = new PlaceableType.TYPE[3];
    /// <summary>
    /// Per slot, which cell of the piece carries a diamond, or -1 for none. The index follows the
    /// cell order CheckIfLegalAndFill uses for pieceIndexToCheck.
    /// </summary>
    private int[] restoreSavePlaceableDiamondData = new int[] { -1, -1, -1 };

    public AudioClip audioGlassExplodePart1;
    public AudioClip audioGlassExplodePart2;
    /// <summary>
    /// Seconds until the second half of the glass explosion sound. A block destroy tap sets it to
    /// 0.5 and DoUpdate plays the clip when it runs out.
    /// </summary>
    private float audioGlassExplodeCountdown = 0f;

    public ExplodeGlass[] explodeGlassEffects;
    public Material explodeRenderMaterial;
    public float explodeLifetime = 1.4f;
    public float explodePercentStartFading = 0.4f;

    /// <summary>
    /// Three 6 by 6 point grids over the unit square, built in Start and picked at random by
    /// SetupExplosion. Points on the border lie on 0 or 1, and only interior points differ between
    /// the grids.
    /// </summary>
    private Vector2[,] explosionShapeData1;
    private Vector2[,] explosionShapeData2;
    private Vector2[,] explosionShapeData3;

    // Use this for initialization
    void Start()
    {
        // Unity calls Start before the first frame. The main particle system starts here and stays
        // active until another system is switched in.
        SwitchToParticleSystem(mainParticleSystem);

        // setup our exploding glass data
        // on each position some random offsetY
        explosionShapeData1 = new Vector2[,]
        {
            {
                    new Vector2(0f, 0f),
                    new Vector2(.2f, 0f),
                    new Vector2(.4f, 0f),
                    new Vector2(.6f, 0f),
                    new Vector2(.8f, 0f),
                    new Vector2(1f, 0f)
            },
            {
                    new Vector2(0f, .2f),
                    new Vector2(.1f, .15f),
                    new Vector2(.43f, .24f),
                    new Vector2(.65f, .15f),
                    new Vector2(.85f, .25f),
                    new Vector2(1f, .2f)
            },
            {
                    new Vector2(0f, .4f),
                    new Vector2(.25f, .37f),
                    new Vector2(.31f, .31f),
                    new Vector2(.51f, .27f),
                    new Vector2(.61f, .45f),
                    new Vector2(1f, .4f)
            },
            {
                    new Vector2(0f, .6f),
                    new Vector2(.18f, .48f),
                    new Vector2(.47f, .65f),
                    new Vector2(.59f, .67f),
                    new Vector2(.87f, .57f),
                    new Vector2(1f, .6f)
            },
            {
                    new Vector2(0f, .8f),
                    new Vector2(.27f, .69f),
                    new Vector2(.51f, .87f),
                    new Vector2(.67f, .75f),
                    new Vector2(.73f, .87f),
                    new Vector2(1f, .8f)
            },
            {
                    new Vector2(0f, 1f),
                    new Vector2(.2f, 1f),
                    new Vector2(.4f, 1f),
                    new Vector2(.6f, 1f),
                    new Vector2(.8f, 1f),
                    new Vector2(1f, 1f)
            }
        };
        // Same border as the first grid, with different interior points.
        explosionShapeData2 = new Vector2[,]
        {
            {
                    new Vector2(0f, 0f),
                    new Vector2(.2f, 0f),
                    new Vector2(.4f, 0f),
                    new Vector2(.6f, 0f),
                    new Vector2(.8f, 0f),
                    new Vector2(1f, 0f)
            },
            {
                    new Vector2(0f, .2f),
                    new Vector2(.29f, .13f),
                    new Vector2(.36f, .17f),
                    new Vector2(.55f, .11f),
                    new Vector2(.71f, .25f),
                    new Vector2(1f, .2f)
            },
            {
                    new Vector2(0f, .4f),
                    new Vector2(.25f, .27f),
                    new Vector2(.45f, .29f),
                    new Vector2(.65f, .35f),
                    new Vector2(.80f, .35f),
                    new Vector2(1f, .4f)
            },
            {
                    new Vector2(0f, .6f),
                    new Vector2(.13f, .65f),
                    new Vector2(.51f, .49f),
                    new Vector2(.58f, .62f),
                    new Vector2(.67f, .51f),
                    new Vector2(1f, .6f)
            },
            {
                    new Vector2(0f, .8f),
                    new Vector2(.19f, .77f),
                    new Vector2(.65f, .85f),
                    new Vector2(.69f, .73f),
                    new Vector2(.75f, .87f),
                    new Vector2(1f, .8f)
            },
            {
                    new Vector2(0f, 1f),
                    new Vector2(.2f, 1f),
                    new Vector2(.4f, 1f),
                    new Vector2(.6f, 1f),
                    new Vector2(.8f, 1f),
                    new Vector2(1f, 1f)
            }
        };
        explosionShapeData3 = new Vector2[,]
        {
            {
                    new Vector2(0f, 0f),
                    new Vector2(.2f, 0f),
                    new Vector2(.4f, 0f),
                    new Vector2(.6f, 0f),
                    new Vector2(.8f, 0f),
                    new Vector2(1f, 0f)
            },
            {
                    new Vector2(0f, .2f),
                    new Vector2(.17f, .13f),
                    new Vector2(.31f, .27f),
                    new Vector2(.40f, .15f),
                    new Vector2(.67f, .23f),
                    new Vector2(1f, .2f)
            },
            {
                    new Vector2(0f, .4f),
                    new Vector2(.27f, .47f),
                    new Vector2(.33f, .35f),
                    new Vector2(.63f, .47f),
                    new Vector2(.75f, .33f),
                    new Vector2(1f, .4f)
            },
            {
                    new Vector2(0f, .6f),
                    new Vector2(.29f, .55f),
                    new Vector2(.40f, .45f),
                    new Vector2(.47f, .6f),
                    new Vector2(.59f, .57f),
                    new Vector2(1f, .6f)
            },
            {
                    new Vector2(0f, .8f),
                    new Vector2(.13f, .77f),
                    new Vector2(.47f, .70f),
                    new Vector2(.55f, .85f),
                    new Vector2(.88f, .63f),
                    new Vector2(1f, .8f)
            },
            {
                    new Vector2(0f, 1f),
                    new Vector2(.2f, 1f),
                    new Vector2(.4f, 1f),
                    new Vector2(.6f, 1f),
                    new Vector2(.8f, 1f),
                    new Vector2(1f, 1f)
            }
        };

        // Cached last. Initialize relies on gm, so Initialize must come after Start.
        gm = GameManager.Inst();
    }

    /// <summary>
    /// Sets up effects, menu music, tutorial state, the tiles and slots, the diamond pool and the
    /// spawn weights. CreateAndSetupTiles must run before anything touches theTiles or placeables,
    /// and it reads gm.skinCurrent, so the skin must already exist.
    /// </summary>
    public void Initialize()
    {
        for (int effectIndex = 0; effectIndex < explodeGlassEffects.Length; effectIndex++)
        {
            explodeGlassEffects[effectIndex].Initialize();
        }

        gm.audioManager.PlayMainMenuMusic();

        tutorialHand.enabled = false;
        tutorialIsAnimatingHand = false;
        tutorialAnimCurTime = 0f;
        tutorialCurStep = 1;

        CreateAndSetupTiles();

        curDraggingPlaceable = null;

        // cache off the tutorial first fill type EARLY so its ready when we want to setup the tutorial later
        for (int tempTypesIndex = 0; tempTypesIndex < theTypes.Length; tempTypesIndex++)
        {
            // The loop does not stop early, so if several entries share the enum, the last one
            // wins.
            if (theTypes[tempTypesIndex].myType == tutorialFirstFillType)
            {
                tutorialFirstFill = theTypes[tempTypesIndex];
            }
        }

        CreateAndSetupDiamonds();
        // gameScore is -1 here, so the weights start at the easy end (fraction 0).
        RecomputeTypeWeights();
    }

    // Recomputes the weights of the various placeable types
    public void RecomputeTypeWeights()
    {
        // Fraction of the way from easy to hard. With 100 and 500, a score of 300 gives (300 -
        // 100) / 400 = 0.5, while -1 and anything up to 100 give 0.
        float percentDifficultyPart = 0f;
        if(gameScore <= difficultyScoreEasy)
        {
            percentDifficultyPart = 0f;
        }
        else if(gameScore >= difficultyScoreHard)
        {
            percentDifficultyPart = 1f;
        }
        else
        {
            float scorePart = gameScore - difficultyScoreEasy;
            float rangePart = difficultyScoreHard - difficultyScoreEasy;
            percentDifficultyPart = scorePart / rangePart;
        }

        // Using an easy/hard-interpolated score, we'll want to mix the min and max type weights
        // against each other.
        totalTypeWeightInt = 0;
        for (int curTypeIndex = 0; curTypeIndex < theTypes.Length; curTypeIndex++)
        {
            // LerpFloat's result is cast to int, which truncates toward zero, so fractional
            // weights are dropped before they join the total.
            theTypes[curTypeIndex].myWeightCurrent = (int)GardavioUtils.LerpFloat(
                theTypes[curTypeIndex].myWeightInt,
                theTypes[curTypeIndex].myWeightIntMax,
                percentDifficultyPart);

            totalTypeWeightInt += theTypes[curTypeIndex].myWeightCurrent;
        }
    }

    /// <summary>
    /// Begins a new game: clears the board, resets the score to -1, then either brings in a normal
    /// batch with the start bonuses or, before the tutorial is done, builds the tutorial board and
    /// its single piece.
    /// </summary>
    public void HandleTileGameStart()
    {
        ResetAllTileData();
        gameScore = -1f;
        gm.audioManager.PlayNextGameMusic();

        if (isTutorialCompleted)
        {
            // Add in any upgraded start bonuses
            // FROM ALL THREE START_BONES, (if there are more, need to change the math to share up to 100%)
            // ALSO INCLUDE IN THE FORMULA
            float diamondChanceAdd = 0f;
            // Each upgraded start bonus adds its value to the score and a share of diamond chance.
            // With all three, the chance is 0.35 + 0.33 + 0.33 = 1.01 before the carried bonus,
            // which beats any roll because the roll is at most 1.
            if (gm.upgradeStartBonus3.numTimesUpgraded > 0)
            {
                // The score starts from -1, so a single bonus worth 50 leaves it at 49.
                gameScore += gm.upgradeStartBonus3.curValue;
                diamondChanceAdd += 0.35f;
            }
            if (gm.upgradeStartBonus2.numTimesUpgraded > 0)
            {
                gameScore += gm.upgradeStartBonus2.curValue;
                diamondChanceAdd += 0.33f;
            }
            if (gm.upgradeStartBonus1.numTimesUpgraded > 0)
            {
                gameScore += gm.upgradeStartBonus1.curValue;
                diamondChanceAdd += 0.33f;
            }

            // The carried bonus makes repeated failures more likely to succeed. With no upgrades
            // and 0.08 per failure, successive starts have chances of 0, 0.08, 0.16 and so on
            // until a diamond spawns.
            diamondChanceAdd += previousDiamondChanceFailedBonus;

            float randChance = UnityEngine.Random.Range(0f, 1f);
            bool isSpawnDiamond = randChance < diamondChanceAdd;
            if (isSpawnDiamond)
            {
                previousDiamondChanceFailedBonus = 0f;
            }
            else
            {
                previousDiamondChanceFailedBonus += nextBonusForFailedDiamondChance;
            }

            Debug.Log("DiamondChance - spawn[" + isSpawnDiamond + "], rand[" + randChance + "], chance[" + diamondChanceAdd + "], nextBonusChance[" + previousDiamondChanceFailedBonus + "]");
            // A forced diamond goes only on the first slot; see GetAllPlaceableTypes.
            BringInNextPlaceables(isSpawnDiamond);

            // make sure that we tick up the notification number and animate the diamond, but only
            // after we've reached the end of the tweens (which are taking about 1.5 seconds on
            // a typical playthrough).
            gm.theUI.delayUpdateDiamondsCountdown = gm.theUI.tweenShopButtonFlyAnimTime;

            gm.theUI.EnableAndDisableDiamondIndicators();

            // REFILL THE ZAPS
            gm.numZapsCurrent = gm.numZapsMax;
        }
        else
        {
            // NOTE - the tutorial first piece is setup and brought in. No diamonds will be spawned either.
            SetupTutorialTileData();

            BringInTutorialPlaceables();

            BeginAnimatingTutorialHand();
        }

        // Drops any pulsing left over from block destroy mode in the previous game.
        CleanUpAllPulsing();
    }

    /// <summary>
    /// Rebuilds a game from the buffers LoadPrefsAndReconfigure filled, so that method must run
    /// first. The order reset, tiles, slots, clear check, refill check matters because the clear
    /// and the refill read the restored board and slots.
    /// </summary>
    public void ResumeGameFromSave()
    {
        AbortTutorialAnimation();

        ResetAllTileData();
        gm.audioManager.PlayNextGameMusic();

        // NOTE - after initialize and before ResetAllTileData, you'll have the TileManager populate
        // members that describe the tiles.
        RestoreTilesFromSaveData();

        RestorePlaceablesFromSaveData();

        // A saved board can already hold a full line; running the clear scores it and removes it
        // right away.
        CheckAndClearRowCol();

        // Sometimes when we restore the game to a certain state, we won't have any legal moves to make
        // so we'll immediately have to air drop a new batch of pieces.
        CheckAndUpdatePlaceables();

        // special condition, but in case the player solved a game, then exited and restarted, the 
        // score animations are likely going to go off before we've had a time to update. for this
        // very odd condition, we'll force the score to be updated.
        gm.theUI.ForceScoreUpdate();

        // for this same odd condition, we want to have the diamonds found in the tiles to be properly
        // determined AFTER the score updates. so we're going to hold off that update until after
        // the score updates. we're going to cheat a little bit by just checking in 0.1 seconds.
        gm.theUI.delayUpdateDiamondsCountdown = 0.1f;
        gm.theUI.EnableAndDisableDiamondIndicators();

        CleanUpAllPulsing();
    }

    /// <summary>
    /// Applies the tile buffers. Cells saved as NONE are marked unfilled in the skin colour, and
    /// each saved diamond flag takes the next free entry from the pool.
    /// </summary>
    public void RestoreTilesFromSaveData()
    {
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                PlaceableType theType = GetPlaceableTypeFromEnum(restoreSaveTileData[i, j]);
                if (theType.myType != PlaceableType.TYPE.NONE)
                {
                    theTiles[i, j].FillWithColor(theType.myColor, theType.myType);
                }
                else
                {
                    theTiles[i, j].MarkAsUnfilled(gm.skinCurrent.colorUnfilled);
                }

                if (restoreSaveDiamondData[i, j])
                {
                    theTiles[i, j].AttachDiamond(GetNextAvailableDiamond());
                }
            }
        }
    }

    /// <summary>
    /// Linear search that stops at the first match and falls back to theTypeNONE. HandleSkinChange
    /// and the restore code rely on that fallback for empty cells.
    /// </summary>
    public PlaceableType GetPlaceableTypeFromEnum(PlaceableType.TYPE theEnum)
    {
        PlaceableType theRet = theTypeNONE;
        for (int i = 0; i < theTypes.Length && theRet == theTypeNONE; i++)
        {
            if (theTypes[i].myType == theEnum)
            {
                theRet = theTypes[i];
            }
        }
        return theRet;
    }

    /// <summary>
    /// Same search keyed by the enum's integer value. An input of 0 skips the loop and returns
    /// theTypeNONE, so a missing pref read with the default 0 restores as empty, as does any
    /// integer no type matches.
    /// </summary>
    public PlaceableType GetPlaceableTypeFromInt(int theEnumInt)
    {
        PlaceableType theRet = theTypeNONE;
        for (int i = 0; i < theTypes.Length && theEnumInt != 0 && theRet == theTypeNONE; i++)
        {
            if ((int)theTypes[i].myType == theEnumInt)
            {
                theRet = theTypes[i];
            }
        }
        return theRet;
    }

    /// <summary>
    /// Restores the three slots from the buffers. A saved NONE hides the slot, and a saved diamond
    /// index takes a pool diamond and puts it on that cell of the piece.
    /// </summary>
    public void RestorePlaceablesFromSaveData()
    {
        // A piece in hand is ended and hidden before the slots are overwritten.
        if (isCurrentlyDragging == true)
        {
            isCurrentlyDragging = false;
            curDraggingPlaceable.EndDraggingWithSuccess();
            curDraggingPlaceable.Hide();
            curDraggingPlaceable = null;
        }

        for (int i = 0; i < restoreSavePlaceableData.Length; i++)
        {
            PlaceableType checkType = GetPlaceableTypeFromEnum(restoreSavePlaceableData[i]);

            if (checkType != theTypeNONE)
            {
                TileDiamond diamondCheckOnTile = null;
                if(restoreSavePlaceableDiamondData[i] != -1)
                {
                    diamondCheckOnTile = GetNextAvailableDiamond();
                }

                placeables[i].ChangeToNewType(checkType, diamondCheckOnTile, restoreSavePlaceableDiamondData[i]);
                placeables[i].ForceToUnselectedPosAndScale();
                placeables[i].Show();
            }
            else
            {
                placeables[i].Hide();
            }
        }
    }

    /// <summary>
    /// Polled from DoUpdate. Marks each visible piece's fit status, toggles the zap bounce when the
    /// all-fit state flips, and starts or aborts the end sequence.
    /// </summary>
    public void CheckForAnyLegalMoves()
    {
        bool isAtLeastOnePlaceableLegal = false;
        bool arePlaceablesAllLegal = true;
        // Hidden slots are skipped. If all three are hidden, nothing counts as legal and the end
        // sequence starts.
        for (int i = 0; i < placeables.Count; i++)
        {
            if (!placeables[i].isHidden)
            {
                bool isLegal = DoesPlaceableHaveAnyLegalMoves(placeables[i]);
                placeables[i].ToggleIsPlacableStatus(isLegal);
                isAtLeastOnePlaceableLegal |= isLegal;
                arePlaceablesAllLegal &= isLegal;
            }
        }

        if (arePlaceablesAllLegal != isAllPiecesLegal)
        {
            isAllPiecesLegal = arePlaceablesAllLegal;

            // big trigger for the zap to "turn on" and "turn off". We want the zap button to bounce when
            // the legality of the placeables on the screen changes.
            gm.theUI.DoToggleZapBouncing();
        }

        if (isAtLeastOnePlaceableLegal == false)
        {
            DoBeginEndingTheGame();
        }
        else if (endIsInProgress == true)
        {
            // A move that becomes possible again, for example after a zap removes a block, cancels
            // an ending that has already begun.
            DoAbortEndGame();
        }
    }

    /// <summary>
    /// Does nothing unless an ending is running; otherwise resets the step machine and stops the
    /// countdown pulser and the clock sound.
    /// </summary>
    public void DoAbortEndGame()
    {
        if (endIsInProgress == false)
        {
            return;
        }

        endIsInProgress = false;
        endGameCurStep = 1;
        endCurTime = 0f;
        gm.theUI.DoStopEndGameCountdownPulser();

        gm.audioManager.StopEndGameClockTicking();
    }

    /// <summary>
    /// Starts the three-step ending driven by UpdateEndGameAnimation. Repeated calls while one runs
    /// do nothing, so the 0.4 s poll can call it freely.
    /// </summary>
    public void DoBeginEndingTheGame()
    {
        if (endIsInProgress == true)
        {
            return;
        }

        endIsInProgress = true;
        endGameCurStep = 1;
        endCurTime = 0f;

        // Step 1 waits for the current batch to finish sliding in.
        endAllowPlaceablesToAppearDelay = placeableAnimInCountdown;

        int numPlaceablesStillInGame = 0;
        for (int i = 0; i < placeables.Count; i++)
        {
            if (!placeables[i].isHidden)
            {
                numPlaceablesStillInGame++;
            }
        }
        // Step 3 waits this long for the rise-up animation.
        endComputedFlyUpTime = endPlaceableRiseUpTime;

        CleanUpAllPulsing();
    }

    /// <summary>
    /// Runs once step 3 elapses. It records analytics and the high score, submits the leaderboard
    /// score on Android when Google Play is connected, hands the score to GameManager, then returns
    /// every diamond to the pool.
    /// </summary>
    public void DoEndAnimIsFinishedSoEndTheGame()
    {
        AbortTutorialAnimation();
        gm.audioManager.PlayOneShot(audioGameOver);

        GardavioUtils.AnalyticsLog("Ended Game Score", gameScore);

        gm.theUI.DoStopEndGameCountdownPulser();

        // The high score is updated before gm.TileStopGame, so it already holds the final value
        // when that runs.
        if(gm.scoreHigh < gameScore)
        {
            gm.scoreHigh = gameScore;
            GardavioUtils.AnalyticsLog("New High Score", gm.scoreHigh);
        }

        if (gm.androidIsGooglePlayConnected)
        {
            SA_Singleton<GooglePlayManager>.instance.submitScoreById(GardavioUtils.ANDROID_LEADERBOARD_MAIN_ID, (int)gameScore);
        }

        gm.TileStopGame(gameScore);

        // Release all animating diamond GUI elements
        for (int i = 0; i < diamondsAnimating.Count; i++)
        {
            diamondsAnimating[i].MarkAsNotInUse();
        }
        diamondsAnimating.Clear();

        // Diamonds still attached to tiles are released as well, and the loop after this one hides
        // the whole pool.
        for (int tileIndexI = 0; tileIndexI < NUM_ROWSCOLS; tileIndexI++)
        {
            for (int tileIndexJ = 0; tileIndexJ < NUM_ROWSCOLS; tileIndexJ++)
            {
                if (theTiles[tileIndexI, tileIndexJ].myDiamond != null)
                {
                    theTiles[tileIndexI, tileIndexJ].UnattachDiamond();
                }
            }
        }

        for (int i = 0; i < numDiamondPrefabs; i++)
        {
            diamonds[i].Hide();
        }
    }

    /// <summary>
    /// Only filled tiles pulse, matching the tap handler, which ignores empty tiles.
    /// </summary>
    public void StartBlockDestroyMode()
    {
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                if (theTiles[i, j].isFilled == true)
                {
                    theTiles[i, j].DoRestartPulseTween();
                    theTilesPulsingForBlockDestroy.Add(theTiles[i, j]);
                }
            }
        }
    }

    public void StopBlockDestroyMode()
    {
        CleanUpAllPulsing();
    }

    /// <summary>
    /// Stops every pulse and empties the list, so DoUpdate no longer drives those tiles.
    /// </summary>
    private void CleanUpAllPulsing()
    {
        for (int i = 0; i < theTilesPulsingForBlockDestroy.Count; i++)
        {
            theTilesPulsingForBlockDestroy[i].DoStopPulseTween();
        }
        theTilesPulsingForBlockDestroy.Clear();
    }

    /// <summary>
    /// Stops the hand. Only if the hand was running, it also shows tiles whose sprite is disabled,
    /// which brings back the border the tutorial board hid.
    /// </summary>
    public void AbortTutorialAnimation()
    {
        if (tutorialIsAnimatingHand == true)
        {
            for (int i = 0; i < NUM_ROWSCOLS; i++)
            {
                for (int j = 0; j < NUM_ROWSCOLS; j++)
                {
                    if (theTiles[i, j].mySprite.enabled == false)
                    {
                        theTiles[i, j].Show();
                    }
                }
            }
        }

        tutorialHand.enabled = false;
        tutorialIsAnimatingHand = false;
        tutorialAnimCurTime = 0f;
        tutorialCurStep = 1;
        tutorialHand.transform.localPosition = tutorialHandStartPos;
    }

    /// <summary>
    /// The hand starts 1 unit above the middle slot (x 0) and ends at the origin, which is the
    /// centre of the tutorial board's empty 2 by 2 hole when tileYOffset is 0. Both points are
    /// shifted by tutorialHandPosOffset.
    /// </summary>
    public void BeginAnimatingTutorialHand()
    {
        tutorialHand.enabled = false;
        tutorialIsAnimatingHand = true;
        tutorialAnimCurTime = 0f;
        tutorialCurStep = 1;

        // Set the actual start and end tutorial hand positions.
        // Basically the hand has to start near placeable 1, and end up at the
        // point to overlap with the 4 square that will drop in.
        tutorialHandStartPos = new Vector3(
            0f,
            placeables[1].transform.localPosition.y + 1f,
            0);

        // Using the tutorial hand offset, we do add an offset to get to the right
        // spot in the center.
        tutorialHandStartPos += tutorialHandPosOffset;

        tutorialHandEndPos = new Vector3(0f, 0f, 0) + tutorialHandPosOffset;

        tutorialHand.transform.localPosition = tutorialHandStartPos;
    }

    public void DEBUG_EndGameAndResetTutorial()
    {
    }

    // To call, make sure to call GameManager.TileStopGame();
    public void DoStopTileGame()
    {
        // Returns the visuals to menu mode: skin, hidden tiles and slots, menu music and the main
        // particle system.
        gm.skinCurrent.DoSwapToMainMenuMode();
        HideAllTiles();
        gm.audioManager.PlayMainMenuMusic();

        SwitchToParticleSystem(mainParticleSystem);
    }

    // Important function to spawn the next placeables when the game is run.
    // No need to change anything really here.
    public void BringInNextPlaceables(bool forceDiamondSpawn)
    {
        // A piece still in hand is ended and hidden so the new batch can replace it.
        if(isCurrentlyDragging == true)
        {
            isCurrentlyDragging = false;
            curDraggingPlaceable.EndDraggingWithSuccess();
            curDraggingPlaceable.Hide();
            curDraggingPlaceable = null;
        }

        GetAllPlaceableTypes(forceDiamondSpawn);

        // Saving after each refill means a resumed game restarts from the most recent batch.
        SavePlayerPrefs();
    }

    /// <summary>
    /// Only the middle slot is used; it holds the tutorial shape with no diamond, and the outer
    /// slots are hidden.
    /// </summary>
    public void BringInTutorialPlaceables()
    {
        placeables[0].Hide();
        placeables[2].Hide();
        placeables[1].ChangeToNewType(tutorialFirstFill, null, -1);
        placeables[1].ForceToUnselectedPosAndScale();
        placeables[1].StartAnimIn(placeableAnimPreDelay, placeableAnimInDuration);
        placeables[1].Show();
    }

    /// <summary>
    /// Rolls a type for each of the three slots, decides whether each gets a diamond, and staggers
    /// their slide-in.
    /// </summary>
    public void GetAllPlaceableTypes(bool forceDiamondSpawn)
    {
        // A forced diamond counts as one to place. The first slot consumes it and skips the
        // counter for that slot.
        int spawnedDiamondsSoFar = forceDiamondSpawn ? 1 : 0;
        RecomputeTypeWeights();

        // Slot 0 already waits one per-item delay. Example: pre-delay 1, duration 1, per-item 0.4
        // gives 2.4 s here, plus 0.4 for each of slots 1 and 2, for 3.2 s.
        placeableAnimInCountdown = placeableAnimInDuration + placeableAnimPreDelay + placeableAnimInPerItemDelay;

        // Each slot is compared with the slot before it, which this loop has just changed.
        for (int spotIdx = 0; spotIdx < 3; spotIdx++)
        {
            PlaceableType rolledType = GetRandomPlaceableType();

            // if the roll was NONE or repeats the previous spot, sometimes roll again
            if (rolledType == theTypeNONE || (spotIdx > 0 && rolledType == placeables[spotIdx - 1].myType))
            {
                // There is only a 40% chance of a reroll, and the reroll can repeat the same type.
                float checkRand = UnityEngine.Random.Range(0f, 1f);
                if (checkRand < 0.4f)
                {
                    rolledType = GetRandomPlaceableType();
                }
            }

            // If the roll is still NONE, the first configured type stands in.
            if(rolledType == theTypeNONE)
            {
                rolledType = theTypes[0];
                Debug.LogError("BringInNextPlaceable Failed to find type other than NONE. Forcing to first type");
            }

            // Clears any diamond left over from the slot's previous piece.
            placeables[spotIdx].UnattachDiamond();
            TileDiamond checkOnPlaceable = null;
            // Diamonds appear only after at least one finished game and when GameManager allows
            // them.
            if (gm.diamondsAreNowSupported == true && gm.tileGameNumGamesPlayed > 0)
            {
                // First honor the diamonds force spawn from the start bonus
                if(spawnedDiamondsSoFar > 0)
                {
                    checkOnPlaceable = GetNextAvailableDiamond();
                    --spawnedDiamondsSoFar;
                }
                else
                {
                    // NOTE IMPORTANT - funny business going on with the next piece needed to trigger a new diamond.
                    // we're going to start at a LOWER interval. to do this, we want something between like 1-5 or 2-5.
                    // we'll do it manually. AND keep track of the next-last index.
                    // and additional nuance that was a later addition is that the diamondrate upgrade will contribute
                    // to making diamonds spawn faster. it's basically a "this decrement gets some of your saved
                    // pieces bonused" vs the previous "now you're going to spawn diamonds faster"
                    float pieceValueTargetAdd = 1f;
                    // Each upgrade's curValue is treated as a percentage: values 10 and 5 give
                    // 1.15. With pieceValueForNextDiamond 1, a counter of 15 reaches zero on the
                    // 14th slot, since 13 × 1.15 = 14.95 is still short.
                    pieceValueTargetAdd += gm.upgradeDiamondRate1.curValue / 100f;
                    pieceValueTargetAdd += gm.upgradeDiamondRate2.curValue / 100f;
                    pieceValueTargetAdd += gm.upgradeDiamondRate3.curValue / 100f;
                    pieceValueTargetAdd += gm.upgradeDiamondRate4.curValue / 100f;

                    numPiecesUntilNextDiamond -= pieceValueForNextDiamond * pieceValueTargetAdd;
                    if (numPiecesUntilNextDiamond <= 0)
                    {
                        randomishNumPiecesBetweenDiamondsLastIndex++;
                        // Wraps at the end of the table. After HandleUpgradedDiamondRate sets the
                        // index to Length - 1, this step brings it back to 0.
                        randomishNumPiecesBetweenDiamondsLastIndex %= randomishNumPiecesBetweenDiamonds.Length;
                        // Any amount below zero is dropped; the counter restarts at the table
                        // value.
                        numPiecesUntilNextDiamond = randomishNumPiecesBetweenDiamonds[randomishNumPiecesBetweenDiamondsLastIndex];

                        checkOnPlaceable = GetNextAvailableDiamond();
                    }
                }
            }
            placeables[spotIdx].ChangeToNewType(rolledType, checkOnPlaceable, -1);
            placeables[spotIdx].ForceToUnselectedPosAndScale();

            // Only pool diamonds actually handed out join the animation list; a null from an
            // exhausted pool is skipped.
            if (checkOnPlaceable != null && checkOnPlaceable.isInUse == true)
            {
                diamondsAnimating.Add(checkOnPlaceable);
            }

            // Slots enter one after another. With pre-delay 1 and per-item delay 0.4, the delays
            // are 1.4, 1.8 and 2.2 s.
            placeables[spotIdx].StartAnimIn(placeableAnimPreDelay + (spotIdx + 1) * placeableAnimInPerItemDelay, placeableAnimInDuration);
            placeables[spotIdx].Show();
            if(spotIdx > 0)
            {
                placeableAnimInCountdown += placeableAnimInPerItemDelay;
            }
        }
    }

    /// <summary>
    /// Starts a short gap of 2 to 5 pieces, because the upper bound of the int Range is excluded.
    /// Setting the index to Length - 1 makes the next refill start at entry 0.
    /// </summary>
    public void HandleUpgradedDiamondRate()
    {
        numPiecesUntilNextDiamond = UnityEngine.Random.Range(2, 6);
        randomishNumPiecesBetweenDiamondsLastIndex = randomishNumPiecesBetweenDiamonds.Length - 1;
    }

    /// <summary>
    /// Newly unlocked diagonals may already be full, so the board is rechecked, and the slots are
    /// refilled if all three are hidden.
    /// </summary>
    public void HandleUnlockedDiagonals()
    {
        CheckAndClearRowCol();
        CheckAndUpdatePlaceables();
    }

    /// <summary>
    /// Gives the next start's diamond roll 0.70 of extra chance on top of any carried bonus.
    /// </summary>
    public void HandleUnlockStartBonus()
    {
        previousDiamondChanceFailedBonus += 0.70f;
    }

    /// <summary>
    /// Returns the first pool entry not in use among the first numDiamondPrefabs, or null when all
    /// of them are busy; callers must handle null.
    /// </summary>
    public TileDiamond GetNextAvailableDiamond()
    {
        TileDiamond theRet = null;
        for (int i = 0; i < numDiamondPrefabs && theRet == null; i++)
        {
            if (diamonds[i].isInUse == false)
            {
                theRet = diamonds[i];
            }
        }
        return theRet;
    }

    /// <summary>
    /// Weighted pick. With current weights 5, 3 and 2 (total 10), draws 0 to 4 select the first
    /// type, 5 to 7 the second, and 8 and 9 the third, because the int Range excludes its upper
    /// bound.
    /// </summary>
    public PlaceableType GetRandomPlaceableType()
    {
        PlaceableType returnType = theTypes[0];
        int valueToCheckWeight = 0;
        int winner = UnityEngine.Random.Range(0, totalTypeWeightInt);
        bool gotWinner = false;

        for (int i = 0; i < theTypes.Length && gotWinner == false; i++)
        {
            valueToCheckWeight += theTypes[i].myWeightCurrent;
            if (winner < valueToCheckWeight)
            {
                gotWinner = true;
                returnType = theTypes[i];
            }
        }

        // If no running total passes the draw, for example when every weight is 0, the first type
        // is returned.
        return returnType;
    }

    // Important function that Checks to see if the pieces spawn. no need to change anything really
    public void CheckAndUpdatePlaceables()
    {
        // Refills only when all three slots are hidden.
        bool areAllPlaceablesCompleted = true;
        for (int i = 0; i < 3; i++)
        {
            if (placeables[i].isHidden == false)
            {
                areAllPlaceablesCompleted = false;
            }
        }

        if (areAllPlaceablesCompleted)
        {
            gm.audioManager.PlayOneShot(audioClearedAllPieces);
            BringInNextPlaceables(false);
        }
    }

    public void CheckAndClearRowCol()
    {
        // Scores the board after a placement or restore. It finds full columns, rows and (with the
        // upgrade) diagonals, animates their tiles toward a shared point and turns collected
        // diamonds into flying rewards. It then adds the score with staged text and sound and
        // marks the tutorial done.
        int numColsCleared = 0;
        int numRowsCleared = 0;

        // Take these, add them to the start a combo thing
        // Take some point and
        // Take half of said point for combo and add to end coords
        // Then move up.. by one tile. Also add the point value of one
        // tile multiplied by combo number * number of rows and cols. This is the final score.
        // Animate that and add it to the final score (and gui)
        float rowColClearPointZ = 0f;

        // Sums of cleared column x and row y positions, averaged below. An axis with nothing
        // cleared stays at 0, the board's centre line.
        float avgColX = 0f;
        float avgRowY = 0f;

        int numDiamondsCleared = 0;
        tempTilesClearedThatHadDiamonds.Clear();

        #region Column Check

        // NOTE - for SOME reason, i do the cols first and then do the rows second. Otherwise if you get
        // _both_ a col and a row, you'd only get points from one OR the other, and not the sum of the two.
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            bool allTilesAreFilled = true;
            for (int j = 0; j < NUM_ROWSCOLS && allTilesAreFilled == true; j++)
            {
                allTilesAreFilled &= theTiles[i, j].isFilled;
            }

            if (allTilesAreFilled)
            {
                // Results are only recorded per index here; the clearing pass below changes the
                // tiles.
                tempColsCleared[i] = true;

                // Ensure that the "depth" of the effect, which will point towards the player is closer
                // to the player by some little bit. Just enough so that it's "in front of" the tiles.
                // (assuming that the tiles are all at Z=0)
                rowColClearPointZ = (theTiles[i, 0].transform.position.z - 1);

                numColsCleared++;

                avgColX += theTiles[i, 0].transform.position.x;

                Debug.Log("COLUMN [" + i + "] IS COMPLETELY FULL");
            }
            else
            {
                tempColsCleared[i] = false;
            }
        }

        #endregion

        #region Row Check

        // Check Rows
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            bool allTilesAreFilled = true;
            for (int j = 0; j < NUM_ROWSCOLS && allTilesAreFilled == true; j++)
            {
                allTilesAreFilled &= theTiles[j, i].isFilled;
            }
            if(allTilesAreFilled)
            {
                tempRowsCleared[i] = true;
                
                // Ensure that the "depth" of the effect, which will point towards the player is closer
                // to the player by some little bit. Just enough so that it's "in front of" the tiles.
                // (assuming that the tiles are all at Z=0)
                rowColClearPointZ = (theTiles[0, i].transform.position.z - 1);

                numRowsCleared++;

                avgRowY += theTiles[0, i].transform.position.y;

                Debug.Log("ROW [" + i + "] IS COMPLETELY FULL");
            }
            else
            {
                tempRowsCleared[i] = false;
            }
        }

        #endregion

        #region Diagonal Check

        bool diagonalOneFull = false;
        bool diagonalTwoFull = false;
        // Diagonals count only after the upgrade has been bought.
        if(gm.upgradeDiagonals.numTimesUpgraded > 0)
        {
            diagonalOneFull = true;
            diagonalTwoFull = true;
            for(int i = 0; i < NUM_ROWSCOLS; i++)
            {
                // Check the [i,i] point and the [i, NUM_ROWSCOLS - 1 - i]
                diagonalOneFull &= theTiles[i, i].isFilled;
                diagonalTwoFull &= theTiles[i, (NUM_ROWSCOLS - 1 - i)].isFilled;
            }
        }

        #endregion

        // combo counts lines: each column or row adds 1, and each full diagonal adds 2, so one
        // diagonal alone scores like two lines.
        int combo = numColsCleared + numRowsCleared;
        combo += diagonalOneFull ? 2 : 0; // the 2 is because each is > 1. so its either 0 (not-full) or its 2
        combo += diagonalTwoFull ? 2 : 0; // the 2 is because each is > 1. so its either 0 (not-full) or its 2

        if (diagonalOneFull)
        {
            Debug.Log("DIAGONAL [BotLeft to TopRight] IS COMPLETELY FULL");
        }

        if (diagonalTwoFull)
        {
            Debug.Log("DIAGONAL [TOPLeft to BOTRight] IS COMPLETELY FULL");
        }

        // Finish rowClear with an average
        avgColX = numColsCleared <= 1 ? avgColX : avgColX / numColsCleared;
        avgRowY = numRowsCleared <= 1 ? avgRowY : avgRowY / numRowsCleared;

        // Example: full columns 2 and 5 sit at x -79.5 and 79.5, so the target x is 0; with no
        // full rows, y stays 0.
        Vector3 animationTargetLoc = new Vector3(avgColX, avgRowY, rowColClearPointZ);

        // Per-line delay: the first cleared line starts at 0, the next at 0.4, then 0.8, then
        // every further line at the cap of 1.2 (three steps).
        float delayLocal = 0;

        for (int colIndex = 0; colIndex < NUM_ROWSCOLS; colIndex++)
        {
            if(tempColsCleared[colIndex])
            {
                for (int i = 0; i < NUM_ROWSCOLS; i++)
                {
                    // A tile in both a cleared column and a cleared row does not restart its
                    // animation if its isAnimating flag is already set, and its diamond is counted
                    // once.
                    DoClearAndAnimateTile(colIndex, i, delayLocal, animationTargetLoc, ref numDiamondsCleared);
                }
                delayLocal += audioDelayBetweenRowSounds;
                delayLocal = Mathf.Clamp(delayLocal, 0, 3f*audioDelayBetweenRowSounds);
            }
        }

        for (int rowIndex = 0; rowIndex < NUM_ROWSCOLS; rowIndex++)
        {
            if (tempRowsCleared[rowIndex])
            {
                for (int j = 0; j < NUM_ROWSCOLS; j++)
                {
                    DoClearAndAnimateTile(j, rowIndex, delayLocal, animationTargetLoc, ref numDiamondsCleared);
                }
                delayLocal += audioDelayBetweenRowSounds;
                delayLocal = Mathf.Clamp(delayLocal, 0, 3f*audioDelayBetweenRowSounds);
            }
        }

        // Each diagonal step passes three cells; any that are off the board or already empty are
        // ignored by DoClearAndAnimateTile.
        for(int diagLoop = 0; diagLoop < NUM_ROWSCOLS; diagLoop++)
        {
            if(diagonalOneFull)
            {
                // For this case there's going to be an off by one error, since we're sort of stepping
                // from the bottom left to the top right. So we'll sort of "hit" one tile too much, so
                // we're going to have to remove the left-most tile (which will be same x, and same y,
                // -1 for y), and the left-most tile of the set thant comes before it) (which would be
                // +1 for x, same y, -1 for y)
                DoClearAndAnimateTile(diagLoop, diagLoop, delayLocal, animationTargetLoc, ref numDiamondsCleared);
                DoClearAndAnimateTile(diagLoop + 1, diagLoop, delayLocal, animationTargetLoc, ref numDiamondsCleared);
                DoClearAndAnimateTile(diagLoop, diagLoop + 1, delayLocal, animationTargetLoc, ref numDiamondsCleared);               
            }
            if(diagonalTwoFull)
            {
                DoClearAndAnimateTile(diagLoop, (NUM_ROWSCOLS-1 - diagLoop), delayLocal, animationTargetLoc, ref numDiamondsCleared);
                DoClearAndAnimateTile(diagLoop + 1, (NUM_ROWSCOLS-1 - diagLoop), delayLocal, animationTargetLoc, ref numDiamondsCleared);
                DoClearAndAnimateTile(diagLoop, (NUM_ROWSCOLS-1-1 - diagLoop), delayLocal, animationTargetLoc, ref numDiamondsCleared);
            }
        }
        if(diagonalOneFull || diagonalTwoFull)
        {
            delayLocal += audioDelayBetweenRowSounds;
            delayLocal = Mathf.Clamp(delayLocal, 0, 3f*audioDelayBetweenRowSounds);
        }

        // Four or more lines clear every filled tile on the board at the capped delay. The
        // tutorial square, which completes rows 3 and 4 and columns 3 and 4 at once, lands here.
        if(combo >= 4)
        {
            for (int tempLoopY = 0; tempLoopY < NUM_ROWSCOLS; tempLoopY++)
            {
                for (int tempLoopX = 0; tempLoopX < NUM_ROWSCOLS; tempLoopX++)
                {
                    DoClearAndAnimateTile(tempLoopX, tempLoopY, delayLocal, animationTargetLoc, ref numDiamondsCleared);
                }
            }
        }

        // This is sort of a special formula where we only use the SXS diagonal bonus for 4-point players. It's essentially
        // an arcade-like bonus. so the next step will do that.
        int actualUnitsClearedForUpgrade = combo >= 4 ? 4 : combo;
        // Each collected diamond pays min(combo, 4) rewards: 2 diamonds with combo 2 give 4.
        int numUpTarget = numDiamondsCleared * actualUnitsClearedForUpgrade;

        if (numUpTarget > 0)
        {
            Debug.Log("CLEARED DIAMONDS[" + numDiamondsCleared + "]");

            float diamondStartHeight = tileActualSize * 1f;
            float diamondEndWidth = tileActualSize * 1f;
            // Rewards line up one tile above the target, centred on it. Four rewards of width 50
            // start at target x minus 75 and step right by 50.
            float diamondStartXPos = animationTargetLoc.x - ((.5f * diamondEndWidth) * Mathf.Max(numUpTarget - 1f, 0f));

            for (int clearCounter = 0; clearCounter < tempTilesClearedThatHadDiamonds.Count; ++clearCounter)
            {
                TileSingle tileIt = tempTilesClearedThatHadDiamonds[clearCounter];
                for (int i = 0; i < actualUnitsClearedForUpgrade; i++)
                {
                    // A null means the pool is exhausted, and that reward gets no flying object.
                    TileDiamond toSpawn = GetNextAvailableDiamond();
                    if (toSpawn != null)
                    {
                        toSpawn.posDesired = tileIt.transform.position;
                        toSpawn.MarkAsFlyingFromCollection();

                        Vector3 target = new Vector3(diamondStartXPos, animationTargetLoc.y + diamondStartHeight, toSpawn.zTarget);
                        diamondStartXPos += diamondEndWidth;
                        // Rewards from the same tile start audioDelayBetweenRowSounds apart.
                        toSpawn.StartMoveAnimation(audioDelayBetweenRowSounds, audioDelayBetweenRowSounds * i, target);
                        diamondsAnimating.Add(toSpawn);
                    }
                }
            }
        }

        // Leftover sound wrapping up.
        if (combo > 0)
        {
            #region Trigger Score Logic

            Debug.Log("Found [" + combo + "] number of rows/cols.");

            // The base case, combo 1, uses entry 0 and only the first sound.
            float pointsToAddToScore = scoreForNumRows[0];
            gm.audioManager.PlayOneShot(audioRowColCleared[0]);
            if (combo == 2)
            {
                specialScoreAnimNumStages = 2;
                pointsToAddToScore = scoreForNumRows[1];
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[1], audioDelayBetweenRowSounds);
                GardavioUtils.AnalyticsLog("RowsCols:Two", 1f);
            }
            else if (combo == 3)
            {
                specialScoreAnimNumStages = 3;
                pointsToAddToScore = scoreForNumRows[2];
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[1], audioDelayBetweenRowSounds);
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[2], audioDelayBetweenRowSounds * 2f);
                GardavioUtils.AnalyticsLog("RowsCols:Three", 1f);
            }
            else if (combo > 3)
            {
                // Four or more lines all use entry 3 and the four staged sounds.
                specialScoreAnimNumStages = 4;
                pointsToAddToScore = scoreForNumRows[3];
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[1], audioDelayBetweenRowSounds);
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[2], audioDelayBetweenRowSounds * 2f);
                gm.audioManager.PlayOneShotDelayed(audioRowColCleared[3], audioDelayBetweenRowSounds * 3f);
                GardavioUtils.AnalyticsLog("RowsCols:Four", 1f);
            }
            else
            {
                specialScoreAnimNumStages = 1;
                GardavioUtils.AnalyticsLog("RowsCols:One", 1f);
            }
            GardavioUtils.AnalyticsLog("RowsCols:Total", combo);

            // Achievement Check - 
            // Basically we normalize the score to be 0 or above (it's added to and move away from -1),
            // and then we check to see if the starting normalized score is less than the ACHIEVEMENT_SCORE value.
            // if it is, then we check if the "next" score will be >= to the ACHIEVEMENT_SCORE value. if that's true,
            // then we still have to check to see if google play is connected.
            if(gameScore < 0f)
            {
                gameScore = 0f;
            }
            // The else-if chain reports at most one achievement per clear: the first threshold,
            // checked from 1 to 6, that this addition crosses.
            if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_1 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_1)
            {
                Debug.Log("ACHIEVEMENT 1 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_1 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_1);
                }
            }
            else if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_2 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_2)
            {
                Debug.Log("ACHIEVEMENT 2 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_2 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_2);
                }
            }
            else if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_3 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_3)
            {
                Debug.Log("ACHIEVEMENT 3 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_3 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_3);
                }
            }
            else if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_4 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_4)
            {
                Debug.Log("ACHIEVEMENT 4 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_4 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_4);
                }
            }
            else if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_5 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_5)
            {
                Debug.Log("ACHIEVEMENT 5 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_5 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_5);
                }
            }
            else if (gameScore < GardavioUtils.ACHIEVEMENT_SCORE_6 &&
                gameScore + pointsToAddToScore >= GardavioUtils.ACHIEVEMENT_SCORE_6)
            {
                Debug.Log("ACHIEVEMENT 6 SCORE [" + (int)(gameScore + pointsToAddToScore) + "] was higher than [" + GardavioUtils.ACHIEVEMENT_SCORE_6 + "]");
                if (gm.androidIsGooglePlayConnected)
                {
                    SA_Singleton<GooglePlayManager>.instance.reportAchievementById(GardavioUtils.ACHIEVEMENT_ID_6);
                }
            }

            // actually add the score
            gameScore += pointsToAddToScore;

            #endregion

            Vector3 animSrcGameSpace = animationTargetLoc;
            // The clear point is in game camera space; converting through screen space puts the
            // floaty text at the same spot in UI camera space.
            Vector3 animSrcScreenSpace = gm.gameCamera1.WorldToScreenPoint(animSrcGameSpace);
            Vector3 animSrcUISpace = gm.uiCamera.ScreenToWorldPoint(animSrcScreenSpace);

            // The text starts at the one-line value, and UpdateSpecialScoreAnimation steps it up
            // one stage at a time.
            string numAddedPointsString = "" + (int)scoreForNumRows[0];
            // Example: combo 3 with 0.4 spacing adds 1.2 s to the floaty animation time before the
            // score display updates.
            float totalAnimTime = gm.floatyManager.floatyUpgradeAnimTime + audioDelayBetweenRowSounds * combo;

            gm.theUI.delayUpdateScoreCountdown = totalAnimTime;

            specialScoreAnimStage = 1;
            specialScoreAnimIsActive = true;
            specialScoreStageCountdown = audioDelayBetweenRowSounds;
            specialScoreStartPos = animSrcUISpace;
            specialScoreEndPos = gm.theUI.scoreTextAnimTransform.transform.position;
            // An existing text is aborted and reused rather than replaced.
            if (specialScoreAnimText != null)
            {
                specialScoreAnimText.AbortAndCleanup();
            }
            else
            {
                specialScoreAnimText = gm.floatyManager.GetNextUpgradeText();
            }
            gm.floatyManager.StartPunchOnExistingText(specialScoreAnimText, numAddedPointsString, specialScoreStartPos, null, FloatyUpgradeText.WhichType.SCORE, false);

            gm.theUI.ForceScoreUpdate();

            if (numDiamondsCleared > 0)
            {
                // NOTE - iffy code here, because the special FX for the diamonds is on a timer that's a little
                // overdone (worried about animation being rushed). The score is all that really matters to the
                // user though.
                gm.DoIncrementDiamonds(numDiamondsCleared * actualUnitsClearedForUpgrade, totalAnimTime + gm.floatyManager.floatyUpgradeAnimTime);
            }
        }

        // There's a nice side-effect to animate, if the player cleared a row, they don't really need
        // the tutorial to show anymore
        if (combo > 0 && tutorialIsAnimatingHand == true)
        {
            AbortTutorialAnimation();
        }

        // We also want the tutorial to be "done" here, because typically you'll find the player is completeing
        // the first row clear, after the instructional diagram shows up. So, nice synergy when aligning with the
        // typical player behavior.
        if (combo > 0)
        {
            isTutorialCompleted = true;
        }

        // release the attached tile diamond since we've already found it
        foreach (TileSingle tileIt in tempTilesClearedThatHadDiamonds)
        {
            // Released after the reward flyers were launched from these tiles' positions.
            tileIt.UnattachDiamond();
        }
        tempTilesClearedThatHadDiamonds.Clear();
    }

    /// <summary>
    /// Starts one tile's clear animation toward targetLoc and counts its diamond. Out-of-range or
    /// empty tiles are ignored, which lets callers pass neighbour indices without checking them.
    /// </summary>
    private void DoClearAndAnimateTile(int xIndex, int yIndex, float timePreDelay, Vector3 targetLoc, ref int numDiamondsCleared)
    {
        if (xIndex < 0 || xIndex >= NUM_ROWSCOLS || yIndex < 0 || yIndex >= NUM_ROWSCOLS)
        {
            return;
        }

        if (theTiles[xIndex, yIndex].isFilled == false)
        {
            return;
        }

        // Get the tile and animate it towards targetLoc
        if (theTiles[xIndex, yIndex].isAnimating == false)
        {
            // preTweenCountdown, tweenDuration, targetLocation, postTargetColor

            theTilesAnimating.Add(theTiles[xIndex, yIndex]);

            // We also modify the tile towards the center which gives off a nice pop-in, pop-out effec
            // and then ? colors it to the CLEARED theTile color that you can set (to make it the same
            // as an empty tile, for instance)

            // Modify the z a bit for some depth.
            Vector3 localTargetLoc = new Vector3(0f, 0f, -1f * UnityEngine.Random.Range(0.5f, 1.0f));

            // Add a random chance for the animation to start a little bit later.
            float availWindow = audioDelayBetweenRowSounds * UnityEngine.Random.Range(0f, specialAnimPercentPreDelayRand);

            // The random window is taken from the first argument and added to the second, so their
            // sum stays at audioDelayBetweenRowSounds plus timePreDelay while start times vary.
            theTiles[xIndex, yIndex].StartMoveAnimation(
                audioDelayBetweenRowSounds - availWindow,
                timePreDelay + availWindow,
                targetLoc + localTargetLoc,
                gm.skinCurrent.colorUnfilled,
                true);
        }

        // NOTE - if the tile had a diamond, count how many diamonds we found, but also add the tile
        // to a list so that we can recall it at the end of this fcn.
        if (theTiles[xIndex, yIndex].myDiamond != null &&
            tempTilesClearedThatHadDiamonds.Contains(theTiles[xIndex, yIndex]) == false)
        {
            // The list guards against counting a tile twice when a row and a column share it.
            numDiamondsCleared += 1;
            tempTilesClearedThatHadDiamonds.Add(theTiles[xIndex, yIndex]);
        }
    }

    /// <summary>
    /// Handles a tap in block destroy mode: it empties one filled tile, drops the tile's diamond
    /// without collecting it, starts a free glass explosion effect and spends one zap.
    /// </summary>
    public void HandleTileSingleTappedInBlockDestroyMode(Collider2D collider, Vector2 hitPoint)
    {
        TileSingle tappedTile = collider.GetComponent<TileSingle>();
        if (tappedTile != null && tappedTile.isFilled == true && gm.theUI.blockDestroyActive == true)
        {
            if(tappedTile.myDiamond != null)
            {
                tappedTile.UnattachDiamond();
            }
            tappedTile.MarkAsUnfilled(gm.skinCurrent.colorUnfilled);

            if (theTilesPulsingForBlockDestroy.Contains(tappedTile))
            {
                theTilesPulsingForBlockDestroy.Remove(tappedTile);
            }
            tappedTile.DoStopPulseTween();

            // Locate an inactive physical distortion, 
            // ew iterating.... whatever!
            for (int i = 0; i < explodeGlassEffects.Length; i++)
            {
                // The first inactive effect is used. If all effects are busy, the tile still
                // clears, just without an explosion.
                if (explodeGlassEffects[i].isActive == false)
                {
                    SetupExplosion(explodeGlassEffects[i], tappedTile);

                    gm.audioManager.PlayOneShot(audioGlassExplodePart1);
                    // DoUpdate plays the second half of the sound when this 0.5 s countdown runs
                    // out.
                    audioGlassExplodeCountdown = 0.5f;

                    break;
                }
            }

            // Use a player zap!
            gm.numZapsCurrent--;
            // Button states are refreshed because the zap count just changed.
            gm.theUI.EnableAndDisableGameModeButtons();
        }
    }

    /// <summary>
    /// Copies the tile's colour, sprite, size, layer and position into the effect, then sets up one
    /// of three fracture shapes.
    /// </summary>
    private void SetupExplosion(ExplodeGlass theExplosion, TileSingle theTile)
    {
        theExplosion.isActive = true;
        theExplosion.particleColor = theTile.colorFilled;
        theExplosion.theSprite = theTile.mySprite.sprite;
        theExplosion.theSpriteHighlight = theTile.mySprite.sprite;
        theExplosion.btnUV = GardavioUtils.GetUVsOfSprite(theTile.mySprite.sprite);
        theExplosion.renderMaterial = explodeRenderMaterial;
        theExplosion.layer = theTile.gameObject.layer;

        // Passed to the effect together with the sprite's world size.
        float texelsPerUnit = 15;
        theExplosion.width = theTile.mySprite.bounds.size.x;
        theExplosion.height = theTile.mySprite.bounds.size.y;
         theExplosion.texelsPerUnit = texelsPerUnit;

        //how long the simulation is allowed to run
        theExplosion.lifeTime = explodeLifetime;
        theExplosion.lifeTimePercentToBeginFading = explodePercentStartFading;
        theExplosion.posCenter = theTile.transform.position;

        theExplosion.shineContribution = 0f;
        
        // Each shape has roughly a one in three chance. The 5 by 5 passed to Setup is one less
        // than the 6 points per side of each grid.
        float randChance = UnityEngine.Random.Range(0f, 1f);
        // Setup the shape.
        if(randChance < 0.33f)
        {
            theExplosion.Setup(5, 5, explosionShapeData1);
        }
        else if(randChance < 0.66f)
        {
            theExplosion.Setup(5, 5, explosionShapeData2);
        }
        else
        {
            theExplosion.Setup(5, 5, explosionShapeData3);
        }
    }

    /// <summary>
    /// Moves the dragged piece's diamond onto a board cell when pieceIndexToCheck names the cell of
    /// the piece that carries it. Each placed cell calls this once with its own index, so at most
    /// one call matches.
    /// </summary>
    public void CheckAndMoveDiamondToBoard(int xSnap, int ySnap, int pieceIndexToCheck)
    {
        if(curDraggingPlaceable != null &&
            curDraggingPlaceable.myAttachedDiamondIndex == pieceIndexToCheck)
        {
            // if it's equal, attach
            theTiles[xSnap, ySnap].AttachDiamond(curDraggingPlaceable.myAttachedDiamond);
            curDraggingPlaceable.UnattachDiamondFromAMove();
        }
    }

    // This function is important, it just makes sure that the drop target is a valid location to drop a piece, it's important
    // to just get this fcn right, there aren't a lot of manipulations to make for the new pieces.
    public bool CheckIfLegalAndFill(int xSnap, int ySnap, bool fillIfLegal)
    {
        // Tests whether the drop highlight's shape fits with its anchor at (xSnap, ySnap) and,
        // when fillIfLegal is true, fills the cells and moves the diamond. Each case lists its
        // cells in a fixed order numbered from 0; that order is what myAttachedDiamondIndex refers
        // to.
        bool theRet = false;

        // Anchors off the board fail before any case, so each case only needs to bounds-check its
        // extra offsets.
        if (xSnap < 0 || xSnap >= NUM_ROWSCOLS || ySnap < 0 || ySnap >= NUM_ROWSCOLS)
        {
            return theRet;
        }

        switch (dropHighlight.myType.myType)
        {
            case PlaceableType.TYPE.ONE:
            {
                if (theTiles[xSnap, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 0);
                    }
                }

                break;
            }
            // The anchor and the cell to its right, so x may be 0 to 6.
            case PlaceableType.TYPE.TWO_HORIZONTAL:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 1);
                    }
                }

                break;
            }
            case PlaceableType.TYPE.TWO_VERTICAL:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 1);
                    }
                }

                break;
            }
            // The anchor is the middle of three cells, so y may be 1 to 6.
            case PlaceableType.TYPE.THREE_VERTICAL:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap, ySnap - 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap - 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap - 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 2);
                    }
                }

                break;
            }
            case PlaceableType.TYPE.THREE_HORIZONTAL:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap - 1, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap - 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap - 1, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                    }
                }

                break;
            }
            // The anchor is the corner, with one cell to its right and one above it.
            case PlaceableType.TYPE.THREE_BOT_LEFT:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                    }
                }

                break;
            }
            // The anchor, the cell to its right, and the cell above that one.
            case PlaceableType.TYPE.THREE_BOT_RIGHT:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap + 1, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 2);
                    }
                }

                break;
            }
            // The anchor, the cell above it, and the cell above and to the right.
            case PlaceableType.TYPE.THREE_TOP_LEFT:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap + 1, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 2);
                    }
                }

                break;
            }
            // The anchor cell is not part of this shape; the cells are to its right, above it, and
            // above and to the right.
            case PlaceableType.TYPE.THREE_TOP_RIGHT:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap + 1, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                    }
                }

                break;
            }
            // The anchor is the lower-left cell of the square.
            case PlaceableType.TYPE.FOUR_SQUARE:
            {
                if (xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap + 1, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 1);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 2);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 3);
                    }
                }

                break;
            }
            // The anchor is the second of four cells, so x runs 1 to 5: x = 0 fails the x - 1 test
            // and x = 6 fails x + 2 < 8.
            case PlaceableType.TYPE.FOUR_HORIZONTAL:
            {
                if (xSnap + 2 < NUM_ROWSCOLS && xSnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap - 1, ySnap].CanFill() && theTiles[xSnap + 2, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap - 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 2, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap - 1, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                        CheckAndMoveDiamondToBoard(xSnap + 2, ySnap, 3);
                    }
                }

                break;
            }
            // Same layout turned upright: y runs 1 to 5.
            case PlaceableType.TYPE.FOUR_VERTICAL:
            {
                if (ySnap + 2 < NUM_ROWSCOLS && ySnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap, ySnap - 1].CanFill() && theTiles[xSnap, ySnap + 2].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap - 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 2].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap - 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 2);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 2, 3);
                    }
                }

                break;
            }
            // Three cells across, centred on the anchor, plus one cell above the anchor.
            case PlaceableType.TYPE.FOUR_T_UP:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && xSnap + 1 < NUM_ROWSCOLS && xSnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap - 1, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap - 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap - 1, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 3);
                    }
                }

                break;
            }
            // Three cells across one row above the anchor, plus the anchor below their middle.
            case PlaceableType.TYPE.FOUR_T_DOWN:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap >= 0 && xSnap + 1 < NUM_ROWSCOLS && xSnap - 1 >= 0 && theTiles[xSnap + 1, ySnap + 1].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap - 1, ySnap + 1].CanFill() && theTiles[xSnap, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap - 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap - 1, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 2);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 3);
                    }
                }

                break;
            }
            // Three cells up the anchor's column, centred on it, plus one cell to its right.
            case PlaceableType.TYPE.FOUR_T_RIGHT:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap - 1 >= 0 && xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap - 1].CanFill() && theTiles[xSnap + 1, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap - 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap - 1, 2);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 3);
                    }
                }

                break;
            }
            // Three cells up the column to the right of the anchor, plus the anchor to the left of
            // their middle.
            case PlaceableType.TYPE.FOUR_T_LEFT:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap - 1 >= 0 && xSnap + 1 < NUM_ROWSCOLS && xSnap >= 0 && theTiles[xSnap + 1, ySnap + 1].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap + 1, ySnap - 1].CanFill() && theTiles[xSnap, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap + 1, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap - 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap + 1, 0);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap - 1, 2);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 3);
                    }
                }

                break;
            }
            // A plus sign centred on the anchor, so both coordinates must be 1 to 6.
            case PlaceableType.TYPE.FIVE:
            {
                if (ySnap + 1 < NUM_ROWSCOLS && ySnap - 1 >= 0 && xSnap + 1 < NUM_ROWSCOLS && xSnap - 1 >= 0 && theTiles[xSnap, ySnap].CanFill() && theTiles[xSnap, ySnap + 1].CanFill() && theTiles[xSnap, ySnap - 1].CanFill() && theTiles[xSnap + 1, ySnap].CanFill() && theTiles[xSnap - 1, ySnap].CanFill())
                {
                    theRet = true;
                    if (fillIfLegal)
                    {
                        theTiles[xSnap - 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap + 1, ySnap].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap - 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);
                        theTiles[xSnap, ySnap + 1].FillWithColor(dropHighlight.myColor, dropHighlight.myType.myType);

                        CheckAndMoveDiamondToBoard(xSnap - 1, ySnap, 0);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap, 1);
                        CheckAndMoveDiamondToBoard(xSnap + 1, ySnap, 2);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap - 1, 3);
                        CheckAndMoveDiamondToBoard(xSnap, ySnap + 1, 4);
                    }
                }

                break;
            }
            // A NONE type never fits.
            case PlaceableType.TYPE.NONE:
            {
                break;
            }
        }

        return theRet;
    }

    /// <summary>
    /// Scans every position of the shape's lower-left bounding corner and reads isFilled. It does
    /// not use the drop highlight or CheckIfLegalAndFill's anchors, so a new shape needs a case in
    /// both methods.
    /// </summary>
    public bool DoesPlaceableHaveAnyLegalMoves(TilePlaceable checkMe)
    {
        bool theRet = false;

        switch (checkMe.myType.myType)
        {
                // WARNING - For loop here uses xIndex, yIndex as "BOT-leftist" corner of tileIndex.
            case PlaceableType.TYPE.ONE:
            {
                theRet = true; // because if there is 1 placeable, the player will ALWAYS be able to make a legal move
                break;
            }

            case PlaceableType.TYPE.TWO_HORIZONTAL:
            {
                // The corner x stops at 6 so that x + 1 stays on the board.
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS && theRet == false; yIndex++)
                    {
                        if(theTiles[xIndex, yIndex].isFilled == false && theTiles[xIndex+1, yIndex].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.TWO_VERTICAL:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false && theTiles[xIndex, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_VERTICAL:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 2 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false && theTiles[xIndex, yIndex + 1].isFilled == false && theTiles[xIndex, yIndex + 2].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_HORIZONTAL:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 2 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false && theTiles[xIndex + 1, yIndex].isFilled == false && theTiles[xIndex + 2, yIndex].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_BOT_LEFT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false && 
                            theTiles[xIndex + 1, yIndex].isFilled == false && 
                            theTiles[xIndex, yIndex + 1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_BOT_RIGHT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS-1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS-1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex + 1, yIndex].isFilled == false && 
                            theTiles[xIndex + 1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_TOP_LEFT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS-1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS-1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false && 
                            theTiles[xIndex+1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }

            case PlaceableType.TYPE.THREE_TOP_RIGHT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS-1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS-1 && theRet == false; yIndex++)
                    {
                        // As in the fill code, the corner cell itself is not checked for this
                        // shape.
                        if (theTiles[xIndex+1, yIndex].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false && 
                            theTiles[xIndex+1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
                
            }

            case PlaceableType.TYPE.FOUR_SQUARE:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS-1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS-1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex+1, yIndex].isFilled == false && 
                            theTiles[xIndex, yIndex + 1].isFilled == false && 
                            theTiles[xIndex+1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_HORIZONTAL:
            {
                // x < 5 keeps x + 3 at 7 or less.
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 3 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex+1, yIndex].isFilled == false &&
                            theTiles[xIndex+2, yIndex].isFilled == false &&
                            theTiles[xIndex+3, yIndex].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_VERTICAL:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 3 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false &&
                            theTiles[xIndex, yIndex+2].isFilled == false &&
                            theTiles[xIndex, yIndex+3].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_T_UP:
            {
                // A corner at (x, y) here matches the anchor (x + 1, y) in CheckIfLegalAndFill.
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 2 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex+1, yIndex].isFilled == false &&
                            theTiles[xIndex+2, yIndex].isFilled == false &&
                            theTiles[xIndex+1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_T_DOWN:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 2 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 1 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex, yIndex+1].isFilled == false &&
                            theTiles[xIndex+1, yIndex+1].isFilled == false &&
                            theTiles[xIndex+2, yIndex+1].isFilled == false &&
                            theTiles[xIndex+1, yIndex].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_T_RIGHT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 2 && theRet == false; yIndex++)
                    {
                        if(theTiles[xIndex, yIndex].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false &&
                            theTiles[xIndex, yIndex+2].isFilled == false &&
                            theTiles[xIndex+1, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FOUR_T_LEFT:
            {
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 1 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 2 && theRet == false; yIndex++)
                    {
                        if (theTiles[xIndex+1, yIndex].isFilled == false &&
                            theTiles[xIndex+1, yIndex+1].isFilled == false &&
                            theTiles[xIndex+1, yIndex+2].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
            case PlaceableType.TYPE.FIVE:
            {
                // A corner at (x, y) puts the plus centre at (x + 1, y + 1), so the centre ranges
                // over 1 to 6 as in the fill code.
                for (int xIndex = 0; xIndex < NUM_ROWSCOLS - 2 && theRet == false; xIndex++)
                {
                    for (int yIndex = 0; yIndex < NUM_ROWSCOLS - 2 && theRet == false; yIndex++)
                    {
                        if(theTiles[xIndex + 1, yIndex].isFilled == false &&
                            theTiles[xIndex, yIndex+1].isFilled == false &&
                            theTiles[xIndex + 1, yIndex+1].isFilled == false &&
                            theTiles[xIndex + 2, yIndex+1].isFilled == false &&
                            theTiles[xIndex + 1, yIndex+2].isFilled == false)
                        {
                            theRet = true;
                        }
                    }
                }
                break;
            }
        }

        return theRet;
    }

    // THIS is iportant. You can use the dragHighlight value to determine the drop target from this point.
    public void HandlePlaceableTapped(Collider2D collider, Vector2 hitPoint)
    {
        // A drag starts only on a visible piece, with no other drag running and no ending in
        // progress.
        TilePlaceable tappedPlaceable = collider.GetComponent<TilePlaceable>();
        if (tappedPlaceable != null && tappedPlaceable.isHidden == false && endIsInProgress == false && curDraggingPlaceable == null)
        {
            // That's a pretty magical statement. We fetched the placeable tapped.
            curDraggingPlaceable = tappedPlaceable;
            isCurrentlyDragging = true;

            // But we need to make sure that the size of the dragged piece is considered
            float dragYOffsetPlus = dragYOffset + (curDraggingPlaceable.numVertTiles - 1) * 0.5f;

            // the drag highlight offset
            curDraggingPlaceable.transform.localPosition = new Vector3(hitPoint.x, hitPoint.y + dragYOffsetPlus, curDraggingPlaceable.transform.localPosition.z);

            // The piece is lifted above the touch by dragYOffset plus half a unit per extra row;
            // with the default of 1, a three-tall piece sits 2 units up.
            curDraggingPlaceable.StartDragging();

            // The highlight takes the dragged type now, because every legality test during the
            // drag reads the highlight's type.
            dropHighlight.ChangeToNewType(curDraggingPlaceable.myType, null, -1);
            dropHighlight.Hide();

            gm.audioManager.PlayOneShot(audioPickedUpPlaceable);
        }
    }

    public void HandlePlayerNotTouchingScreen()
    {
        if(curDraggingPlaceable != null)
        {
            // Only the last snap marked legal is used. Releasing off the board or on an illegal
            // spot sends the piece back with the error sound.
            if (dragLastLegalSnapX != -1 && dragLastLegalSnapY != -1)
            {
                // This call will update the tiles display
                CheckIfLegalAndFill(dragLastLegalSnapX, dragLastLegalSnapY, true);
                curDraggingPlaceable.EndDraggingWithSuccess();

                gm.audioManager.PlayOneShot(audioPlacedPiece);

                // The placement was successful, so you need to check and see if any rows or cols cleared
                CheckAndClearRowCol();
                // The order matters: fill the tiles, then clear lines on the updated board, then
                // check whether the batch is used up.
                CheckAndUpdatePlaceables();
            }
            else // The placement is not legal, so we'll bring the error sound and send the tile back home.
            {
                curDraggingPlaceable.EndDraggingWithError();
                gm.audioManager.PlayOneShot(audioPlacedError);
                // The refill check also runs after a failed drop.
                CheckAndUpdatePlaceables();
            }

            // End the dragged placement and ont raise the flag for a new attempt at placement.
            dropHighlight.Hide();
            curDraggingPlaceable = null;
            isCurrentlyDragging = false;
            dragLastLegalSnapX = -1;
            dragLastLegalSnapY = -1;
        }
    }

    /// <summary>
    /// Moves the dragged piece by the touch delta. When its position lies inside the snap area, it
    /// computes an anchor cell, tests it and moves the highlight there.
    /// </summary>
    public void HandlePlayerDraggedTouchThisFrame(Vector2 curHitPoint, Vector2 lastHitPoint)
    {
        if (curDraggingPlaceable == null)
        {
            return;
        }
        
        bool hitBoard = false;
        int newXSnap = -1, newYSnap = -1;

        Vector2 hitPointDelta = curHitPoint - lastHitPoint;
        Vector3 currentDragPosition = curDraggingPlaceable.transform.localPosition;
        Vector3 dropHighlightNewPosition = Vector3.zero;

        // Dimensions of a tile plus gap
        float tileSizePlusGap = tileActualGap + tileActualSize;
        // Half a pitch shifts the snap for pieces with an even width or height.
        float halfTileSizePlusGap = tileSizePlusGap * 0.5f;

        // Add the delta to the dragged object.
        curDraggingPlaceable.HandlePlayerDraggedDelta(hitPointDelta);

        // There's a problem in this next chunk of code where the snap positions try to do integer snapping. But the stuff
        // is kind of off. The end result is that the snap isn't the "weighted average" of all the tiles you're trying to
        // drop on, but rather just a single tile-based result. You can force the snap to register, by letting the player just
        // barely touch the grid with some part of their drag object. Then, the snap occurs, because the integer conversion works
        // properly. The problem though is when its not just barely. You can fix that if you do the following:
        // 1.) Take the above calc that determines the drag snap (because the h or v size is EVEN)
        // 2.) Add a -half tile size shift on the x or y, to realign the brute force snap into the proper mapped position for the tile
        // 3.) Finally take the manhattan distance between (the drag snap location) and (the proper location for the tile). if its within
        //     the threshold of some % of the tile size (probably 25% for now) then commit the tile to the snap point;

        float leftMax = curDraggingPlaceable.isEvenHoriz ? boardMinX + halfTileSizePlusGap : boardMinX;
        // Pieces with an even width or height have no middle cell. Their valid area shrinks by
        // half a pitch on each side, and the lookup shifts left or down by half a pitch, which
        // makes the anchor the lower or left of the two middle cells.
        float rightMax = curDraggingPlaceable.isEvenHoriz ? boardMaxX - halfTileSizePlusGap : boardMaxX;
        float topMax = curDraggingPlaceable.isEvenVert ? boardMinY + halfTileSizePlusGap : boardMinY;
        float botMax = curDraggingPlaceable.isEvenVert ? boardMaxY - halfTileSizePlusGap : boardMaxY;

        float leftModForCalc = curDraggingPlaceable.isEvenHoriz ? -halfTileSizePlusGap : 0;
        float botModForCalc = curDraggingPlaceable.isEvenVert ? -halfTileSizePlusGap : 0;

        // Odd sizes snap to a tile centre: anchor 0 gives -210.5 + 25 = -185.5, the centre of
        // column 0 with size 50 and gap 3. Even sizes add a full tile instead, placing the
        // highlight near the boundary between the anchor and the next cell.
        float tileHShiftMod = curDraggingPlaceable.isEvenHoriz ? tileActualSize : 0.5f * tileActualSize;
        float tileVShiftMod = curDraggingPlaceable.isEvenVert ? tileActualSize : 0.5f * tileActualSize;

        // Drag y loses tileYOffset so the same grid math serves both axes; the highlight adds it
        // back.
        float dragCalcYPos = currentDragPosition.y - tileYOffset;

        if (currentDragPosition.x > leftMax && currentDragPosition.x < rightMax &&
            dragCalcYPos > topMax && dragCalcYPos < botMax)
        {
            // Anchors come from truncating positions into the grid; see CalcZeroBasedGridLoc.
            newXSnap = CalcZeroBasedGridLoc(currentDragPosition.x + leftModForCalc);
            newYSnap = CalcZeroBasedGridLoc(dragCalcYPos + botModForCalc);

            float snappedPieceXPos = boardMinX + tileHShiftMod + (newXSnap * tileSizePlusGap);
            float snappedPieceYPos = boardMinY + tileVShiftMod + (newYSnap * tileSizePlusGap);

            hitBoard = CheckIfLegalAndFill(newXSnap, newYSnap, false);
            dropHighlightNewPosition = new Vector3(snappedPieceXPos, snappedPieceYPos + tileYOffset, dropHighlight.transform.localPosition.z);
        }

        if (hitBoard)
        {
            // Try to play a bleep on change.
            if (dragLastLegalSnapX != newXSnap || dragLastLegalSnapY != newYSnap)
            {
                // A bleep plays only when the snap cell changes and the cooldown has run out.
                if (delayBeforeNextLegalPieceAudio <= 0f)
                {
                    gm.audioManager.PlayOneShot(audioWhenPieceIsLegal);
                    delayBeforeNextLegalPieceAudio = delayBeforeNextLegalPieceAudioMax;
                }
            }

            dragLastLegalSnapX = newXSnap;
            dragLastLegalSnapY = newYSnap;

            dropHighlight.transform.localPosition = dropHighlightNewPosition;
            dropHighlight.Show();
        }
        else
        {
            // -1 tells the release handler that there is no legal spot.
            dragLastLegalSnapX = -1;
            dragLastLegalSnapY = -1;

            dropHighlight.Hide();
        }
    }

    /// <summary>
    /// Passing null stops and clears the current system but keeps the reference; passing the
    /// current system clears it and plays it again.
    /// </summary>
    public void SwitchToParticleSystem(ParticleSystem newParticleSystem)
    {
        if (activeParticleSystem != null)
        {
            activeParticleSystem.Stop();
            activeParticleSystem.Clear();
        }

        if (newParticleSystem != null)
        {
            activeParticleSystem = newParticleSystem;
            activeParticleSystem.gameObject.SetActive(true);
            activeParticleSystem.Play();
        }
    }

    /// <summary>
    /// Per-frame driver that receives deltaTime from its caller. It runs the slot, countdown,
    /// score, reward, tile, pulse, sound, diamond and effect updates, the legality poll, and the
    /// tutorial and ending sequences in a fixed order.
    /// </summary>
    public void DoUpdate(float deltaTime)
    {
        int animPlaceableCount = placeables.Count;
        for (int tempI = 0; tempI < animPlaceableCount; tempI++)
        {
            placeables[tempI].DoUpdate(deltaTime);
        }

        placeableAnimInCountdown -= deltaTime;
        if(placeableAnimInCountdown <= 0f)
        {
            placeableAnimInCountdown = 0f;
        }

        if (delayBeforeNextLegalPieceAudio > 0)
        {
            delayBeforeNextLegalPieceAudio -= deltaTime;
        }

        UpdateSpecialScoreAnimation(deltaTime);

        Update10DayDiamondAnimation(deltaTime);

        int animatingTileCount = theTilesAnimating.Count;
        for (int i = 0; i < animatingTileCount; i++)
        {
            theTilesAnimating[i].DoUpdate(deltaTime);
            if (theTilesAnimating[i].isAnimating == false)
            {
                // Finished tiles are collected here and removed after the loop.
                theTilesTempDeletionList.Add(theTilesAnimating[i]);
            }
        }

        // Loop and remove animations list, this time do a temp deletion list
        foreach (TileSingle tileToRemove in theTilesTempDeletionList)
        {
            theTilesAnimating.Remove(tileToRemove);
        }
        theTilesTempDeletionList.Clear();

        int pulsingTileCountForBlockDestroy = theTilesPulsingForBlockDestroy.Count;
        for (int i = 0; i < pulsingTileCountForBlockDestroy; i++)
        {
            theTilesPulsingForBlockDestroy[i].DoUpdatePulseAnim(deltaTime);
        }

        if (audioGlassExplodeCountdown > 0f)
        {
            audioGlassExplodeCountdown -= deltaTime;
            if (audioGlassExplodeCountdown <= 0f)
            {
                gm.audioManager.PlayOneShot(audioGlassExplodePart2);
            }
        }

        int diamondsAnimCount = diamondsAnimating.Count;
        for (int tempI = 0; tempI < diamondsAnimCount; tempI++)
        {
            diamondsAnimating[tempI].DoUpdate(deltaTime);
            // A diamond that reports not in use after its update is marked not in use again and
            // dropped from the list after the loop.
            if (diamondsAnimating[tempI].isInUse == false)
            {
                diamondsTempDeletionList.Add(diamondsAnimating[tempI]);
            }
        }

        // Loop and remove animations list, this time do a temp deletion list
        foreach(TileDiamond tileDiamond in diamondsTempDeletionList)
        {
            tileDiamond.MarkAsNotInUse();
            diamondsAnimating.Remove(tileDiamond);
        }
        diamondsTempDeletionList.Clear();

        for (int i = 0; i < explodeGlassEffects.Length; i++)
        {
            explodeGlassEffects[i].DoUpdate(deltaTime);
        }

        // Test to see if the game ends. We do it on a timer for cachy performance reasons.
        if (gm.tileGameIsActive)
        {
            // The first poll comes after 1 s, then one every 0.4 s. A poll is skipped while tiles
            // animate or the score text is staged, and a skipped poll still resets the timer.
            legalityCheckCountdown -= deltaTime;
            if (legalityCheckCountdown <= 0f)
            {
                legalityCheckCountdown = 0.4f;
                if (theTilesAnimating.Count == 0 && specialScoreAnimIsActive == false)
                {
                    CheckForAnyLegalMoves();
                }
            }
        }

        UpdateTutorialHandAnimation(deltaTime);

        UpdateEndGameAnimation(deltaTime);

        // Keeps the hidden reset press count only while presses come less than 2 s apart.
        if (debugNumTimesPressedHiddenReset > 0)
        {
            // Any valid period for longest amount of time between presses
            // is set here.
            debugTimeSinceLastPress += deltaTime;
            if (debugTimeSinceLastPress > 2f)
            {
                debugTimeSinceLastPress = 0f;
                debugNumTimesPressedHiddenReset = 0;
            }
        }
    }

    /// <summary>
    /// Example with a zap left and default values: wait for the slots (up to about 3.2 s after a
    /// refill), then 8.5 s of reaction time with a ticking clock, then 0.5 s of rise-up, then the
    /// game ends. Without zaps, the middle wait is 0.3 s.
    /// </summary>
    public void UpdateEndGameAnimation(float deltaTime)
    {
        if (endIsInProgress == true)
        {
            endCurTime += deltaTime;

            // Controls the time until the placeables appear and the
            // player will have some time to zap
            if (endGameCurStep == 1)
            {
                // Step 1 ends once the slots' anim-in time has passed; reaction time is granted
                // only if GameManager reports zaps or shuffles left.
                if (endCurTime > (endAllowPlaceablesToAppearDelay))
                {
                    endCurTime = 0f;

                    // OK do a fork. First we need to figure out if the player will even
                    // have time to zap.
                    if (gm.IsZapsOrShufflesAvailable())
                    {
                        // player gets reaction time to play a zap
                        endGameEndPhase2Time = endPlayerZapAllowedReactionTime;
                        gm.theUI.DoStartEndGameCountdownPulser();

                        gm.audioManager.StartEndGameClockTicking(endPlayerZapAllowedReactionTime);
                    }
                    else
                    {
                        // player is not available to zap, the game end will happen much
                        // small delay.
                        endGameEndPhase2Time = endInitialDelayTime;
                    }

                    endGameCurStep++;
                }
            }

            // After the allow pieces delay
            // controls the delay between placeables
            else if (endGameCurStep == 2)
            {
                if (endCurTime > endGameEndPhase2Time)
                {
                    endCurTime = 0f;
                    endGameCurStep++;
                    // Every visible piece starts its rise 0.1 s into step 3, together with the
                    // explosion sound.
                    float additionalDelay = 0.1f;
                    for (int i = 0; i < placeables.Count; i++)
                    {
                        if(placeables[i].isHidden == false)
                        {
                            placeables[i].StartAnimEndGame(additionalDelay, endPlaceableRiseUpTime, i);
                        }
                    }

                    gm.audioManager.PlayOneShot(endAudioExplosion);
                }
            }

            // After delay for animating the placeables
            else if (endCurTime >= endComputedFlyUpTime)
            {
                // The step state is reset before the final call so that a new ending can start
                // cleanly.
                endCurTime = 0f;
                endIsInProgress = false;
                endGameCurStep = 1;
                DoEndAnimIsFinishedSoEndTheGame();
            }
        }
    }

    /// <summary>
    /// Example for combo 3: stage 1 starts at the clear, and every 0.4 s the text is punched with
    /// the next entry ([1], then [2]). When stage 3 is reached and its countdown runs out, the
    /// final value flies to the score and collected diamonds fly on to the diamond icon, about 1.2
    /// s after the clear.
    /// </summary>
    public void UpdateSpecialScoreAnimation(float deltaTime)
    {
        if (specialScoreAnimIsActive == true)
        {
            if (specialScoreStageCountdown > 0)
            {
                specialScoreStageCountdown -= deltaTime;
            }
            else
            {
                // Reaching the last stage finishes the sequence; any earlier stage advances and
                // restarts the countdown.
                if (specialScoreAnimStage >= specialScoreAnimNumStages)
                {
                    // We could make some funnky goop that changes the text and color of the score when it
                    // completes, but we don't have the time for that, so for now we're just going to finish
                    // by changing the text value of the special score, and sending it that direction, basically
                    // as if it was like a "reward."
                    specialScoreAnimIsActive = false;

                    string numAddedPointsString = "" + (int)scoreForNumRows[specialScoreAnimNumStages - 1];
                    gm.floatyManager.StartMotionOnExistingText(specialScoreAnimText, numAddedPointsString, specialScoreStartPos, specialScoreEndPos, null, FloatyUpgradeText.WhichType.SCORE);

                    // The icon position is converted from UI camera space to game camera space
                    // because the diamonds move in game space.
                    Vector3 diamondIconScreen = gm.uiCamera.WorldToScreenPoint(gm.theUI.diamondIcon.transform.position);
                    Vector3 diamondIconWorld = gm.gameCamera1.ScreenToWorldPoint(diamondIconScreen);
                    // Now that the score has finished the animation to the score area, we want to
                    // make all of the floaty diamonds move on to their final location
                    for (int i = 0; i < diamondsAnimating.Count; i++)
                    {
                        if(diamondsAnimating[i].isInUse == true &&
                            diamondsAnimating[i].isFlyingFromCollection == true)
                        {
                            diamondsAnimating[i].markNotInUseAfterFlying = true;
                            Vector3 landingTarget = new Vector3(diamondIconWorld.x, diamondIconWorld.y, diamondsAnimating[i].zTarget);

                            // As with tiles, the random window moves time between the two
                            // arguments without changing their sum.
                            float availWindow = gm.theUI.diamondsFlyTime * UnityEngine.Random.Range(0f, specialAnimPercentPreDelayRand);

                            diamondsAnimating[i].StartMoveAnimation(
                                gm.theUI.diamondsFlyTime - availWindow,
                                gm.floatyManager.floatyUpgradeAnimTime + availWindow,
                                landingTarget);
                        }
                    }
                }
                else
                {
                    specialScoreAnimStage++;

                    string numAddedPointsString = "" + (int)scoreForNumRows[specialScoreAnimStage - 1];

                    specialScoreStageCountdown = audioDelayBetweenRowSounds;
                    gm.floatyManager.StartPunchOnExistingText(specialScoreAnimText, numAddedPointsString, specialScoreStartPos, null, FloatyUpgradeText.WhichType.SCORE, false);
                }
            }
        }
    }

    /// <summary>
    /// Grants one daily reward. Every call records the day of the month and decrements the days
    /// remaining, but the animation and the diamond credit start only if no reward animation is
    /// already running.
    /// </summary>
    public void Start10DayDiamondAnimation(float deltaTime)
    {
        int curDayIndex = System.DateTime.Now.Day;
        gm.purchased10DaySecsSinceLastReward = 0f;
        gm.purchased10DayLastRewardDayOfMonth = curDayIndex;
        gm.purchase10DayNumDaysRemaining--;
        if (purchase10DayIsActive == false)
        {
            purchase10DayIsActive = true;
            purchase10DayNumRemaining = purchase10DayNumToSpawn;
            purchase10DayTimeSinceSpawn = 0f;
            purchase10DayTimeUntilAudio = 0f;
            // With 50 diamonds launched 0.2 s apart, a 0.5 s delay and a 1.5 s flight, the whole
            // run lasts 12 s. The credit and the sound are delayed by that amount, and the amount
            // text appears one floaty animation time earlier.
            purchase10DayMaxAnimTime = purchase10DayNumToSpawn * purchase10DayTimeBetween + purchase10DayDelayAfterSpawn + purchase10DayFlyTime;
            purchase10DayFlyTextCountdown = purchase10DayMaxAnimTime - gm.floatyManager.floatyUpgradeAnimTime;
            gm.DoIncrementDiamonds(purchase10DayNumToSpawn, purchase10DayMaxAnimTime);
            gm.audioManager.PlayOneShotDelayed(audioRowColCleared[0], purchase10DayMaxAnimTime);

            gm.theUI.DoHideAllMenus();

            GardavioUtils.AnalyticsLog("IAP:DAILY_DIAMOND_REWARDED");
        }
    }

    /// <summary>
    /// Launches the reward diamonds one interval apart toward the current diamond target and shows
    /// the amount text when its countdown ends.
    /// </summary>
    public void Update10DayDiamondAnimation(float deltaTime)
    {
        Vector3 spawnLoc = Vector3.zero;
        if (purchase10DayIsActive == true || purchase10DayFlyTime > 0f)
        {
            Vector3 diamondIconScreenSpace;
            // The target is the diamond icon during a game and the shop button in the menu.
            if (gm.tileGameIsActive)
            {
                diamondIconScreenSpace = gm.uiCamera.WorldToScreenPoint(gm.theUI.diamondIcon.transform.position);
            }
            else
            {
                diamondIconScreenSpace = gm.uiCamera.WorldToScreenPoint(gm.theUI.menuShopBtnRoot.transform.position);
            }
            spawnLoc = gm.gameCamera1.ScreenToWorldPoint(diamondIconScreenSpace);
        }

        if (purchase10DayFlyTextCountdown > 0f)
        {
            purchase10DayFlyTextCountdown -= deltaTime;
            if (purchase10DayFlyTextCountdown <= 0f)
            {
                string numDiamondsToShow =GardavioUtils.FormatLongNumberString(purchase10DayNumToSpawn, false, false);
                gm.floatyManager.ShowUpgradeText(numDiamondsToShow, Vector3.zero, gm.theUI.diamondText.transform.position + purchase10DayFlyTextOffset, null, FloatyUpgradeText.WhichType.TOKENS);
            }
        }

        if (purchase10DayIsActive == true)
        {
            if (purchase10DayNumRemaining > 0)
            {
                purchase10DayTimeSinceSpawn += deltaTime;
                purchase10DayTimeUntilAudio -= deltaTime;

                // Spawn gui diamond on this schedule
                if (purchase10DayTimeSinceSpawn > purchase10DayTimeBetween)
                {
                    purchase10DayNumRemaining--;
                    // Subtracting the interval instead of zeroing keeps the average rate at one
                    // launch per 0.2 s even with uneven frames; at most one diamond launches per
                    // frame.
                    purchase10DayTimeSinceSpawn -= purchase10DayTimeBetween;
                    // Each launch varies its delay by up to ±15% and its flight by up to ±10%, so
                    // arrivals spread out.
                    float dayDelay = purchase10DayDelayAfterSpawn * (1f + UnityEngine.Random.Range(-0.15f, 0.15f));
                    float curDiamondFlyTime = purchase10DayFlyTime * (1f + UnityEngine.Random.Range(-0.1f, 0.1f));

                    TileDiamond diamondGUI = GetNextAvailableDiamond();

                    if (diamondGUI != null)
                    {
                        diamondGUI.posDesired = new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(-1.5f, 1.5f), diamondGUI.zTarget);
                        diamondGUI.MarkAsInUse();
                        diamondGUI.markNotInUseAfterFlying = true;
                        Vector3 landingTarget = new Vector3(spawnLoc.x, spawnLoc.y, diamondGUI.zTarget);
                        diamondGUI.StartMoveAnimation(curDiamondFlyTime, dayDelay, landingTarget);
                        diamondsAnimating.Add(diamondGUI);

                        if (purchase10DayTimeUntilAudio < 0f)
                        {
                            // Clip 1 plays below 0.4 (40%), clip 2 below 0.73 (33%), and clip 3
                            // otherwise (27%).
                            float checkBoing = UnityEngine.Random.Range(0f, 1f);
                            if (checkBoing < 0.4f)
                            {
                                gm.audioManager.PlayOneShot(purchase10DayAudioClip1);
                            }
                            else if (checkBoing < 0.73f)
                            {
                                gm.audioManager.PlayOneShot(purchase10DayAudioClip2);
                            }
                            else
                            {
                                gm.audioManager.PlayOneShot(purchase10DayAudioClip3);
                            }
                        }
                    }
                }
            }
            else
            {
                // The run ends once every launch tick has passed, whether or not a pool diamond
                // was free for it.
                purchase10DayIsActive = false;
            }
        }
    }

    /// <summary>
    /// Loops until aborted. With the default values: 2 s hidden, 1.25 s shown still, 2.5 s of eased
    /// travel and a 1 s hold, for 6.75 s per loop.
    /// </summary>
    public void UpdateTutorialHandAnimation(float deltaTime)
    {
        if (tutorialIsAnimatingHand == true)
        {
            tutorialAnimCurTime += deltaTime;

            // Wait some time...
            if (tutorialCurStep == 1)
            {
                if (tutorialAnimCurTime > tutorialAnimPreDelayTime)
                {
                    tutorialHand.enabled = true;
                    tutorialAnimCurTime = 0f;
                    tutorialCurStep++;
                }
            }
            // Then show the hand for a little and wait a little
            // This is just for cleanosity
            else if (tutorialCurStep == 2)
            {
                if (tutorialAnimCurTime > tutorialAnimFirstShowTime)
                {
                    tutorialAnimCurTime = 0f;
                    tutorialCurStep++;
                }
            }

            // Then animate the offset from start to end, over some period
            else if (tutorialCurStep == 3)
            {
                if (tutorialAnimCurTime >= tutorialAnimTravelTime)
                {
                    // Set it at the end and wait a little bit longer
                    tutorialHand.transform.localPosition = tutorialHandEndPos;
                    tutorialAnimCurTime = 0f;
                    tutorialCurStep++;
                }
                else
                {
                    float rawPercent = tutorialAnimCurTime / tutorialAnimTravelTime;
                    // A quadratic ease-in-out maps the elapsed fraction onto the lerp, so the hand
                    // starts and stops gently.
                    float percent = GardavioEasing.EaseInOut(rawPercent, MeEasingType.Quadratic);
                    tutorialHand.transform.localPosition = Vector3.Lerp(tutorialHandStartPos, tutorialHandEndPos, percent);
                }
            }

            // Finally, hide the hand away, and give it a start delay and start over.
            else
            {
                // The last stage holds at the end point for the end hold time before the loop starts
                // again.
                if (tutorialAnimCurTime >= tutorialAnimEndHoldTime)
                {
                    // Set it back at the start
                    tutorialHand.transform.localPosition = tutorialHandStartPos;
                    tutorialHand.enabled = false;
                    tutorialAnimCurTime = 0f;

                    // Repeat the animation forever.
                    tutorialCurStep = 1;
                }
            }
        }
    }

    /// <summary>
    /// Copies skin colours into each type by its enum, then recolours tiles from their
    /// filledByType, the slots and the diamond pool. The types must update first, because the tiles
    /// and slots are handed the updated type objects.
    /// </summary>
    public void HandleSkinChange()
    {
        for (int i = 0; i < theTypes.Length; i++)
        {
            switch (theTypes[i].myType)
            {
                case PlaceableType.TYPE.NONE:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorNone;
                    break;
                }
                case PlaceableType.TYPE.ONE:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorOne;
                    break;
                }
                case PlaceableType.TYPE.TWO_HORIZONTAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorTwo_H;
                    break;
                }
                case PlaceableType.TYPE.TWO_VERTICAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorTwo_V; 
                    break;
                }
                case PlaceableType.TYPE.THREE_VERTICAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThree_V; 
                    break;
                }
                case PlaceableType.TYPE.THREE_HORIZONTAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThree_H; 
                    break;
                }
                case PlaceableType.TYPE.THREE_BOT_LEFT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThreeBotLeft; 
                    break;
                }
                case PlaceableType.TYPE.THREE_BOT_RIGHT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThreeBotRight; 
                    break;
                }
                case PlaceableType.TYPE.THREE_TOP_LEFT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThreeTopLeft; 
                    break;
                }
                case PlaceableType.TYPE.THREE_TOP_RIGHT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorThreeTopRight; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_SQUARE:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFourSquare; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_HORIZONTAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFour_H; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_VERTICAL:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFour_V; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_T_UP:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFourUp;
                    break;
                }
                case PlaceableType.TYPE.FOUR_T_DOWN:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFourDown; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_T_LEFT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFourLeft; 
                    break;
                }
                case PlaceableType.TYPE.FOUR_T_RIGHT:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFourRight; 
                    break;
                }
                case PlaceableType.TYPE.FIVE:
                {
                    theTypes[i].myColor = gm.skinCurrent.colorFive; 
                    break;
                }
            }
        }

        // Loop thru each tile and update its color from the type that filled it.
        for(int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                // An enum not found in theTypes resolves to theTypeNONE.
                PlaceableType currentTypeToModify = GetPlaceableTypeFromEnum(theTiles[i, j].filledByType);
                theTiles[i, j].HandleTypeColorChange(currentTypeToModify);
            }
        }
        
        for (int i = 0; i < placeables.Count; i++)
        {
            placeables[i].HandleTypeColorChange();
        }

        for (int i = 0; i < numDiamondPrefabs; i++)
        {
            diamonds[i].mySprite.color = gm.skinCurrent.colorUI_DiamondModifier;
        }
    }

    /// <summary>
    /// Builds the pool once; each diamond starts hidden under tileParent and is named by its
    /// 1-based position.
    /// </summary>
    public void CreateAndSetupDiamonds()
    {
        if (diamondPrefab == null)
        {
            Debug.LogError("diamondPrefab is null on TileManager. GAME WILL FAIL");
            return;
        }

        for (int i = 0; i < numDiamondPrefabs; i++)
        {
            TileDiamond go = Instantiate(diamondPrefab);
            go.InitializeAfterSpawn(0f, 0f, tileActualSize);
            go.DoSetMainParent(tileParent);

            go.name = "Diamond [" + (i + 1) + "]";

            go.Hide();
            diamonds[i] = go;
        }
    }

    /// <summary>
    /// Lays out the board centred on the origin: with size 50 and gap 3, startX = -3.5 × 53 =
    /// -185.5, and each step adds 53, so column 7 sits at 185.5. It also builds the three slots and
    /// the drop highlight; each early return leaves the parts after it unbuilt.
    /// </summary>
    public void CreateAndSetupTiles()
    {
        if (tilePrefab == null)
        {
            Debug.LogError("TilePrefab is null on TileManager. GAME WILL FAIL");
            return;
        }

        tileActualGap = tileDesignGap;
        tileActualSize = tileDesignSize;

        tilePrefab.InitializeAfterSpawn(0, 0, 0f, 0f, tileActualSize);
        // The y start uses the same value shifted by tileYOffset.
        float startX = -1f * ((tileActualSize * 3.5f) + (tileActualGap * 3.5f));
        float startY = startX + tileYOffset;

        // The edges lie half a tile beyond the outer centres: -185.5 - 25 = -210.5.
        boardMinX = startX - 0.5f * tileActualSize;
        boardMaxX = -boardMinX;
        // The Y edges reuse the X values, which is why drag y removes tileYOffset first.
        boardMinY = boardMinX;
        boardMaxY = boardMaxX;

        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            float startY_Local = startY;
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                TileSingle go = Instantiate(tilePrefab);
                go.InitializeAfterSpawn(i, j, startX, startY_Local, tileActualSize);
                go.transform.SetParent(tileParent);

                go.name = "Tile [" + (i + 1) + ", " + (j + 1) + "]";

                go.MarkAsUnfilled(gm.skinCurrent.colorUnfilled);
                go.Hide();
                theTiles[i, j] = go;
                startY_Local += (tileActualSize + tileActualGap);
            }
            startX += (tileActualSize + tileActualGap);
        }

        // NOW DO SOMETHING DIFFERENT: Make the dragging placeables, which will come in layers.
        // There's three prefabs, 

        if (placePrefab == null)
        {
            Debug.LogError("PlacePrefab is null on TileManager. GAME WILL FAIL");
            return;
        }

        // Slots start one increment left of 0, so they sit at -4, 0 and 4.
        float placeLastX = -placeableXIncrement;
        // Slots rest placeableBotYOffset above the camera's bottom edge.
        float placeLastY = -gm.gameCamHalfHeight + placeableBotYOffset;

        placeableAnimInOffset = new Vector3(gm.gameCamHalfWidth * 2f, 0f, 0f);

        

        for (int i = 0; i < 3; i++)
        {
            TilePlaceable goP = Instantiate(placePrefab);
            Vector3 placeablePos = new Vector3(placeLastX, placeLastY, goP.transform.position.z);

            goP.name = "TilePlaceable " + (i + 1);
            goP.SetupForUI(tileActualSize, tileActualGap);
            goP.transform.parent = this.transform;
            goP.SetTargetPosition(placeablePos);
            goP.animInStartPos = placeablePos + placeableAnimInOffset;
            goP.ChangeToNewType(theTypes[0], null, -1);
            goP.Hide();
            placeables.Add(goP);

            placeLastX += placeableXIncrement;
        }

        dropHighlight = Instantiate(placeSnapHighlightPrefab);
        dropHighlight.name = "Drop Highlight";
        dropHighlight.SetupForUI(tileActualSize, tileActualGap);
        dropHighlight.transform.parent = this.transform;
        // The highlight is parked far below until a drag shows it.
        dropHighlight.SetTargetPosition(new Vector3(0, -100f, dropHighlight.transform.position.z));
        dropHighlight.Hide();
    }

    public void HideAllTiles()
    {
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                theTiles[i, j].Hide();
            }
        }

        for (int i = 0; i < placeables.Count; i++)
        {
            placeables[i].Hide();
        }
    }

    /// <summary>
    /// Empties and shows every tile in the current skin's unfilled colour; showing also brings back
    /// tiles hidden for the tutorial.
    /// </summary>
    public void ResetAllTileData()
    {

        gm.skinCurrent.ForceSkinUpdate();
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                theTiles[i, j].colorFilled = gm.skinCurrent.colorUnfilled;
                theTiles[i, j].colorUnfilled = gm.skinCurrent.colorUnfilled;
                theTiles[i, j].isFilled = false;
                theTiles[i, j].filledByType = PlaceableType.TYPE.NONE;
                theTiles[i, j].MarkAsUnfilled(gm.skinCurrent.colorUnfilled);
                theTiles[i, j].Show();
            }
        }
    }

    /// <summary>
    /// Builds a plus shape: columns 3 and 4 and rows 3 and 4 are filled with random types, their 2
    /// by 2 crossing is left empty, and every other tile is emptied and hidden. A square placed in
    /// the hole then completes four lines at once.
    /// </summary>
    public void SetupTutorialTileData()
    {
        bool isInVerticalArm = false;
        bool isInHorizontalArm = false;
        bool isInMiddle = false;
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {

                isInVerticalArm = (i == 3 || i == 4);
                isInHorizontalArm = (j == 3 || j == 4);
                isInMiddle = (isInVerticalArm && isInHorizontalArm);

                // Fill the two middle rows and columns EXCEPT the four middle tiles,
                // leave the four middle tiles empty and hide everything else.
                if (!isInMiddle)
                {
                    if (isInVerticalArm || isInHorizontalArm)
                    {
                        PlaceableType fillType = GetRandomPlaceableType();
                        theTiles[i, j].FillWithColor(fillType.myColor, fillType.myType);
                        continue;
                    }
                }

                if (isInMiddle)
                {
                    theTiles[i, j].MarkAsUnfilled(gm.skinCurrent.colorUnfilled);
                }
                else
                {
                    theTiles[i, j].MarkAsUnfilled(gm.skinCurrent.colorUnfilled);
                    theTiles[i, j].Hide();
                }
            }
        }
    }

    /// <summary>
    /// Maps a board coordinate to a cell index by moving the left edge to 0 and dividing by the
    /// pitch. With the default values, -185.5 gives 25 / 53 → 0 and 185.5 gives 396 / 53 → 7.
    /// Results are clamped to 0..7, and because boardMinY equals boardMinX, the same mapping serves
    /// y.
    /// </summary>
    public int CalcZeroBasedGridLoc(float point)
    {
        float toReturn = point + boardMaxX;
        toReturn /= (tileActualGap + tileActualSize);
        int toReturnInt = (int)toReturn;
        toReturnInt = Mathf.Clamp(toReturnInt, 0, NUM_ROWSCOLS - 1);
        return toReturnInt;
    }

    /// <summary>
    /// Board cells and slots are saved only while a game is active. The diamond counters, the
    /// carried chance bonus and the tutorial flag are saved on every call.
    /// </summary>
    public void SavePlayerPrefs()
    {
        if (gm.tileGameIsActive == true)
        {
            for (int i = 0; i < NUM_ROWSCOLS; i++)
            {
                for (int j = 0; j < NUM_ROWSCOLS; j++)
                {
                    int getEnumAsInt = (int)theTiles[i, j].filledByType;
                    PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_INPROGRESS_PREFIX + "_" + i + "_" + j, getEnumAsInt);

                    // A gem cell is written as 1 and any other cell as 0, so a gem from an earlier
                    // save does not come back. The loader reads 1 as a gem.
                    if (theTiles[i, j].myDiamond != null)
                    {
                        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_INPROGRESS_DIAMOND_PREFIX + "_" + i + "_" + j, 1);
                    }
                    else
                    {
                        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_INPROGRESS_DIAMOND_PREFIX + "_" + i + "_" + j, 0);
                    }
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (placeables[i].isHidden == true)
                {
                    // A hidden slot is saved as NONE with diamond index -1.
                    int theEnumAsInt = (int)theTypeNONE.myType;
                    PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_PREFIX + "_" + i, theEnumAsInt);
                    PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_DIAMONDINDEX + "_" + i, -1);
                }
                else
                {
                    int theEnumAsInt = (int)placeables[i].myType.myType;
                    PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_PREFIX + "_" + i, theEnumAsInt);
                    PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_DIAMONDINDEX + "_" + i, placeables[i].myAttachedDiamondIndex);
                }
            }
        }

        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_NUMPIECES_UNTIL_DIAMOND, numPiecesUntilNextDiamond);
        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUMPIECES_LAST_INDEX, randomishNumPiecesBetweenDiamondsLastIndex);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_DIAMOND_CHANCE_FAILED_BOOST, previousDiamondChanceFailedBonus);
        PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_TUTORIAL_DONE, isTutorialCompleted);
    }

    /// <summary>
    /// Fills the restore buffers and counters from the prefs without touching any tiles;
    /// ResumeGameFromSave applies them. Missing keys fall back as follows: cells and slots to empty
    /// (0), diamond indexes to -1, and the counters and tutorial flag to their current values.
    /// </summary>
    public void LoadPrefsAndReconfigure()
    {
        for (int i = 0; i < NUM_ROWSCOLS; i++)
        {
            for (int j = 0; j < NUM_ROWSCOLS; j++)
            {
                int getEnumAsInt = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_INPROGRESS_PREFIX + "_" + i + "_" + j, 0);
                PlaceableType theTypeWeFound = GetPlaceableTypeFromInt(getEnumAsInt);
                restoreSaveTileData[i, j] = theTypeWeFound.myType;

                // diamond part
                int theDiamondGot = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_INPROGRESS_DIAMOND_PREFIX + "_" + i + "_" + j, 0);
                // Only the value 1 marks a gem; any other value loads as none.
                if (theDiamondGot == 1)
                {
                    Debug.Log("LOADING diamond at [" + i + ", " + j + "] " + theDiamondGot);
                }
                restoreSaveDiamondData[i, j] = (theDiamondGot == 1);
            }
        }

        for (int i = 0; i < 3; i++)
        {
            int getThePlaceable = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_PREFIX + "_" + i, 0);
            PlaceableType theTypeWeFound = GetPlaceableTypeFromInt(getThePlaceable);
            restoreSavePlaceableData[i] = theTypeWeFound.myType;

            int getThePlaceableDiamondIndex = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_PLACEABLE_DIAMONDINDEX + "_" + i, -1);
            restoreSavePlaceableDiamondData[i] = getThePlaceableDiamondIndex;
        }

        // Sure, restore the last index of the diamond spawn.
        numPiecesUntilNextDiamond = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_NUMPIECES_UNTIL_DIAMOND, numPiecesUntilNextDiamond);
        randomishNumPiecesBetweenDiamondsLastIndex = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUMPIECES_LAST_INDEX, randomishNumPiecesBetweenDiamondsLastIndex);
        Debug.Log("LOADING PREFS - pieces until diamond[" + numPiecesUntilNextDiamond + "], last index[" + randomishNumPiecesBetweenDiamondsLastIndex + "]");

        previousDiamondChanceFailedBonus = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_DIAMOND_CHANCE_FAILED_BOOST, previousDiamondChanceFailedBonus);

        // NEW - SKIP THE TUTORIAL after first time.. for now. this way we
        // are making sure that the best game tests are correct
        isTutorialCompleted = PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_TUTORIAL_DONE, isTutorialCompleted);
    }
}
