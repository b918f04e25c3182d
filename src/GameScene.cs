/*
 * Builds the whole playable scene in code and returns its GameManager. Build first creates the
 * shared blank sprite and the hidden containers. It then adds the cameras, the managers, the
 * skins, the upgrades, the tile manager, the UI and the floating texts, linking them through their
 * public fields. FillNullFields then fills every engine-typed reference still left null, so
 * nothing in the game code meets an unset field. The helpers Make, Add, MakeButton and Clip create
 * all the named objects, components and silent clips. Values set explicitly before a fill are
 * kept, because the fill only touches null fields.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene, built in code: the objects and inspector values the game code looks up or binds, in
/// their plainest working form. Everything is built under an inactive root that is activated last,
/// so Awake sees the values as at scene load. Prefabs sit under an inactive holder.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Shared by every sprite slot: a 100x100 texture at 100 pixels per unit, which makes it 1x1
    /// world unit with a centred pivot. Build creates it first because most of the helpers use it.
    /// </summary>
    private static Sprite blankSprite;

    public static GameManager Build()
    {
        blankSprite = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
        blankSprite.name = "Blank";

        GameObject root = new GameObject("Scene");
        root.SetActive(false);
        GameObject prefabs = Make("Prefabs", root.transform);
        // This holder stays inactive after the root is activated, so the prefab templates under it
        // never become live objects.
        prefabs.SetActive(false);

        // Cameras: the game camera sees 20 units of height; the UI camera maps UI units to screen pixels.
        Camera gameCamera = Make("GameCamera", root.transform).AddComponent<Camera>();
        gameCamera.orthographicSize = 10f;
        // The camera sits at z -10 facing +z. Pieces at z -2, the board near 0 and the background
        // at z 10 all lie in front of it.
        gameCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
        Camera uiCamera = Make("UICamera", root.transform).AddComponent<Camera>();
        // Half the screen height, with the camera centred on the screen, maps UI point (x, y) to
        // pixel (x, y). For example, on a 1080x1920 screen the size is 960 and the camera sits at
        // (540, 960).
        uiCamera.orthographicSize = Screen.height / 2f;
        uiCamera.transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);

        // GameManager and AudioManager with their sources.
        GameObject goGM = Make("GameManager", root.transform);
        GameManager gm = goGM.AddComponent<GameManager>();
        AudioManager am = goGM.AddComponent<AudioManager>();
        // All three sources sit on the GameManager object. Only the countdown source gets a clip
        // up front: a silent 5-second one.
        am.audioSourceDefault = goGM.AddComponent<AudioSource>();
        am.audioSourceMusic = goGM.AddComponent<AudioSource>();
        am.audioEndGameCountdownSource = goGM.AddComponent<AudioSource>();
        am.audioEndGameCountdownSource.clip = Clip("EndGameTicking", 5f);
        am.mainMenuMusic = Clip("MainMenuMusic", 120f);
        am.audioGameMusic = new AudioClip[] { Clip("GameMusic1", 120f), Clip("GameMusic2", 120f), Clip("GameMusic3", 120f) };
        gm.audioManager = am;
        // gm receives the same two source instances as am, so both managers drive one default
        // source and one music source.
        gm.audioSourceDefault = am.audioSourceDefault;
        gm.audioSourceMusic = am.audioSourceMusic;
        gm.gameCamera1 = gameCamera;
        gm.uiCamera = uiCamera;
        gm.diamondsAreNowSupported = true;
        gm.flatPlaneBackground = Make("FlatPlaneBackground", root.transform);
        gm.flatPlaneBackground.AddComponent<MeshRenderer>();
        gm.flatPlaneBackground.transform.localPosition = new Vector3(0f, 0f, 10f);
        // Fills every engine-typed field of gm still left null, including flatPlaneMatNormal,
        // which the next line reads. The fields assigned above are kept.
        FillNullFields(gm, root.transform, "");
        gm.flatPlaneBackground.renderer.material = gm.flatPlaneMatNormal;

        // Skins: a free default one and two to buy.
        SkinData skinClassic = MakeSkin(goGM.transform, "Skin Classic", "A1", SkinData.SKIN_TYPE.NORMAL, new Color(0.85f, 0.85f, 0.85f), new Color(0.95f, 0.95f, 0.9f), new Color(0.2f, 0.4f, 0.8f));
        // Only the classic skin is marked as the default. The skins differ only in their three
        // background colours, their type and their ID.
        skinClassic.isDefault = true;
        SkinData skinNight = MakeSkin(goGM.transform, "Skin Night", "B1", SkinData.SKIN_TYPE.NORMAL, new Color(0.25f, 0.25f, 0.3f), new Color(0.1f, 0.1f, 0.15f), new Color(0.05f, 0.05f, 0.2f));
        SkinData skinRainbow = MakeSkin(goGM.transform, "Skin Rainbow", "C1", SkinData.SKIN_TYPE.RAINBOW_BACKGROUND, new Color(0.9f, 0.9f, 1f), Color.white, new Color(0.6f, 0.2f, 0.6f));
        gm.skinDefault = skinClassic;

        // The upgrade objects live under the GameManager object, next to the skins, which the skin
        // upgrades refer to.
        BuildUpgrades(goGM.transform, skinClassic, skinNight, skinRainbow);

        gm.tileManager = BuildTileManager(root.transform, prefabs.transform);

        // The UI under one canvas; UI units are screen pixels.
        GameObject goCanvas = Make("Canvas", root.transform);
        // gm is passed in so the main-menu buttons can call its methods when clicked.
        gm.theUI = BuildUI(goCanvas, gm);
        gm.floatyManager = BuildFloaty(root.transform, goCanvas.transform, prefabs.transform);

        // Activating the root is the last step, after every field has been wired.
        root.SetActive(true);
        return gm;
    }

    /// <summary>
    /// Creates one Upgrade per shop or menu entry under parent. Tiered entries are chained through
    /// the dependency argument, so each tier names the one before it, and values arrays are
    /// replaced after MakeUpgrade wherever the default {1} does not fit.
    /// </summary>
    private static void BuildUpgrades(Transform parent, SkinData skinClassic, SkinData skinNight, SkinData skinRainbow)
    {
        Upgrade.MenuType gen = Upgrade.MenuType.GENERAL;
        Upgrade.CostType gems = Upgrade.CostType.USES_DIAMONDS;

        // The zap tiers cost 3, 8, 15 and 25 gems, and each tier from 2 to 4 depends on the one
        // before it.
        Upgrade zap1 = MakeUpgrade(parent, "Zap 1", Upgrade.UpgradeType.GEN_ZAP_1, gen, gems, "ZAP1", "", 3f, null);
        Upgrade zap2 = MakeUpgrade(parent, "Zap 2", Upgrade.UpgradeType.GEN_ZAP_2, gen, gems, "ZAP2", "", 8f, zap1);
        Upgrade zap3 = MakeUpgrade(parent, "Zap 3", Upgrade.UpgradeType.GEN_ZAP_3, gen, gems, "ZAP3", "", 15f, zap2);
        MakeUpgrade(parent, "Zap 4", Upgrade.UpgradeType.GEN_ZAP_4, gen, gems, "ZAP4", "", 25f, zap3);

        // Gem rate values are percent faster gems; index 0 is the value before buying.
        Upgrade rate1 = MakeUpgrade(parent, "Gem Rate 1", Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_1, gen, gems, "RATE1", "Gems come 20% sooner", 5f, null);
        rate1.values = new float[] { 0f, 20f };
        Upgrade rate2 = MakeUpgrade(parent, "Gem Rate 2", Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_2, gen, gems, "RATE2", "Gems come 20% sooner", 10f, rate1);
        rate2.values = new float[] { 0f, 20f };
        Upgrade rate3 = MakeUpgrade(parent, "Gem Rate 3", Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_3, gen, gems, "RATE3", "Gems come 30% sooner", 20f, rate2);
        rate3.values = new float[] { 0f, 30f };
        Upgrade rate4 = MakeUpgrade(parent, "Gem Rate 4", Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_4, gen, gems, "RATE4", "Gems come 30% sooner", 35f, rate3);
        rate4.values = new float[] { 0f, 30f };

        // Diagonals has no dependency and keeps the default values {1}.
        MakeUpgrade(parent, "Diagonals", Upgrade.UpgradeType.GEN_DIAGONALS, gen, gems, "DIAG", "Full diagonals clear too", 12f, null);

        // Start bonus values are points added at the start of each game.
        Upgrade bonus1 = MakeUpgrade(parent, "Start Bonus 1", Upgrade.UpgradeType.GEN_START_BONUS_1, gen, gems, "BONUS1", "Start each game with +20 points and a gem chance", 4f, null);
        // Each start-bonus tier has a single value, and the tiers depend on one another like the
        // zap chain.
        bonus1.values = new float[] { 20f };
        Upgrade bonus2 = MakeUpgrade(parent, "Start Bonus 2", Upgrade.UpgradeType.GEN_START_BONUS_2, gen, gems, "BONUS2", "Start each game with +30 more points and a gem chance", 10f, bonus1);
        bonus2.values = new float[] { 30f };
        Upgrade bonus3 = MakeUpgrade(parent, "Start Bonus 3", Upgrade.UpgradeType.GEN_START_BONUS_3, gen, gems, "BONUS3", "Start each game with +50 more points and a gem chance", 20f, bonus2);
        bonus3.values = new float[] { 50f };

        // One skin upgrade per skin; the third shows once two skins are owned.
        Upgrade skin1 = MakeUpgrade(parent, "Skin Classic", Upgrade.UpgradeType.SKIN_TYPE, Upgrade.MenuType.SKINS, gems, "SKIN_A1", "Classic skin", 0f, null);
        // The free classic skin costs 0 and carries the default skin's data.
        skin1.isAFreeSkin = true;
        skin1.mySkinData = skinClassic;
        Upgrade skin2 = MakeUpgrade(parent, "Skin Night", Upgrade.UpgradeType.SKIN_TYPE, Upgrade.MenuType.SKINS, gems, "SKIN_B1", "Night skin", 6f, null);
        skin2.mySkinData = skinNight;
        Upgrade skin3 = MakeUpgrade(parent, "Skin Rainbow", Upgrade.UpgradeType.SKIN_TYPE, Upgrade.MenuType.SKINS, gems, "SKIN_C1", "Rainbow skin", 15f, null);
        skin3.mySkinData = skinRainbow;
        skin3.numSkinsPreFullyVisible = 2;

        // Shop: the free gems (watch an ad, then a cooldown), the store packs, the review button and
        // the ad-removal note.
        Upgrade.MenuType shop = Upgrade.MenuType.SHOP;
        // Costs an ad rather than gems. Its one value is the 10 gems given, and it is both
        // consumable and time-controlled, with timeUntilActiveMaxTime set to 1800.
        Upgrade free = MakeUpgrade(parent, "Free Gems", Upgrade.UpgradeType.SPECIAL_FREE_DIAMONDS, shop, Upgrade.CostType.WATCH_AD, "FREE", "Watch an ad for 10 free gems", 0f, null);
        free.values = new float[] { 10f };
        free.isConsumableBehavior = true;
        free.isTimeControlledActivity = true;
        free.timeUntilActiveMaxTime = 1800f;
        // MakeConsumable replaces values with the gem amount. Its analytics suffixes are 1, 2, 3,
        // and 10 for the ten-day pack.
        MakeConsumable(MakeUpgrade(parent, "Gem Pack 1", Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS1, shop, Upgrade.CostType.IAP, "IAP1", "100 gems", 0f, null), 100f, 1);
        MakeConsumable(MakeUpgrade(parent, "Gem Pack 2", Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS2, shop, Upgrade.CostType.IAP, "IAP2", "300 gems", 0f, null), 300f, 2);
        MakeConsumable(MakeUpgrade(parent, "Gem Pack 3", Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS3, shop, Upgrade.CostType.IAP, "IAP3", "1000 gems", 0f, null), 1000f, 3);
        MakeConsumable(MakeUpgrade(parent, "Gem Pack 10 Day", Upgrade.UpgradeType.SPECIAL_PURCHASE_10DAY, shop, Upgrade.CostType.IAP, "IAP10DAY", "50 gems every day for 10 days", 0f, null), 50f, 10);
        MakeUpgrade(parent, "Review", Upgrade.UpgradeType.SPECIAL_REVIEW_BUTTON, shop, Upgrade.CostType.NO_COST, "REVIEW", "Enjoying the game? Leave a review!", 0f, null);
        Upgrade adText = MakeUpgrade(parent, "Ad Removal", Upgrade.UpgradeType.SPECIAL_AD_REMOVAL_TEXT, shop, Upgrade.CostType.SEPARATOR_TEXT, "ADTEXT", "Any purchase turns off timed ads", 0f, null);
        // This text takes the place of the base description at the point where the game code
        // chooses displayDescFirstString.
        adText.displayDescFirstString = "Timed ads are off. Thank you!";
    }

    /// <summary>
    /// Builds an upgrade on a new child object named after its display name. Every upgrade made
    /// here has maxTimesUpgradable 1, a one-entry cost array holding price, and default values {1},
    /// which callers may overwrite.
    /// </summary>
    private static Upgrade MakeUpgrade(Transform parent, string name, Upgrade.UpgradeType type, Upgrade.MenuType menu, Upgrade.CostType cost, string suffix, string desc, float price, Upgrade dependency)
    {
        Upgrade up = Make(name, parent).AddComponent<Upgrade>();
        up.myType = type;
        up.myMenuType = menu;
        up.myCostType = cost;
        up.preferenceSuffix = suffix;
        up.displayNameBase = name;
        up.displayDescBase = desc;
        up.maxTimesUpgradable = 1;
        up.upgradeCosts = new float[] { price };
        up.values = new float[] { 1f };
        up.preUpgradeDependency = dependency;
        return up;
    }

    /// <summary>
    /// Turns an upgrade into a consumable pack. Its single value becomes the gem amount, and the
    /// suffix tells the packs apart in analytics.
    /// </summary>
    private static void MakeConsumable(Upgrade up, float gemValue, int analyticsSuffix)
    {
        up.values = new float[] { gemValue };
        up.isConsumableBehavior = true;
        up.analyticsIntSuffix = analyticsSuffix;
    }

    /// <summary>
    /// Creates a skin with its own new material. Only the three background colours passed in vary
    /// between skins; every skin shares the same piece colours set below.
    /// </summary>
    private static SkinData MakeSkin(Transform parent, string name, string id, SkinData.SKIN_TYPE type, Color unfilled, Color game, Color menu)
    {
        SkinData skin = Make(name, parent).AddComponent<SkinData>();
        skin.skinID = id;
        skin.myType = type;
        skin.skinMaterial = new Material();
        skin.colorUnfilled = unfilled;
        skin.colorGameBackground = game;
        skin.colorMainMenuBackground = menu;
        skin.colorOne = new Color(0.9f, 0.3f, 0.3f);
        // Chained assignment gives the horizontal and vertical variants one shared colour. The
        // lines below do the same for the three-tile corners and the four-tile shapes.
        skin.colorTwo_H = skin.colorTwo_V = new Color(0.9f, 0.6f, 0.2f);
        skin.colorThree_H = skin.colorThree_V = new Color(0.9f, 0.9f, 0.2f);
        skin.colorThreeBotLeft = skin.colorThreeBotRight = skin.colorThreeTopLeft = skin.colorThreeTopRight = new Color(0.3f, 0.8f, 0.3f);
        skin.colorFourSquare = new Color(0.3f, 0.6f, 0.9f);
        skin.colorFour_H = skin.colorFour_V = new Color(0.3f, 0.8f, 0.8f);
        skin.colorFourUp = skin.colorFourDown = skin.colorFourLeft = skin.colorFourRight = new Color(0.6f, 0.3f, 0.9f);
        skin.colorFive = new Color(0.9f, 0.3f, 0.7f);
        return skin;
    }

    private static TileManager BuildTileManager(Transform root, Transform prefabs)
    {
        TileManager tm = Make("TileManager", root).AddComponent<TileManager>();

        // Sizes in world units: an 8x8 board of 1-unit tiles with 0.1 gaps around the centre, and
        // three piece slots 3.6 apart, 3.5 above the bottom of the 20-unit-high view.
        tm.tileDesignSize = 1f;
        tm.tileDesignGap = 0.1f;
        tm.placeableBotYOffset = 3.5f;
        tm.placeableXIncrement = 3.6f;
        tm.scoreForNumRows = new float[] { 10f, 25f, 50f, 100f };
        tm.numPiecesUntilNextDiamond = 5f;
        tm.randomishNumPiecesBetweenDiamonds = new float[] { 4f, 7f, 5f, 8f, 6f };
        // Four row-clear clips, each silent and half a second long.
        tm.audioRowColCleared = new AudioClip[] { Clip("RowCleared1", 0.5f), Clip("RowCleared2", 0.5f), Clip("RowCleared3", 0.5f), Clip("RowCleared4", 0.5f) };

        // The shapes the code handles, with weights for easy and hard play and their tile counts.
        tm.theTypes = new PlaceableType[]
        {
            MakeType("One", PlaceableType.TYPE.ONE, 1, 6, 3),
            MakeType("Two Horizontal", PlaceableType.TYPE.TWO_HORIZONTAL, 2, 6, 4),
            MakeType("Two Vertical", PlaceableType.TYPE.TWO_VERTICAL, 2, 6, 4),
            MakeType("Three Horizontal", PlaceableType.TYPE.THREE_HORIZONTAL, 3, 5, 5),
            MakeType("Three Vertical", PlaceableType.TYPE.THREE_VERTICAL, 3, 5, 5),
            MakeType("Three Bottom Left", PlaceableType.TYPE.THREE_BOT_LEFT, 3, 4, 5),
            MakeType("Three Bottom Right", PlaceableType.TYPE.THREE_BOT_RIGHT, 3, 4, 5),
            MakeType("Three Top Left", PlaceableType.TYPE.THREE_TOP_LEFT, 3, 4, 5),
            MakeType("Three Top Right", PlaceableType.TYPE.THREE_TOP_RIGHT, 3, 4, 5),
            MakeType("Four Square", PlaceableType.TYPE.FOUR_SQUARE, 4, 4, 5),
            MakeType("Four Horizontal", PlaceableType.TYPE.FOUR_HORIZONTAL, 4, 3, 4),
            MakeType("Four Vertical", PlaceableType.TYPE.FOUR_VERTICAL, 4, 3, 4),
            MakeType("Four T Up", PlaceableType.TYPE.FOUR_T_UP, 4, 2, 4),
            MakeType("Four T Down", PlaceableType.TYPE.FOUR_T_DOWN, 4, 2, 4),
            MakeType("Four T Left", PlaceableType.TYPE.FOUR_T_LEFT, 4, 2, 4),
            MakeType("Four T Right", PlaceableType.TYPE.FOUR_T_RIGHT, 4, 2, 4),
            MakeType("Five", PlaceableType.TYPE.FIVE, 5, 1, 3),
        };
        // Kept outside theTypes, with zero tiles and zero weights.
        tm.theTypeNONE = MakeType("None", PlaceableType.TYPE.NONE, 0, 0, 0);

        // Prefabs: a tile (1 unit, scaled to the tile size by the code), a piece, the drop
        // highlight and a gem. Pieces sit in front of the board (lower z), so a tap on the board
        // reaches the board tile last, as OverlapPointAll sorts by z.
        GameObject goTile = Make("Tile", prefabs);
        // The tag is how tiles are told apart from pieces, which use TAG_TILEPLACEABLE.
        goTile.tag = GardavioUtils.TAG_TILESINGLE;
        goTile.AddComponent<SpriteRenderer>().sprite = blankSprite;
        // A 1x1 collider matches the 1-unit blank sprite.
        goTile.AddComponent<BoxCollider2D>().size = Vector2.one;
        tm.tilePrefab = goTile.AddComponent<TileSingle>();
        // mySprite points at the SpriteRenderer added two lines up, so the tile's own reference
        // and the component are the same object.
        tm.tilePrefab.mySprite = goTile.GetComponent<SpriteRenderer>();

        tm.placePrefab = MakePiecePrefab("Piece", prefabs, tm.tilePrefab, GardavioUtils.TAG_TILEPLACEABLE, -2f);
        // The drop highlight is untagged, so tag checks skip it. At z -1 it lies between the
        // pieces at -2 and the board.
        tm.placeSnapHighlightPrefab = MakePiecePrefab("DropHighlight", prefabs, tm.tilePrefab, "Untagged", -1f);

        GameObject goGem = Make("Gem", prefabs);
        // At z -0.5 a gem sits in front of the board but behind the highlight and the pieces.
        goGem.transform.localPosition = new Vector3(0f, 0f, -0.5f);
        tm.diamondPrefab = goGem.AddComponent<TileDiamond>();
        tm.diamondPrefab.mySprite = goGem.AddComponent<SpriteRenderer>();
        tm.diamondPrefab.mySprite.sprite = blankSprite;

        // Glass explosions for zaps.
        tm.explodeGlassEffects = new ExplodeGlass[3];
        for (int i = 0; i < tm.explodeGlassEffects.Length; i++)
        {
            // These effects are children of the tile manager rather than prefabs, so they become
            // live when the root activates.
            tm.explodeGlassEffects[i] = Make("ExplodeGlass" + (i + 1), tm.transform).AddComponent<ExplodeGlass>();
        }

        // Clips, the tile parent, the tutorial hand, the particle system and the explosion material.
        FillNullFields(tm, tm.transform, "");
        // tutorialHand only exists after the fill above, so its sprite can only be set here.
        tm.tutorialHand.sprite = blankSprite;
        return tm;
    }

    private static PlaceableType MakeType(string name, PlaceableType.TYPE type, int numTiles, int weightEasy, int weightHard)
    {
        // Every type is white. The easy and hard weights go to myWeightInt and myWeightIntMax.
        PlaceableType pt = new PlaceableType();
        pt.myName = name;
        pt.myType = type;
        pt.myColor = Color.white;
        pt.myNumTiles = numTiles;
        pt.myWeightInt = weightEasy;
        pt.myWeightIntMax = weightHard;
        return pt;
    }

    /// <summary>
    /// Builds a piece-shaped template at depth z. Its collider keeps the default size, and both
    /// piece templates share the single tile prefab for their tiles.
    /// </summary>
    private static TilePlaceable MakePiecePrefab(string name, Transform prefabs, TileSingle tilePrefab, string tag, float z)
    {
        GameObject go = Make(name, prefabs);
        go.tag = tag;
        go.transform.localPosition = new Vector3(0f, 0f, z);
        go.AddComponent<BoxCollider2D>();
        TilePlaceable piece = go.AddComponent<TilePlaceable>();
        piece.myTilePrefab = tilePrefab;
        piece.audioEndGameAnimStarted = new AudioClip[] { Clip("PieceFlyOff1", 0.5f), Clip("PieceFlyOff2", 0.5f) };
        return piece;
    }

    /// <summary>
    /// Puts the Canvas on the canvas object and UI_2D on a child named UI. Every named button and
    /// text becomes a child object whose name the console's click command can match.
    /// </summary>
    private static UI_2D BuildUI(GameObject goCanvas, GameManager gm)
    {
        Transform canvas = goCanvas.transform;
        UI_2D ui = Make("UI", canvas).AddComponent<UI_2D>();
        ui.canvas = goCanvas.AddComponent<Canvas>();

        // The main menu: its texts and buttons live in the end-game window, which flies in and out.
        ui.ballEndGameWindow = Make("ballEndGameWindow", canvas).transform as RectTransform;
        Transform window = ui.ballEndGameWindow;
        ui.ballEndGameScoreCurrent = Add<Text>("ballEndGameScoreCurrent", window);
        ui.ballEndGameScoreHigh = Add<Text>("ballEndGameScoreHigh", window);
        ui.ballStartBtnText = Add<Text>("ballStartBtnText", window);
        // Each listener captures gm and calls the matching GameManager method when the button is
        // clicked.
        ui.menuStartBtn = MakeButton("menuStartBtn", window, () => gm.TileStartGame());
        ui.menuShopBtn = MakeButton("menuShopBtn", window, () => gm.DoShopButtonPressedFromMainMenu());
        ui.menuShopBtnRoot = ui.menuShopBtn.transform;
        ui.menuRateBtn = MakeButton("menuRateBtn", window, () => gm.DoRateButton());
        ui.menuMoreBtn = MakeButton("menuMoreBtn", window, () => gm.DoMoreButton());
        ui.menuLeaderboardBtn = MakeButton("menuLeaderboardBtn", window, () => gm.DoLeaderboardButton());
        ui.menuAchievementBtn = MakeButton("menuAchievementBtn", window, () => gm.DoAchievementButton());
        // Each overlay is a child of its button, so it moves and hides with it.
        ui.menuStartBtnOverlay = Add<Image>("menuStartBtnOverlay", ui.menuStartBtn.transform);
        ui.menuShopBtnOverlay = Add<Image>("menuShopBtnOverlay", ui.menuShopBtn.transform);
        ui.menuRateBtnOverlay = Add<Image>("menuRateBtnOverlay", ui.menuRateBtn.transform);
        ui.menuMoreBtnOverlay = Add<Image>("menuMoreBtnOverlay", ui.menuMoreBtn.transform);
        ui.menuLeaderboardBtnOverlay = Add<Image>("menuLeaderboardBtnOverlay", ui.menuLeaderboardBtn.transform);
        ui.menuAchievementBtnOverlay = Add<Image>("menuAchievementBtnOverlay", ui.menuAchievementBtn.transform);
        // The full-screen background is itself a button, and clicking it goes to the same handler
        // as the click-off-menu button below.
        ui.ballFullScreenBackground = MakeButton("ballFullScreenBackground", canvas, () => ui.DoUserPressedFullScreenFadePanel());

        // The in-game score, shown once there is a score.
        ui.backdropScore = Add<Image>("backdropScore", canvas);
        // The position is in UI units, which the UI camera maps one to one onto pixels. The
        // backdrop stays hidden until the game code activates it.
        ui.backdropScore.transform.localPosition = new Vector3(540f, 1800f, 0f);
        ui.backdropScore.gameObject.SetActive(false);
        ui.scoreTextNew = Add<Text>("scoreTextNew", ui.backdropScore.transform);
        ui.scoreInGameHighScore = Add<Text>("scoreInGameHighScore", ui.backdropScore.transform);
        ui.scoreInGameIcon = Add<Image>("scoreInGameIcon", ui.backdropScore.transform);
        ui.scoreTextAnimTransform = Make("scoreTextAnimTransform", ui.backdropScore.transform).transform as RectTransform;

        // Gems in the game, and the zap button with its count images.
        ui.diamondIcon = Add<Image>("diamondIcon", canvas);
        ui.diamondIcon.transform.localPosition = new Vector3(900f, 1800f, 0f);
        ui.diamondIconOverlay = Add<Image>("diamondIconOverlay", ui.diamondIcon.transform);
        ui.diamondText = Add<Text>("diamondText", canvas);
        ui.diamondText.transform.localPosition = new Vector3(1000f, 1800f, 0f);
        ui.blockDestroyButtonRoot = Add<Image>("blockDestroyButtonRoot", canvas);
        ui.blockDestroyButtonRoot.transform.localPosition = new Vector3(540f, 150f, 0f);
        // The zap button is added to the existing root Image rather than made with MakeButton, so
        // that image is the one the button uses.
        Button zap = ui.blockDestroyButtonRoot.gameObject.AddComponent<Button>();
        zap.onClick.AddListener(() => ui.DoDestroyBlockPushed());
        ui.blockDestroyRoot = ui.blockDestroyButtonRoot.transform as RectTransform;
        Transform zapRoot = ui.blockDestroyButtonRoot.transform;
        ui.blockDestroyThreeImage = Add<Image>("blockDestroyThreeImage", zapRoot);
        ui.blockDestroyTwoImage = Add<Image>("blockDestroyTwoImage", zapRoot);
        ui.blockDestroyOneImage = Add<Image>("blockDestroyOneImage", zapRoot);
        ui.blockDestroyNumRoot = Add<Image>("blockDestroyNumRoot", zapRoot);
        ui.blockDestroyNum = Add<Text>("blockDestroyNum", zapRoot);
        ui.blockDestroyX = Add<Image>("blockDestroyX", zapRoot);

        // Music and sound toggles (shown in a game).
        ui.musicButtonOn = MakeButton("musicButtonOn", canvas, () => ui.HandleMusicONButtonPressed());
        ui.musicButtonOff = MakeButton("musicButtonOff", canvas, () => ui.HandleMusicOFFButtonPressed());
        ui.audioButtonOn = MakeButton("audioButtonOn", canvas, () => ui.HandleAudioONButtonPressed());
        ui.audioButtonOff = MakeButton("audioButtonOff", canvas, () => ui.HandleAudioOFFButtonPressed());
        ui.musicButtonOnOverlay = Add<Image>("musicButtonOnOverlay", ui.musicButtonOn.transform);
        ui.musicButtonOffOverlay = Add<Image>("musicButtonOffOverlay", ui.musicButtonOff.transform);
        ui.audioButtonOnOverlay = Add<Image>("audioButtonOnOverlay", ui.audioButtonOn.transform);
        ui.audioButtonOffOverlay = Add<Image>("audioButtonOffOverlay", ui.audioButtonOff.transform);

        // The upgrade menu: title, gem count, tab buttons and the scrolling list of panels.
        ui.upgradePanelRootNew = Make("upgradePanelRootNew", canvas).transform as RectTransform;
        Transform menu = ui.upgradePanelRootNew;
        ui.upgradeTitleText = Add<Text>("upgradeTitleText", menu);
        ui.upgradeDiamondTitleText = Add<Text>("upgradeDiamondTitleText", menu);
        ui.upgradeDiamondTitleText.transform.localPosition = new Vector3(900f, 1700f, 0f);
        ui.menuUpgradeGeneralButton = MakeButton("menuUpgradeGeneralButton", menu, () => ui.DoUpgradeMenuGeneral());
        ui.menuUpgradeSkinsButton = MakeButton("menuUpgradeSkinsButton", menu, () => ui.DoUpgradeMenuSkins());
        ui.menuUpgradeShopButton = MakeButton("menuUpgradeShopButton", menu, () => ui.DoUpgradeMenuShop());
        // The three rows of tabs each repeat the same three handlers as the menu buttons above.
        ui.tabsState1UpgradesButton = MakeButton("tabsState1UpgradesButton", menu, () => ui.DoUpgradeMenuGeneral());
        ui.tabsState1SkinsButton = MakeButton("tabsState1SkinsButton", menu, () => ui.DoUpgradeMenuSkins());
        ui.tabsState1ShopButton = MakeButton("tabsState1ShopButton", menu, () => ui.DoUpgradeMenuShop());
        ui.tabsState2UpgradesButton = MakeButton("tabsState2UpgradesButton", menu, () => ui.DoUpgradeMenuGeneral());
        ui.tabsState2SkinsButton = MakeButton("tabsState2SkinsButton", menu, () => ui.DoUpgradeMenuSkins());
        ui.tabsState2ShopButton = MakeButton("tabsState2ShopButton", menu, () => ui.DoUpgradeMenuShop());
        ui.tabsState3UpgradesButton = MakeButton("tabsState3UpgradesButton", menu, () => ui.DoUpgradeMenuGeneral());
        ui.tabsState3SkinsButton = MakeButton("tabsState3SkinsButton", menu, () => ui.DoUpgradeMenuSkins());
        ui.tabsState3ShopButton = MakeButton("tabsState3ShopButton", menu, () => ui.DoUpgradeMenuShop());
        ui.tweenNewUpgradeGeneralImage = Add<Image>("tweenNewUpgradeGeneralImage", menu);
        ui.tweenNewUpgradeSkinsImage = Add<Image>("tweenNewUpgradeSkinsImage", menu);
        ui.tweenNewUpgradeShopImage = Add<Image>("tweenNewUpgradeShopImage", menu);
        ui.scrollRect = Make("scrollRect", menu).AddComponent<ScrollRect>();
        ui.upgradesMainParent = Make("upgradesMainParent", ui.scrollRect.transform);
        ui.scrollContentArea = ui.upgradesMainParent.transform as RectTransform;
        // The scroll view scrolls upgradesMainParent, the object that displayed panels are placed
        // under.
        ui.scrollRect.content = ui.scrollContentArea;
        ui.upgradeUnlockParticles = new ParticleSystem[3];
        for (int i = 0; i < ui.upgradeUnlockParticles.Length; i++)
        {
            ui.upgradeUnlockParticles[i] = Make("upgradeUnlockParticles" + (i + 1), menu).AddComponent<ParticleSystem>();
        }
        ui.upgradeClickOffMenuButton = MakeButton("upgradeClickOffMenuButton", canvas, () => ui.DoUserPressedFullScreenFadePanel());
        ui.upgradesHiddenParent = Make("upgradesHiddenParent", canvas);
        // The inactive parent keeps the pooled panels hidden until the menu moves them elsewhere.
        ui.upgradesHiddenParent.SetActive(false);

        // The pool of upgrade panels, parked under the hidden parent until a menu shows them.
        ui.upgradePanels = new UI_UpgradePanel[12];
        for (int i = 0; i < ui.upgradePanels.Length; i++)
        {
            // The per-panel prefix keeps the children of different panels apart, for example
            // Panel1_uiButton and Panel2_uiButton.
            string prefix = "Panel" + (i + 1) + "_";
            UI_UpgradePanel panel = Make("Panel" + (i + 1), ui.upgradesHiddenParent.transform).AddComponent<UI_UpgradePanel>();
            panel.indexOfPanel = i;
            // The fill creates uiButton and uiChangeSkinButton, so it has to run before the
            // listeners are attached. Each lambda captures this iteration's own panel variable, so
            // each button reports its own panel.
            FillNullFields(panel, panel.transform, prefix);
            panel.uiButton.onClick.AddListener(() => ui.DoUpgradeBtnPressed(panel));
            panel.uiChangeSkinButton.onClick.AddListener(() => ui.DoChangeSkinBtnPressed(panel));
            ui.upgradePanels[i] = panel;
        }

        // Each menu's data gets its title, its tab button and an empty active-upgrade list.
        SetMenuData(ui.upgradeGeneral, "UPGRADES", ui.menuUpgradeGeneralButton);
        SetMenuData(ui.upgradeSkins, "SKINS", ui.menuUpgradeSkinsButton);
        SetMenuData(ui.upgradeShop, "SHOP", ui.menuUpgradeShopButton);

        ui.devHACK_PLUS_DIAMONDS = MakeButton("devHACK_PLUS_DIAMONDS", canvas, () => ui.DebugTestAddDiamond());
        ui.menuUpgradeGrayedOutSprite = blankSprite;

        // Everything else (texts, images, tween positions, clips) as plain objects under the canvas.
        FillNullFields(ui, canvas, "");
        return ui;
    }

    private static void SetMenuData(ActiveUpgradeData data, string title, Button menuButton)
    {
        data.titleString = title;
        data.colorTitle = Color.white;
        data.colorUpgradeButton = new Color(0.3f, 0.7f, 0.3f);
        data.colorUpgradeText = Color.white;
        // The opening clip is named after the title, for example "Open SHOP", and lasts half a
        // second.
        data.audioOpeningMenu = Clip("Open " + title, 0.5f);
        data.upgradeButtonSprite = blankSprite;
        data.menuButton = menuButton;
        data.upgradesActive = new System.Collections.Generic.List<Upgrade>();
    }

    /// <summary>
    /// The label template sits under the inactive prefab holder, while its pool parent and the four
    /// reward pop-ups sit under the canvas.
    /// </summary>
    private static FloatyTextManager BuildFloaty(Transform root, Transform canvas, Transform prefabs)
    {
        FloatyTextManager fm = Make("FloatyTextManager", root).AddComponent<FloatyTextManager>();

        // The pooled label prefab.
        GameObject goLabel = Make("FloatyLabel", prefabs);
        goLabel.transform.localPosition = new Vector3(540f, 1200f, 0f);
        FloatyText label = goLabel.AddComponent<FloatyText>();
        label.myTextNew = goLabel.AddComponent<Text>();
        label.originalColor = Color.white;
        fm.prefabFloatyText = label;
        fm.poolParentFloatyTexts = Make("poolParentFloatyTexts", canvas).transform;

        // The reward pop-ups, each its own moving base with combo and solo text and image.
        fm.myUpgradeTexts = new FloatyUpgradeText[4];
        for (int i = 0; i < fm.myUpgradeTexts.Length; i++)
        {
            string name = "RewardPopup" + (i + 1);
            FloatyUpgradeText popup = Make(name, canvas).AddComponent<FloatyUpgradeText>();
            popup.myBaseTransform = popup.transform as RectTransform;
            // The name prefix gives each pop-up's children unique names, such as RewardPopup1_
            // plus the field name.
            FillNullFields(popup, popup.transform, name + "_");
            // Clears the blank sprite the fill just gave this field, leaving it null.
            popup.mySprite = null;
            fm.myUpgradeTexts[i] = popup;
        }
        return fm;
    }

    // Small helpers.

    private static GameObject Make(string name, Transform parent)
    {
        // A null parent leaves the object at the scene root. Passing false to SetParent keeps the
        // new object's local position at zero relative to its parent.
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    private static T Add<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// The Image is added before the Button, so the button has a graphic. A null action leaves the
    /// button with no listener.
    /// </summary>
    private static Button MakeButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    private static AudioClip Clip(string name, float seconds)
    {
        // Makes a silent mono clip at 44100 Hz, not streamed. For example, 0.5 s gives (int)(0.5 *
        // 44100) = 22050 samples.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    /// <summary>
    /// Gives each null public inspector field of an engine type a plain value: a new child object
    /// (named prefix + field name) carrying the component, or a blank clip, sprite or material.
    /// A Button gets an Image as well.
    /// </summary>
    private static void FillNullFields(object target, Transform parent, string prefix)
    {
        // Only public instance fields are considered.
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = f.FieldType;
            // Fields of struct types such as Color or Vector3 are never null once boxed, so they
            // are skipped here. The namespace test also admits UnityEngine.UI types and arrays of
            // engine types, since an array type reports its element's namespace.
            if (f.IsDefined(typeof(HideInInspector), false) || f.GetValue(target) != null || type.Namespace == null || !type.Namespace.StartsWith("UnityEngine"))
            {
                continue;
            }

            // With a prefix, the child's name follows the panel or pop-up it belongs to.
            string name = prefix + f.Name;
            object value = null;
            if (type == typeof(AudioClip))
            {
                value = Clip(name, 0.5f);
            }
            else if (type == typeof(Sprite))
            {
                value = blankSprite;
            }
            else if (type == typeof(Material))
            {
                // Each material field gets its own new Material; materials are not shared.
                value = new Material();
            }
            else if (type == typeof(GameObject))
            {
                value = Make(name, parent);
            }
            else if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                value = Make(name, parent).transform;
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Make(name, parent);
                if (type == typeof(Button))
                {
                    go.AddComponent<Image>();
                }
                // Every other component type (Text, Image, SpriteRenderer, ParticleSystem and so
                // on) gets its own new child object.
                value = go.AddComponent(type);
            }

            // Types that match no branch, such as arrays of clips, stay null and are left
            // untouched.
            if (value != null)
            {
                f.SetValue(target, value);
            }
        }
    }
}
