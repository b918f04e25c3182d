/*
 * Central MonoBehaviour that runs the game loop. Each frame, Update smooths the frame time, runs
 * one-time initialization, sends touch and mouse input to tile taps and drags, and ticks the
 * audio, floaty text, UI, tile and skin subsystems with the smoothed delta. Initialization loads
 * saved preferences, activates the saved skin, gathers Upgrade children into menu and type lists,
 * and connects to Google Play. SavePlayerPrefs wipes and rewrites all fast prefs on a timer, on
 * pause and when a game stops. A stored calendar stamp lets timed upgrades and a ten-day diamond
 * reward catch up after the app was away, and ads are picked by weights that a polled server can
 * replace.
 */
using UnityEngine;
using System.Collections;

using Gardavio;
using UnionAssets.FLE;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Cached singleton reference, filled by Inst() on first use.
    /// </summary>
    private static GameManager instance;

    /// <summary>
    /// Set once the IAP notice has been shown; it is saved and loaded with the prefs, so the notice
    /// appears only once across runs.
    /// </summary>
    private bool iapNotificationDone;

    /// <summary>
    /// Subsystem references set in the inspector; InitializeGM initializes audio, tiles, UI and
    /// floaty text in that order, after prefs load.
    /// </summary>
    public UI_2D theUI;
    public FloatyTextManager floatyManager;
    public TileManager tileManager;
    public AudioManager audioManager;

    /// <summary>
    /// Debounce for the Escape key: while positive, HandleUserInput ignores Escape, and it is set
    /// to 0.5 s each time Escape hides the menus.
    /// </summary>
    private float escapeDupPressCountdown;

    [HideInInspector]
    public float timeSinceLastUserAction;

    [HideInInspector]
    public bool isInitialized;

    /// <summary>
    /// Seconds before the IAP notice pops up; Update counts it down only while the notice is not
    /// yet done.
    /// </summary>
    private float iapNotificationCountdown = 0.5f;

    public int targetFrameRate = 60;

    public Camera uiCamera;

    /// <summary>
    /// Crude calendar seconds stamped at the last save. -1, or any value not above zero, means no
    /// stamp exists, so no elapsed time is applied on restart.
    /// </summary>
    private float lastStoredCrudeCalendarSeconds = -1.0f;

    /// <summary>
    /// The camera size fields are derived in Start from the game camera's orthographic size and the
    /// screen aspect; these defaults hold only until then.
    /// </summary>
    [HideInInspector]
    public float gameCamRatioWidthToHeight = 1.0f;
    [HideInInspector]
    public float gameCamHalfWidth = 5.0f;
    [HideInInspector]
    public float gameCamHalfHeight = 10.0f;
    [HideInInspector]
    public float gameCamOrthoHeight = 20.0f;
    /// <summary>
    /// Game camera used for the size math in Start and for turning screen input into world points;
    /// InitializeGM logs an error if it is missing.
    /// </summary>
    public Camera gameCamera1;

    public AudioSource audioSourceDefault;
    public AudioSource audioSourceMusic;

    // ADS
    public float adTimerCountdown = 300.0f;
    /// <summary>
    /// Seconds between interstitials once one has been shown: the countdown is reset to this base
    /// plus a random extra of up to adTimerRandomTime, so 330 + 0..40 gives 330 to 370 s.
    /// </summary>
    public float adTimerBaseTime = 330.0f;
    public float adTimerRandomTime = 40.0f;
    /// <summary>
    /// adPercentUnityAds, adPercentNative and adPercentChartboost are relative weights that need
    /// not sum to one; ShowAdIfAppropriate picks among them in proportion to each one's share of
    /// the sum.
    /// </summary>
    public float adPercentUnityAds = 1.0f;
    /// <summary>
    /// True only between starting a rewarded ad and its callback, so UnityAdCallback can tell
    /// rewarded results apart from interstitial ones.
    /// </summary>
    private bool isShowingIncentivizedAd;
    /// <summary>
    /// Shared show options: InitializeGM attaches UnityAdCallback and sets pause, so every
    /// Advertisement.Show call here reports to the same callback.
    /// </summary>
    private UnityEngine.Advertisements.ShowOptions adUnityAdOptions = new UnityEngine.Advertisements.ShowOptions();

    /// <summary>
    /// Once a real purchase is recorded, interstitials are skipped and rewarded ads grant their
    /// reward without showing.
    /// </summary>
    public bool adHasMadeRealPurchaseBefore;

    public float adPercentNative;
    public float adPercentChartboost;

    // Valid offset is -42 if we have never saved a value. Save calculations in SavePlayerPrefs().
    [HideInInspector]
    public int validOffsetScreenOne = -42;
    [HideInInspector]
    public int validOffsetScreenTwo = -42;
    [HideInInspector]
    public int validOffsetScreenThree = -42;

    [HideInInspector]
    public float scoreAccumulated = 0.0f;
    public float scoreHigh = 0.0f;
    [HideInInspector]
    public int diamondsCurrent = 0;
    [HideInInspector]
    public int diamondsMaxEverEarned = 0;

    public bool diamondsAreNowSupported = false;

    /// <summary>
    /// Ten-day purchase state: the days left, the day of month of the last reward and the seconds
    /// accumulated since that reward. All three are saved and restored with the prefs.
    /// </summary>
    [HideInInspector]
    public int purchase10DayNumDaysRemaining = 0;

    [HideInInspector]
    public float purchased10DaySecsSinceLastReward = 0F;
    [HideInInspector]
    public int purchased10DayLastRewardDayOfMonth = -1;
    /// <summary>
    /// Throttle for starting the ten-day diamond animation: it counts down while a reward is due
    /// and resets to 2 s after each start.
    /// </summary>
    private float purchase10DayStartupDelay = 2.0f;

    /// <summary>
    /// Ring buffer of the last frameTimeCount clamped frame times, averaged by
    /// ComputeSafeDeltaTime.
    /// </summary>
    private float[] frameTimes;
    /// <summary>
    /// Starting the index at frameTimeCount makes the first write land at (5 + 1) % 5 = 1; slot
    /// order does not change the average.
    /// </summary>
    private int frameTimeIndex = 5;
    private int frameTimeCount = 5;

    /// <summary>
    /// Seconds left until the periodic save in Update; Start sets it to countDownBetweenSaves.
    /// </summary>
    private float countDownUntilSaveScore;
    public float countDownBetweenSaves = 5.0f;

    /// <summary>
    /// Scaled in Start so that it covers the camera view.
    /// </summary>
    public GameObject flatPlaneBackground;
    public Material flatPlaneMatNormal;
    public Material flatPlaneMatFullWinMode;
    public float flatPlaneOriginalHighlightWeight = 0.75f;

    // Server-side Ad controls
    private float countDownToPollServer = 0.1f;

    /// <summary>
    /// Base address of the ad-settings server, taken from the URL_SERVER_BASE environment variable
    /// when set and otherwise from the built-in default; DoQueryServerForUpdatedValues appends the
    /// script name below.
    /// </summary>
    private static readonly string URL_SERVER_BASE = System.Environment.GetEnvironmentVariable("URL_SERVER_BASE") ?? "http://www.examplestudio.example/Block64/";
    private static readonly string PHP_BASE_DATA_v_1_1 = "block64_v1_1.php";
    /// <summary>
    /// Set when a server reply changed and applied ad values; CheckAndUpdateServerValues clears it.
    /// </summary>
    private bool isServerDataUpdated;
    // End Server-side Ad Controls

    [HideInInspector]
    public int tileGameNumGamesPlayed = 0;

    public AudioClip audioPlayButton;
    public AudioClip audioMoreButton;
    public AudioClip audioRateButton;

    public AudioClip audioShowMenuWhoosh;
    public AudioClip audioShowBtns;

    [HideInInspector]
    public Vector2 lastDragPoint = Vector2.zero;

    [HideInInspector]
    public bool tileGameIsActive;
    [HideInInspector]
    public float tileGameTimeActive;
    /// <summary>
    /// numZapsMax is the number of zap upgrades bought, from 0 to 4; numZapsCurrent is the charges
    /// left in the current game.
    /// </summary>
    public int numZapsMax;
    public int numZapsCurrent;

    /// <summary>
    /// Skin used when no saved skin ID matches any entry in theSkins.
    /// </summary>
    public SkinData skinDefault;
    [HideInInspector]
    public SkinData skinCurrent;
    [HideInInspector]
    public int numSkinsUnlocked;
    /// <summary>
    /// Filled in Start from SkinData children; its order is the order DoCycleSkinColors walks.
    /// </summary>
    public System.Collections.Generic.List<SkinData> theSkins = new System.Collections.Generic.List<SkinData>();

    /// <summary>
    /// upgradesAll holds every Upgrade child, the menu lists split it by MenuType, and
    /// upgradesTimeBased holds the upgrades with timers; InitializeGM fills them all once.
    /// </summary>
    [HideInInspector]
    public System.Collections.Generic.List<Upgrade> upgradesAll;
    [HideInInspector]
    public System.Collections.Generic.List<Upgrade> upgradesGeneral;
    [HideInInspector]
    public System.Collections.Generic.List<Upgrade> upgradesSkins;
    [HideInInspector]
    public System.Collections.Generic.List<Upgrade> upgradesShop;
    [HideInInspector]
    public System.Collections.Generic.List<Upgrade> upgradesTimeBased;

    /// <summary>
    /// Per-type references assigned by the UpgradeType switch in InitializeGM; a type with no
    /// matching child stays null, and CalculateNumZaps checks for that on the zaps.
    /// </summary>
    [HideInInspector]
    public Upgrade upgradeDiagonals;
    [HideInInspector]
    public Upgrade upgradeZap1;
    [HideInInspector]
    public Upgrade upgradeZap2;
    [HideInInspector]
    public Upgrade upgradeZap3;
    [HideInInspector]
    public Upgrade upgradeZap4;
    [HideInInspector]
    public Upgrade upgradeDiamondRate1;
    [HideInInspector]
    public Upgrade upgradeDiamondRate2;
    [HideInInspector]
    public Upgrade upgradeDiamondRate3;
    [HideInInspector]
    public Upgrade upgradeDiamondRate4;

    [HideInInspector]
    public Upgrade upgradeStartBonus1;
    [HideInInspector]
    public Upgrade upgradeStartBonus2;
    [HideInInspector]
    public Upgrade upgradeStartBonus3;

    [HideInInspector]
    public Upgrade upgradeFreeDiamonds;
    [HideInInspector]
    public Upgrade upgradeIAPDiamonds1;
    [HideInInspector]
    public Upgrade upgradeIAPDiamonds2;
    [HideInInspector]
    public Upgrade upgradeIAPDiamonds3;
    [HideInInspector]
    public Upgrade upgradeIAPDiamonds10Day;

    /// <summary>
    /// Compared with the version saved at the last run to detect first runs and version changes.
    /// </summary>
    public string currentAppVersion = "26";
    public bool shouldBounceShopButtonNewStuff = true;

    /// <summary>
    /// Set at the end of Start; OnApplicationPause ignores calls made before then.
    /// </summary>
    private bool isAppStarted;

    // Stuff loaded from preferences/playerprefs.
    [HideInInspector]
    public string lastVersionExecuted = "26"; // This is in a sense a temp value -- we assume we have executed last version we are supporting.
    /// <summary>
    /// True when the saved last-run version differs from currentAppVersion; set by
    /// LoadAllPreferences.
    /// </summary>
    [HideInInspector]
    public bool versionWasChangedSinceLastRun = false;
    /// <summary>
    /// Set by LoadAllPreferences on a first run or a version change; InitializeGM then saves once
    /// the upgrades are registered.
    /// </summary>
    private bool isResaveNeeded = false;
    private bool firstTimeStartedAppDone = false;
    /// <summary>
    /// Restored from the in-progress flag; when true, InitializeGM resumes the saved game and
    /// ResumeGameFromSave clears it.
    /// </summary>
    private bool resumeFromSaveGame = false;
    [HideInInspector]
    public bool androidIsGooglePlayConnected = false;

    /// <summary>
    /// Returns the GameManager component on the scene object named "GameManager". It looks the
    /// object up only while the cached instance is null; after the first successful lookup, every
    /// call returns the cache.
    /// </summary>
    public static GameManager Inst() {
        if (instance == null) {
            GameObject goGameManager = GameObject.Find("GameManager");
            instance = goGameManager.GetComponent<GameManager>();
            if (instance == null) {
                Debug.LogError("NO GameManager component found on 'GameManager' object!");
            }
        }

        return instance;
    }

    /// <summary>
    /// Runs before Start and before any Update, so the frame-time buffer and pref encryption are
    /// ready before InitializeGM reads prefs.
    /// </summary>
    void Awake() {
        // The buffer is seeded with 1/60 s per slot so the first averaged frames are not dragged
        // toward zero.
        frameTimes = new float[frameTimeCount];
        for (int eachIndex = 0; eachIndex < frameTimeCount; eachIndex++) {
            frameTimes[eachIndex] = 1f / 60f;
        }

        // Pref encryption ON.
        PlayerPrefsFast.EnableEncryption(true);
    }

    /// <summary>
    /// Comparer that ranks ungrayed upgrades before grayed ones and orders ungrayed ones by name;
    /// among grayed ones, uncapped come before capped, then name decides. The multiplier flips only
    /// the gray and capped decisions, not the name order. Example with multiplier 1: ungrayed "B",
    /// grayed uncapped "A" and grayed capped "C" sort as B, A, C.
    /// </summary>
    private static int SortUpgradeInternal(Upgrade o1, Upgrade o2, int purchasedFirstReverseMultiplier) {
        if (!o1.isGrayedOut && o2.isGrayedOut) {
            // Order NOT gray first, then gray
            return -1 * purchasedFirstReverseMultiplier;
        }
        else if (o1.isGrayedOut && !o2.isGrayedOut) {
            return 1 * purchasedFirstReverseMultiplier;
        }
        else if (!o1.isGrayedOut) {
            // Both ungrayed: plain name order, and isCapped plays no part here.
            return o1.name.CompareTo(o2.name);
        }
        else if (o1.isCapped == o2.isCapped) {
            // if we are in this branch, we are comparing 2 capped objects. 
            return o1.name.CompareTo(o2.name);
        }
        else if (o1.isCapped) {
            // An explanation: if O1 is capped, and O2 is NOT before, so O1 should be x > 0. So positive!
            return 1 * purchasedFirstReverseMultiplier;
        }

        // if O2 is capped, and O1 is NOT before, so O1 should be x < 0. So negative!
        return -1 * purchasedFirstReverseMultiplier;
    }

    /// <summary>
    /// Comparison for List.Sort with the multiplier fixed at 1, which gives the ungrayed-first
    /// order.
    /// </summary>
    public static int SortUpgrade(Upgrade o1, Upgrade o2) {
        // > 0 means sort NON-gray first.
        // < 0 means sort gray first.
        int purchasedFirstReverseMultiplier = 1;

        return SortUpgradeInternal(o1, o2, purchasedFirstReverseMultiplier);
    }

    /// <summary>
    /// The flag is restored in LoadAllPreferences before InitializeGM calls this and is written in
    /// SavePlayerPrefs, so once saved, later runs skip the log.
    /// </summary>
    public void HandleFirstStartOfApp() {
        if (!firstTimeStartedAppDone) {
            firstTimeStartedAppDone = true;

            GardavioUtils.AnalyticsLog("1st Start of App");
        }
    }

    /// <summary>
    /// Runs before the first Update, so the skins and camera sizes are ready when InitializeGM runs
    /// from Update.
    /// </summary>
    void Start() {
        {
            // Populate the skins from the child components.
            SkinData[] skinDatas = this.GetComponentsInChildren<SkinData>();
            for (int i = 0; i < skinDatas.Length; i++) {
                this.theSkins.Add(skinDatas[i]);
            }
        }

        Application.targetFrameRate = targetFrameRate;

        // GAME CAM
        gameCamHalfHeight = gameCamera1.orthographicSize;
        // Worked example: an orthographicSize of 10 on a 1080x1920 screen gives orthoHeight 20,
        // ratio 0.5625 and halfWidth 5.625 world units.
        gameCamOrthoHeight = gameCamHalfHeight * 2;
        gameCamRatioWidthToHeight = (1.0f * Screen.width) / (1.0f * Screen.height);
        gameCamHalfWidth = gameCamHalfHeight * gameCamRatioWidthToHeight;

        Debug.Log("GM - Width[" + Screen.width + "], Height[" + Screen.height + "]");

        countDownUntilSaveScore = countDownBetweenSaves;

        if (flatPlaneBackground != null) {
            // Scales the background to a square 5% larger than the visible height, for example 21
            // units for a half-height of 10.
            flatPlaneBackground.transform.localScale = new Vector3(gameCamHalfHeight * 2 * 1.05f, gameCamHalfHeight * 2 * 1.05f, 1.0f);
        }
        
        Debug.Log("OS [" + SystemInfo.operatingSystem + "]. Enabling [" + this.name + "]. Screen size [" + Screen.width + "x" + Screen.height + "].");
        isAppStarted = true;
    }

    /// <summary>
    /// On pause it only saves, which stamps the current crude time. On resume it first applies the
    /// time spent away against that stamp, then saves again. Calls made before Start has finished
    /// are ignored.
    /// </summary>
    public void OnApplicationPause(bool pause) {
        if (!isAppStarted) {
            return;
        }

        // Resume path: Google Play is reconnected only after InitializeGM has made its first
        // connect.
        if (!pause) {
            if (isInitialized) {
                // This fails if google play isn't installed. After calling first connect we are safe.
                GooglePlayConnection.instance.connect();
            }
            
            // Fake Time has passed.
            HandleTimePassedFromRestartOrPause();
        }

        SavePlayerPrefs();
    }

    /// <summary>
    /// One-time setup, called from every Update and guarded by isInitialized. Prefs load first so
    /// that skinCurrent and the counters exist. The skin activates before upgrades load, and
    /// upgrades reconfigure before their unlock and cost setup. The conditional save waits until
    /// upgradesAll is filled.
    /// </summary>
    public void InitializeGM() {
        if (!isInitialized) {
            isInitialized = true;

            Inst();

            if (gameCamera1 == null) {
                Debug.LogError("GAMECAMERA1 -- IS NULL ON GAMEMANAGER. EVERYTHING WILL FAIL!");
            }
            
            // Must come before the skin activation below, because it picks skinCurrent from the
            // saved skin ID or falls back to skinDefault.
            LoadAllPreferences();

            HandleFirstStartOfApp();

            audioManager.Initialize();
            tileManager.Initialize();
            theUI.Initialize();
            floatyManager.Initialize();

            AndroidAdMobController.instance.Init("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");

            AndroidAdMobController.instance.SetInterstisialsUnitID("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");

            // Unity Ads Init.
            string adUnityGameID = "YOUR_UNITY_ADS_GAME_ID";
            // The second argument, false, initializes Unity Ads without test mode.
            UnityEngine.Advertisements.Advertisement.Initialize(adUnityGameID, false);
            UnityEngine.Advertisements.Advertisement.allowPrecache = true;
            // Every Show call in this class reuses these options, so UnityAdCallback receives both
            // rewarded and interstitial results.
            adUnityAdOptions.resultCallback += UnityAdCallback;
            adUnityAdOptions.pause = true;

            // Do this before upgrade stuff, so that we are set up with the diamond count.
            // The only review at the time of BEFORE moving this code does ensure that the skin data
            // is loaded prior to upgrade loading, which is important for setting BTNINIT to yellow or not.
            skinCurrent.MakeActive();
            // upgradesSkins is filled only further down this method, so this pass only refreshes
            // visuals; skin flags and the skin count are settled by ProcessUpgrades later.
            HandleSkinChange();
            
            // Each Upgrade child is registered once: it reloads its prefs, joins upgradesAll and
            // its menu list, joins upgradesTimeBased if it is timed, and is bound to its per-type
            // field. Two children of the same type overwrite the field, so the last one found
            // wins.
            Upgrade[] upgrades = this.GetComponentsInChildren<Upgrade>();

            for (int eachUpgradeIndex = 0; eachUpgradeIndex < upgrades.Length; eachUpgradeIndex++) {
                Upgrade curUpgrade = upgrades[eachUpgradeIndex];

                curUpgrade.LoadPrefsAndReConfigure();

                upgradesAll.Add(curUpgrade);
                switch (curUpgrade.myMenuType) {
                    case Upgrade.MenuType.GENERAL:
                        upgradesGeneral.Add(curUpgrade);
                        break;
                    case Upgrade.MenuType.SKINS:
                        upgradesSkins.Add(curUpgrade);
                        break;
                    case Upgrade.MenuType.SHOP:
                        upgradesShop.Add(curUpgrade);
                        break;
                }

                if (curUpgrade.isTimeControlledActivity) {
                    upgradesTimeBased.Add(curUpgrade);
                }

                switch (curUpgrade.myType) {
                    case Upgrade.UpgradeType.GEN_DIAGONALS:
                        upgradeDiagonals = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_ZAP_1:
                        upgradeZap1 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_ZAP_2:
                        upgradeZap2 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_ZAP_3:
                        upgradeZap3 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_ZAP_4:
                        upgradeZap4 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_START_BONUS_1:
                        upgradeStartBonus1 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_START_BONUS_2:
                        upgradeStartBonus2 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_START_BONUS_3:
                        upgradeStartBonus3 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_1:
                        upgradeDiamondRate1 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_2:
                        upgradeDiamondRate2 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_3:
                        upgradeDiamondRate3 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.GEN_DIAMOND_RATE_INCREASE_4:
                        upgradeDiamondRate4 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.SPECIAL_FREE_DIAMONDS:
                        upgradeFreeDiamonds = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS1:
                        upgradeIAPDiamonds1 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS2:
                        upgradeIAPDiamonds2 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.SPECIAL_PURCHASE_DIAMONDS3:
                        upgradeIAPDiamonds3 = curUpgrade;
                        break;
                    case Upgrade.UpgradeType.SPECIAL_PURCHASE_10DAY:
                        upgradeIAPDiamonds10Day = curUpgrade;
                        break;
                }
            }

            // This is after loading prefs to make sure we remember tapCount Needed and maxReward correctly.
            for (int eachIndex = 0; eachIndex < this.upgradesAll.Count; eachIndex++) {
                Upgrade curUpgrade = this.upgradesAll[eachIndex];
                // The true argument marks this as the initial check, unlike the per-frame checks
                // in ProcessUpgrades, which pass false.
                curUpgrade.CheckUnlockAndVisibilityState(true);
                curUpgrade.InitializeCostsAndValues();
            }

            // Adds every already-unlocked upgrade to its UI panel before play starts.
            ProcessUpgrades(this.upgradesAll);

            // Needs the zap fields bound above; without them the count stays zero.
            CalculateNumZaps();

            if (isResaveNeeded) {
                // Save MAKE SURE this version number as our current version for future version-change comparisons.
                SavePlayerPrefs();
            }

            if (resumeFromSaveGame) {
                // Resumes a game that was in progress at the last save, once zaps and upgrades are
                // ready.
                ResumeGameFromSave();
            }

            // The listeners are added before connect, so the connected event updates
            // androidIsGooglePlayConnected.
            GooglePlayConnection.instance.addEventListener("player_connected", OnEventGooglePlayConnected);
            GooglePlayConnection.instance.addEventListener("player_disconnected", OnEventGooglePlayDisconnected);

            // After connecting, the time since the saved stamp restored by LoadAllPreferences is
            // applied to the timers.
            GooglePlayConnection.instance.connect();

            // Update timers based on the sneaky calendar trick.
            HandleTimePassedFromRestartOrPause();
        }
    }

    /// <summary>
    /// Refreshes each upgrade's unlock state and adds newly unlocked upgrades to their menu panel.
    /// It relies on isAlreadyInUnlockedList to avoid adding an upgrade twice, and this method does
    /// not set that flag. Update calls it every frame while the upgrade panel shows.
    /// </summary>
    public void ProcessUpgrades(System.Collections.Generic.List<Upgrade> theUpgrades) {
        // Recounts the bought skins before the unlock checks run.
        this.UpdateSkinCountInternal();

        for (int eachUpgradeIndex = 0; eachUpgradeIndex < theUpgrades.Count; eachUpgradeIndex++) {
            bool isOkayToAddToUnlockedList = false;
            Upgrade curUpgrade = theUpgrades[eachUpgradeIndex];

            curUpgrade.CheckUnlockAndVisibilityState(false);

            if (curUpgrade.isUnlocked && !curUpgrade.isAlreadyInUnlockedList) {
                isOkayToAddToUnlockedList = true;
            }

            if (isOkayToAddToUnlockedList) {
                switch (curUpgrade.myMenuType) {
                    case Upgrade.MenuType.GENERAL:
                        this.theUI.AddUpgradeToGeneralPanel(curUpgrade);
                        break;
                    case Upgrade.MenuType.SKINS:
                        this.theUI.AddUpgradeToSkinsPanel(curUpgrade);
                        break;
                    case Upgrade.MenuType.SHOP:
                        this.theUI.AddUpgradeToShopPanel(curUpgrade);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Counts upgrades that are skins and purchased, stores the count in numSkinsUnlocked and
    /// reports whether it changed; for example, 2 stored and 3 counted returns true.
    /// </summary>
    private bool UpdateSkinCountInternal() {
        bool isSkinCountChanged = false;
        int skinCount = 0;
        for (int eachUpgradeIndex = 0; eachUpgradeIndex < upgradesAll.Count; eachUpgradeIndex++) {
            Upgrade curUpgrade = this.upgradesAll[eachUpgradeIndex];
            if (curUpgrade.IsSkinAndPurchased()) {
                skinCount++;
            }
        }

        if (this.numSkinsUnlocked != skinCount) {
            isSkinCountChanged = true;
            this.numSkinsUnlocked = skinCount;
        }

        return isSkinCountChanged;
    }

    /// <summary>
    /// Reruns ProcessUpgrades only when the skin count changed, so upgrades are rechecked only
    /// after a skin purchase changes it.
    /// </summary>
    public void UpdateSkinCount() {
        if (UpdateSkinCountInternal()) {
            this.ProcessUpgrades(this.upgradesAll);
        }
    }

    /// <summary>
    /// Sets numZapsMax to the number of zap upgrades bought at least once, from 0 to 4; a missing
    /// zap upgrade counts as zero. It does not touch numZapsCurrent.
    /// </summary>
    public void CalculateNumZaps() {
        numZapsMax = 0;

        if (this.upgradeZap1 != null && upgradeZap1.numTimesUpgraded > 0) {
            numZapsMax++;
        }
        if (this.upgradeZap2 != null && upgradeZap2.numTimesUpgraded > 0) {
            numZapsMax++;
        }
        if (this.upgradeZap3 != null && upgradeZap3.numTimesUpgraded > 0) {
            numZapsMax++;
        }
        if (this.upgradeZap4 != null && upgradeZap4.numTimesUpgraded > 0) {
            numZapsMax++;
        }
    }

    /// <summary>
    /// Zaps can be used only while a game is running and at least one charge is left.
    /// </summary>
    public bool IsZapsOrShufflesAvailable() {
        return this.numZapsCurrent > 0 && this.tileGameIsActive;
    }

    /// <summary>
    /// Called when a zap upgrade is bought: recomputes the maximum, grants one extra charge at
    /// once, then refreshes the game-mode buttons.
    /// </summary>
    public void DoUpgradedDestroyBlock() {
        this.CalculateNumZaps();
        this.numZapsCurrent++;

        theUI.EnableAndDisableGameModeButtons();
    }

    public void DoUpgradedDiamondIncrease() {
        tileManager.HandleUpgradedDiamondRate();
    }

    public void DoUnlockedDiagonals() {
        tileManager.HandleUnlockedDiagonals();
    }

    public void DoUnlockStartBonus() {
        tileManager.HandleUnlockStartBonus();
    }

    /// <summary>
    /// Ignores zero or negative amounts; the ever-earned total only grows, and the UI's
    /// diamond-update delay is set to delayTime.
    /// </summary>
    public void DoIncrementDiamonds(int numberToAdd, float delayTime) {
        if (numberToAdd > 0) {
            diamondsCurrent += numberToAdd;
            diamondsMaxEverEarned += numberToAdd;
            theUI.delayUpdateDiamondsCountdown = delayTime;
        }
    }

    /// <summary>
    /// Spends diamonds: only positive amounts change the balance, and diamondsMaxEverEarned stays
    /// as it was.
    /// </summary>
    public void DoDecrementDiamonds(int numberToDecrement, float delayTime) {
        if (numberToDecrement > 0) {
            diamondsCurrent -= numberToDecrement;
            theUI.delayUpdateDiamondsCountdown = delayTime;
        }
    }

    /// <summary>
    /// Pushes the current skin to the tiles and the UI and marks, by reference, which skin upgrade
    /// matches skinCurrent. It then recounts skins and rechecks upgrades if the count changed.
    /// </summary>
    public void HandleSkinChange() {
        this.skinCurrent.ForceSkinUpdate();

        tileManager.HandleSkinChange();
        theUI.HandleSkinChange();

        for (int eachSkinIndex = 0; eachSkinIndex < this.upgradesSkins.Count; eachSkinIndex++) {
            Upgrade curUpgrade = this.upgradesSkins[eachSkinIndex];
            curUpgrade.isTheCurrentSkin = curUpgrade.mySkinData == skinCurrent;
        }

        UpdateSkinCount();
    }

    /// <summary>
    /// Handles results for both kinds of ad. For a rewarded ad, only Finished grants the free
    /// diamonds and restarts that upgrade's timer; skipped or failed results just clear the flag.
    /// For an interstitial, Failed retries after 15 s, and any other result tells the UI the ad is
    /// done.
    /// </summary>
    public void UnityAdCallback(UnityEngine.Advertisements.ShowResult theResult) {
        bool forceResultAsSuccess = false;
        if (isShowingIncentivizedAd) {
            if (theResult == UnityEngine.Advertisements.ShowResult.Finished ||
                forceResultAsSuccess) {

                // Do the thing for Freebies with success.
                if (!forceResultAsSuccess) {
                    // If not in a forced mode, log result for data.
                    GardavioUtils.AnalyticsLog("Ads:Finished Freebie - Reward em!", this.upgradeFreeDiamonds.curValue);
                }
                this.upgradeFreeDiamonds.DoCompleteDiamondFreebie();
                this.upgradeFreeDiamonds.ResetTimerCountdown();
                theUI.UpdateForceForUpgrade(this.upgradeFreeDiamonds);
            }
            else {
                // Do Nothing ... it was an error or skip.
            }

            // Cleared on every rewarded result, so the next callback is treated as an interstitial
            // unless a new rewarded ad starts.
            isShowingIncentivizedAd = false;
        }
        else {
            if(theResult == UnityEngine.Advertisements.ShowResult.Failed) {
                // Retry after this time.
                adTimerCountdown = 15;
            }
            else {
                theUI.HandleAdFinished();
            }
        }
    }

    /// <summary>
    /// Paying players get the reward with no ad, and their interstitial timer is zeroed. Otherwise
    /// a rewarded Unity ad is shown when one is ready, with isShowingIncentivizedAd set first so
    /// the callback grants the reward. If no ad is ready, a native message says ads are
    /// unavailable.
    /// </summary>
    public void ShowAdIncentivized() {
        bool usingChartBoost = false;
        if (this.adHasMadeRealPurchaseBefore) {
            // Don't show an ad, but give out the reward. A  glorious vindication.
            GardavioUtils.AnalyticsLog("Ads:Premium Player Got For Free", this.upgradeFreeDiamonds.curValue);
            this.upgradeFreeDiamonds.DoCompleteDiamondFreebie();
            this.upgradeFreeDiamonds.ResetTimerCountdown();
            theUI.UpdateForceForUpgrade(this.upgradeFreeDiamonds);
            adTimerCountdown = 0;
        }
        else if (usingChartBoost) {
            isShowingIncentivizedAd = true;
            UnityEngine.Advertisements.Advertisement.Show(null, adUnityAdOptions);
        }
        else {
            GardavioUtils.AnalyticsLog("Ads:Asked For Incentivized");

            if(UnityEngine.Advertisements.Advertisement.isReady()) {
                isShowingIncentivizedAd = true;
                UnityEngine.Advertisements.Advertisement.Show(null, adUnityAdOptions);
            }
            else {
                AndroidMessage.Create("Ad Not Available", "Ads are not currently available. Please check your network or try again later.");
            }
        }
    }

    /// <summary>
    /// Returns true whenever the ad timer had expired, whichever branch then runs. Paying players
    /// never reach the pick, and their timer is held at zero.
    /// </summary>
    public bool ShowAdIfAppropriate() {
        bool result = false;

        // Reset this field. The only allowed time to set this to TRUE, is when a forced ad is shown.
        isShowingIncentivizedAd = false;

        if (adHasMadeRealPurchaseBefore) {
            adTimerCountdown = 0;
        }
        else if (adTimerCountdown <= 0) {
            result = true;

            // Weighted pick: with weights 1.0, 0.5 and 0.5 the sum is 2.0, so a random 0.7 chooses
            // Unity Ads, 1.2 chooses the AdMob interstitial, and 1.8 falls to the last branch.
            float maxValue = adPercentUnityAds + adPercentNative + adPercentChartboost;
            float randomValue = UnityEngine.Random.Range(0, maxValue);

            // Order is important here.
            if (randomValue < adPercentUnityAds) {
                GardavioUtils.AnalyticsLog("Ads:Asked For Unity");
                if (UnityEngine.Advertisements.Advertisement.isReady()) {
                    UnityEngine.Advertisements.Advertisement.Show(null, adUnityAdOptions);
                }
            }
            else if (randomValue < adPercentUnityAds + adPercentNative) {
                GardavioUtils.AnalyticsLog("Ads:Asked For iOS Or Android");
                AndroidAdMobController.instance.StartInterstitialAd();
            }
            else {
                GardavioUtils.AnalyticsLog("Ads:Asked For Chartboost");
            }

            // This is a hack to make ads less snappy/deterministic. Take room here for more stuff, not currently needed.
            adTimerCountdown = adTimerBaseTime + UnityEngine.Random.Range(0, adTimerRandomTime);
        }

        return result;
    }

    /// <summary>
    /// Per-frame driver. Every subsystem gets the smoothed, clamped delta from ComputeSafeDeltaTime
    /// rather than Time.deltaTime, so a long hitch advances game timers by at most 50 ms.
    /// InitializeGM runs first, so no subsystem ticks before setup.
    /// </summary>
    void Update() {
        float ct = ComputeSafeDeltaTime(Time.deltaTime);

        this.InitializeGM();
        
        this.HandleUserInput();

        this.audioManager.DoUpdate(ct);

        this.floatyManager.DoUpdate(ct);
        this.theUI.DoFixedUpdate(ct);

        // Game time accrues only while a game is running; TileStartGame and ResumeGameFromSave
        // reset it.
        if (this.tileGameIsActive) {
            this.tileGameTimeActive += ct;
        }

        this.tileManager.DoUpdate(ct);
        this.skinCurrent.DoUpdate(ct);

        HandleTimePassedForTimeBasedUpgrades(ct);
        HandleTimePassedForPurchased10DayReward(ct);

        // Periodic autosave every countDownBetweenSaves seconds, 5 by default, in addition to the
        // saves on pause and on game stop.
        this.countDownUntilSaveScore -= ct;
        if (this.countDownUntilSaveScore <= 0) {
            this.countDownUntilSaveScore = this.countDownBetweenSaves;
            SavePlayerPrefs();
        }

        timeSinceLastUserAction += ct;

        // The countdown stops just below zero instead of running on, and ShowAdIfAppropriate fires
        // on any value at or below zero.
        if (adTimerCountdown >= 0) {
            adTimerCountdown -= ct;
        }

        // Shows the IAP notice once, about half a second after play starts; iapNotificationDone is
        // saved, so later runs skip it.
        if (!iapNotificationDone && iapNotificationCountdown > 0f) {
            this.iapNotificationCountdown -= ct;
            if (iapNotificationCountdown < 0f) {
                iapNotificationCountdown = 0;
                iapNotificationDone = true;

                AndroidMessage.Create(
                    "Block 64! IAP Notice",
                    "Block 64! is a free-to-play game with optional In-App Purchases (IAP). IAPs charge real money to your account. You can adjust your device settings to lock the ability to make IAPs.");
            }
        }

        bool serverPollingEnabled = false;
        serverPollingEnabled = true;
        
        if (serverPollingEnabled) {
            this.countDownToPollServer -= ct;
            // The first poll fires about 0.1 s after start; a failed request later shortens the
            // two-hour wait to ten minutes.
            if (this.countDownToPollServer < 0f) {
                // Set this long to avoid being hit repeatedly if there is a problem. Ultimately reset on valid response.
                this.countDownToPollServer = 7200f;
                StartCoroutine(DoQueryServerForUpdatedValues());
            }
        }
        
        if (escapeDupPressCountdown > 0f) {
            escapeDupPressCountdown -= ct;
        }

        // Update this to add new upgrades when they become unlocked by prior activity. This will also add a fair amount of new upgrades
        // the first run of the game, but I think that's okay
        if (this.theUI.IsUpgradePanelShowing()) {
            this.ProcessUpgrades(this.upgradesAll);
        }

        GardavioUtils.AnalyticsLogHeartBeat(ct);
    }

    /// <summary>
    /// Advances every timed upgrade that is still counting down by deltaTime. It is used both per
    /// frame and with the whole time away after a restart or resume. Non-positive deltas are
    /// ignored, so a clock set back never rewinds the timers.
    /// </summary>
    public void HandleTimePassedForTimeBasedUpgrades(float deltaTime) {
        if (deltaTime <= 0) {
            return;
        }

        for (int eachTimeBasedUpgradeIndex = 0; eachTimeBasedUpgradeIndex < this.upgradesTimeBased.Count; eachTimeBasedUpgradeIndex++) {
            Upgrade curUpgrade = this.upgradesTimeBased[eachTimeBasedUpgradeIndex];
            if (!curUpgrade.IsTimerStillCountingDown()) {
                continue;
            }

            // Alright, it's still counting down.
            curUpgrade.DecrementTimer(deltaTime);
            // A timer that has just finished gets its unlock state and menu entry refreshed once.
            // While it still runs, its menu text refreshes only in the last 40 minutes (2400 s),
            // and only while the panel shows.
            if (!curUpgrade.IsTimerStillCountingDown()) {
                // Force update the upgrade data and menu.
                curUpgrade.CheckUnlockAndVisibilityState(false);
                theUI.UpdateForceForUpgrade(curUpgrade);
            }
            else if (curUpgrade.timeUntilActiveCountdown < 40 * 60 && theUI.IsUpgradePanelShowing()) {
                // If upgrade panel is enabled, update its text.
                theUI.UpdateForceForUpgrade(curUpgrade);
            }
        }
    }

    // This is the sneaky method for updating the "crude" clock of the game to account for time passing while app in background or not running.
    public void HandleTimePassedFromRestartOrPause() {
        // The gap between now and the saved stamp, both in GardavioUtils crude seconds, is the
        // time spent closed or paused.
        float currCrudeCalendarSeconds = GardavioUtils.ComputeCrudeSecsFromTime(System.DateTime.Now);
        float deltaTime = currCrudeCalendarSeconds - lastStoredCrudeCalendarSeconds;
        
        // Both checks matter: without the stamp check, a missing stamp of -1 would count the whole
        // crude time as elapsed, and a clock set back gives a negative delta.
        if (deltaTime > 0 && lastStoredCrudeCalendarSeconds > 0) {
            HandleTimePassedForTimeBasedUpgrades(deltaTime);
        }

        // The ten-day reward also receives negative deltas; that method turns them into a one-hour
        // step.
        if (lastStoredCrudeCalendarSeconds > 0) {
            HandleTimePassedForPurchased10DayReward(deltaTime);
        }

        // Restamps the time so the same stretch is not applied twice.
        lastStoredCrudeCalendarSeconds = currCrudeCalendarSeconds;
    }

    /// <summary>
    /// While days remain, accumulates time toward the next ten-day reward. A reward is due after
    /// more than 86400 s, or after more than 7200 s when today's day of month differs from the last
    /// reward day. Example: 8000 s with the last reward on the 3rd is due on the 4th but not on the
    /// 3rd.
    /// </summary>
    public void HandleTimePassedForPurchased10DayReward(float timePassed) {
        if (this.purchase10DayNumDaysRemaining > 0) {
            int dateTimeDay = System.DateTime.Now.Day;

            if (timePassed < 0) {
                // Used for shortcut of T10D purchase. Need to advance this forward. 1 Hour at a time (Sec per hour == 3600).
                this.purchased10DaySecsSinceLastReward += 3600;
            }
            else {
                this.purchased10DaySecsSinceLastReward += timePassed;
            }

            bool dailyRewardIsPassed = false;
            dailyRewardIsPassed = 
                this.purchased10DaySecsSinceLastReward > 86400f ||  // One day past!
                                                                    // We are far enough along that even though we are in SAME calendared day, we expect this is an error condition and should retry at least twice a day in that case.
                (this.purchased10DaySecsSinceLastReward > 7200f && 
                    (dateTimeDay) != (this.purchased10DayLastRewardDayOfMonth));

            // We throttle this so it can only spawn twice per day during play. This avoid the issue of a single re-hydration of the clock spawning 10 diamonds due having gone over
            // the day-bounds multiple times while app was dormant.
            if (timePassed >= 0 && 
                this.tileGameIsActive &&
                dailyRewardIsPassed) {
                // Only non-negative steps during an active game count down the 2 s delay, so one
                // large catch-up delta after a restart starts at most one animation in that call,
                // and later starts are spaced by the delay.
                this.purchase10DayStartupDelay -= timePassed;
                if (this.purchase10DayStartupDelay <= 0) {
                    this.purchase10DayStartupDelay = 2.0f;

                    // Change timestamp first so that we can't be interrupted, game crashed and hosed while awaiting diamonds. 
                    this.tileManager.Start10DayDiamondAnimation(0.1f);
                }
            }
        }
    }

    void FixedUpdate() {

    }

    /// <summary>
    /// Called when a placeable is tapped; otherwise Update grows timeSinceLastUserAction by the
    /// smoothed delta each frame.
    /// </summary>
    public void ResetTimeSinceUserAction() {
        timeSinceLastUserAction = 0;
    }
    
    /// <summary>
    /// Debug reset: zeroes diamonds and games played, fully resets every upgrade and the UI, and
    /// turns the shop bounce back on. Score, zaps and skin stay as they are.
    /// </summary>
    public void DEBUG_EndGameAndReset() {
        this.diamondsCurrent = 0;
        this.tileGameNumGamesPlayed = 0;

        for (int eachIndex = 0; eachIndex < this.upgradesAll.Count; eachIndex++) {
             this.upgradesAll[eachIndex].DEBUG_DoCompleteReset();
        }

        this.shouldBounceShopButtonNewStuff = true;
        
        this.theUI.DEBUG_EndGameAndReset();
    }

    /// <summary>
    /// Clamps the frame time to 50 ms, stores it in the ring buffer and returns the mean of the
    /// last five frames. Example: four 1/60 s frames and a 0.2 s hitch give (4 × 0.01667 + 0.05) /
    /// 5 ≈ 0.0233 s.
    /// </summary>
    public float ComputeSafeDeltaTime(float deltaTime) {
        // We don't care about frames longer than 50 ms. We decide it's all just a 50ms frame. Slower frames are effectively slowing down the game. We support!
        deltaTime = Mathf.Min(0.05f, deltaTime);

        frameTimeIndex++;
        frameTimeIndex %= frameTimeCount;
        frameTimes[frameTimeIndex] = deltaTime;

        float sum = 0.0f;
        for (int eachIndex = 0; eachIndex < frameTimeCount; eachIndex++) {
            sum += frameTimes[eachIndex];
        }

        return sum / frameTimeCount;
    }

    /// <summary>
    /// Touch input is checked first, and only the first touch is used because the loop's increment
    /// sets didRespondToTouch. Mouse input is checked only when no touch was handled, and taps and
    /// drags count only while a game runs. When nothing was pressed, the drag history is cleared
    /// and the tile manager is told. Escape is handled separately.
    /// </summary>
    public void HandleUserInput() {
        Collider2D[] hitColliders = null;

        bool didRespondToTouch = false;

        // A Began phase becomes a tap; any other phase continues a drag only if a placeable is
        // being dragged, passing both the new point and lastDragPoint.
        for (int touchNum = Input.touchCount, eachTouchIndex = 0; !didRespondToTouch && eachTouchIndex < touchNum && this.tileGameIsActive; didRespondToTouch = true, eachTouchIndex++) {
            Touch eachTouch = Input.GetTouch(eachTouchIndex);

            Vector3 worldMouse = gameCamera1.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100));
            Vector2 mouseScreenPos = new Vector2(worldMouse.x, worldMouse.y);

            if (eachTouch.phase == TouchPhase.Began) {
                hitColliders = Physics2D.OverlapPointAll(mouseScreenPos);

                this.HandleTaps(hitColliders, mouseScreenPos);
                lastDragPoint = mouseScreenPos;
            }
            else {
                if (tileManager.curDraggingPlaceable != null) {
                    tileManager.HandlePlayerDraggedTouchThisFrame(mouseScreenPos, lastDragPoint);
                    lastDragPoint = mouseScreenPos;
                }
            }
        }

        // A mouse press starts a tap only when nothing is already being dragged.
        if (!didRespondToTouch && Input.GetMouseButtonDown(0) && this.tileGameIsActive) {
            // This is some ugly-sorta voodoo I believe comes from the old complicated 3D game and is needed thanks to
            // Unity's silly Screen/World code for perspective cameras. Minimal/no effect on use here.
            Vector3 worldMouse = gameCamera1.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100));
            Vector2 mouseScreenPos = new Vector2(worldMouse.x, worldMouse.y);

            if (tileManager.curDraggingPlaceable == null) {
                hitColliders = Physics2D.OverlapPointAll(mouseScreenPos);

                this.HandleTaps(hitColliders, mouseScreenPos);
                lastDragPoint = mouseScreenPos;
            }

            didRespondToTouch = true;
        }
        else if (!didRespondToTouch && Input.GetMouseButton(0) && this.tileGameIsActive) {
            // A held mouse button continues an existing drag from lastDragPoint.
            if (tileManager.curDraggingPlaceable != null) {
                Vector3 worldMouse = gameCamera1.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100));
                Vector2 mouseScreenPos = new Vector2(worldMouse.x, worldMouse.y);

                tileManager.HandlePlayerDraggedTouchThisFrame(mouseScreenPos, lastDragPoint);
                lastDragPoint = mouseScreenPos;
            }

            didRespondToTouch = true;
        }
        
        if (!didRespondToTouch) {
            // Because we didn't touch, turn off/reset the drag "history"
            lastDragPoint = Vector2.zero;

            // HandlePlayerNotTouchingScreen...
            tileManager.HandlePlayerNotTouchingScreen();
        }

        // GetKey is true on every frame the key is held, so the 0.5 s countdown stops one press
        // from hiding the menus and then quitting on the next frame.
        if (escapeDupPressCountdown <= 0.0f) {
            if (Input.GetKey(KeyCode.Escape)) {
                if (this.theUI.IsUpgradePanelShowing()) {
                    escapeDupPressCountdown = 0.5f;
                    this.theUI.DoHideAllMenus();
                }
                else {
                    Application.Quit();
                }
            }
        }
    }

    // Helper method to allow preshuffling/cheating.
    public void DevCyclePieces() {
        if (!this.tileGameIsActive) {
            return;
        }

        Debug.Log("TODO - REMOVE THIS FROM RELEASE - DEV CYCLE PIECES");
        this.tileManager.BringInNextPlaceables(false);
    }

    /// <summary>
    /// Taps reach the board only while no upgrade panel is open. The first placeable collider hit
    /// goes to the tile manager and resets the idle timer. A single tile is handled only when no
    /// placeable was hit and block-destroy mode is on; if several overlap, the last one wins.
    /// Block-destroy mode is stopped after every tap, hit or miss, so it lasts one tap.
    /// </summary>
    public void HandleTaps(Collider2D[] colliders, Vector2 hitPoint) {
        // Capture optional single tile as well.
        if (this.theUI.activePanelType == UI_2D.ActiveUpgradePanel.NONE) {
            bool foundPlaceable = false;
            Collider2D foundSingleTile = null;
            foreach (Collider2D eachCollider in colliders) {
                if (!foundPlaceable && eachCollider.tag == GardavioUtils.TAG_TILEPLACEABLE) {
                    this.ResetTimeSinceUserAction();
                    foundPlaceable = true;
                    this.tileManager.HandlePlaceableTapped(eachCollider, hitPoint);
                }

                if (eachCollider.tag == GardavioUtils.TAG_TILESINGLE) {
                    foundSingleTile = eachCollider;
                }
            }

            if (!foundPlaceable && foundSingleTile != null && this.theUI.blockDestroyActive) {
                this.tileManager.HandleTileSingleTappedInBlockDestroyMode(foundSingleTile, hitPoint);
            }
        }
        
        this.theUI.StopBlockDestroyMode();
    }

    /// <summary>
    /// Opens a publisher search in the app store, using a separate store scheme when the device
    /// model matches either checked name, and logs the press.
    /// </summary>
    public void DoMoreButton() {
        theUI.StopBlockDestroyMode();

        Inst().audioManager.PlayOneShot(theUI.audioGenericButtonPressed);

        if (SystemInfo.deviceModel.Contains("Kindle") || SystemInfo.deviceModel.Contains("Amazon")) {
            string openAmazonAppStoreKindle = "amzn://apps/android?asin=" + "YOUR_AMAZON_ASIN" + "&showAll=1";
            Application.OpenURL(openAmazonAppStoreKindle);
        }
        else {
            Application.OpenURL("market://search?q=pub:Example Studio, LLC");
        }

        GardavioUtils.AnalyticsLog("More Button!");
    }

    /// <summary>
    /// Shows leaderboards when signed in to Google Play. Otherwise it starts a connect, and since
    /// the connected handler opens no UI, the player must press again.
    /// </summary>
    public void DoLeaderboardButton() {
        Inst().audioManager.PlayOneShot(theUI.audioGenericButtonPressed);
        this.theUI.StopBlockDestroyMode();

        GardavioUtils.AnalyticsLog("Leaderboard Button!");

        if (androidIsGooglePlayConnected) {
            GooglePlayManager.instance.showLeaderBoardsUI();
        }
        else {
            GooglePlayConnection.instance.connect();
        }
    }

    /// <summary>
    /// Same pattern as the leaderboard button, for achievements.
    /// </summary>
    public void DoAchievementButton() {
        Inst().audioManager.PlayOneShot(theUI.audioGenericButtonPressed);
        theUI.StopBlockDestroyMode();

        GardavioUtils.AnalyticsLog("Achievement Button");

        if (androidIsGooglePlayConnected) {
            GooglePlayManager.instance.showAchievementsUI();
        }
        else {
            GooglePlayConnection.instance.connect();
        }
    }
    


    /// <summary>
    /// Opens this app's store page, again choosing the store scheme by device model.
    /// </summary>
    public void DoRateButton() {
        theUI.StopBlockDestroyMode();

        Inst().audioManager.PlayOneShot(theUI.audioGenericButtonPressed);

        if (SystemInfo.deviceModel.Contains("Kindle") || SystemInfo.deviceModel.Contains("Amazon")) {
            string uri = "amzn://apps/android?asin=" + "YOUR_AMAZON_ASIN";
            Application.OpenURL(uri);
        }
        else {
            Application.OpenURL("market://details?id=com.examplestudio.block64");
        }

        GardavioUtils.AnalyticsLog("Review Pressed");
    }

    /// <summary>
    /// Both shop paths end here: block-destroy mode is cancelled before the general upgrade menu
    /// opens.
    /// </summary>
    public void DoShopButtonPressed() {
        theUI.StopBlockDestroyMode();
        theUI.DoUpgradeMenuGeneral();
    }

    /// <summary>
    /// From the main menu the shop bounce is switched off, and the flag is saved, so it stays off
    /// across runs.
    /// </summary>
    public void DoShopButtonPressedFromMainMenu() {
        this.shouldBounceShopButtonNewStuff = false;
        this.theUI.StopBouncingShopButton();
        this.DoShopButtonPressed();
    }

    /// <summary>
    /// Starts a new game only if none is running: refills zaps to the bought maximum, resets game
    /// time and starts the tile, menu and skin start sequences.
    /// </summary>
    public void TileStartGame() {
        if (!this.tileGameIsActive) {
            // Set zap to max.
            this.CalculateNumZaps();
            numZapsCurrent = numZapsMax;

            Inst().audioManager.PlayOneShot(audioPlayButton);
            this.tileGameIsActive = true;
            this.tileGameTimeActive = 0f;

            this.tileManager.HandleTileGameStart();
            this.theUI.AnimateBallMenuFlyingOut();

            this.skinCurrent.HandleGameStart();
        }
    }

    // Invoked when we are initializing the game and have a previous save we can continue
    public void ResumeGameFromSave() {
        // Unlike TileStartGame, this keeps numZapsCurrent as loaded from prefs and plays no start
        // sound.
        this.tileGameIsActive = true;
        this.tileGameTimeActive = 0f;

        this.tileManager.ResumeGameFromSave();
        this.theUI.ResumeGameFromSave();

        this.resumeFromSaveGame = false;

        theUI.EnableAndDisableAudioButtons();
        theUI.EnableAndDisableGameModeButtons();
    }

    /// <summary>
    /// Ends a running game once; a call while stopped does nothing. Only positive leftover score is
    /// added to scoreAccumulated, and the state, with the in-progress flag now false, is saved so a
    /// restart does not resume.
    /// </summary>
    public void TileStopGame(float addedScore) {
        if (this.tileGameIsActive) {
            this.tileGameIsActive = false;

            tileManager.DoStopTileGame();

            // in case we stop midway, add score.
            if (addedScore > 0) {
                this.scoreAccumulated += addedScore;
            }

            this.theUI.AnimateBallMenuFlyingIn();
            SavePlayerPrefs();
        }
    }

    /// <summary>
    /// Moves to the next skin in theSkins, wrapping at the end, so with three skins index 2 goes to
    /// 0. If skinCurrent is not in the list the skin does not change, but HandleSkinChange still
    /// runs.
    /// </summary>
    public void DoCycleSkinColors() {
        int curSkinIndex = 0;
        bool found = false;
        for (int eachSkinIndex = 0; eachSkinIndex < this.theSkins.Count && !found; eachSkinIndex++) {
            if (this.theSkins[eachSkinIndex] == this.skinCurrent) {
                found = true;
                curSkinIndex = eachSkinIndex;
            }
        }

        if (found) {
            curSkinIndex = (curSkinIndex + 1) % this.theSkins.Count;
            this.skinCurrent.MakeInactive();
            this.skinCurrent = this.theSkins[curSkinIndex];
            this.skinCurrent.MakeActive();
        }

        HandleSkinChange();
    }

    /// <summary>
    /// Switches to the given skin and ignores null; passing the current skin deactivates and
    /// reactivates it.
    /// </summary>
    public void ChangeToSkin(SkinData newSkin) {
        if (newSkin != null) {
            this.skinCurrent.MakeInactive();
            this.skinCurrent = newSkin;
            this.skinCurrent.MakeActive();
            HandleSkinChange();
        }
    }

    /// <summary>
    /// Rewrites the whole fast-pref store: DeleteAll first, then every GameManager value, every
    /// upgrade and the UI, tile and audio managers, then Flush. Any fast-pref key that neither this
    /// method nor the objects it calls writes again is lost. The first-start flag and the last
    /// version go to Unity's PlayerPrefs instead.
    /// </summary>
    public void SavePlayerPrefs() {
        bool UseRealPreferenceSystemForProduction = false;

        UseRealPreferenceSystemForProduction = true;

        if(!UseRealPreferenceSystemForProduction) {
            return;
        }

        PlayerPrefsFast.DeleteAll();

        // For this flat-playfield version of the game, we need a special SortingOffset applied at start (each run) 
        int realGameSeconds = (int)tileManager.gameScore / 2;
        // The cast applies before the division, so a score of 1000 gives 500; then (500 + 187) %
        // 16 = 15 and (500 + 863) % 32 = 19.
        validOffsetScreenOne = (realGameSeconds + 187) % 16;
        validOffsetScreenTwo = (realGameSeconds + 863) % 32;

        validOffsetScreenThree = (realGameSeconds + validOffsetScreenOne + validOffsetScreenTwo) % 256;

        // Mix in randomness just in case
        validOffsetScreenThree = UnityEngine.Random.Range(0, validOffsetScreenOne / 4) + UnityEngine.Random.Range(0, validOffsetScreenTwo / 3) +
            ((realGameSeconds + validOffsetScreenOne + validOffsetScreenTwo) % 256);

        // Example continued: the fixed part is (500 + 15 + 19) % 256 = 22. The random parts are
        // Range(0, 3) and Range(0, 6), integer ranges that exclude the maximum, so the stored
        // third value is 22 to 29.
        PlayerPrefsFast.SetInt("PlnXOfst", validOffsetScreenOne);
        PlayerPrefsFast.SetInt("PlnYOfst", validOffsetScreenTwo);
        PlayerPrefsFast.SetInt("PlnZOfst", validOffsetScreenThree);

        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_SCORE_HIGH, this.scoreHigh);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_SCORE_ACCUMULATED, this.scoreAccumulated);
        // Saved so that LoadAllPreferences can set resumeFromSaveGame on the next start.
        PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_GAME_WAS_IN_PROGRESS, this.tileGameIsActive);
        // The skin is stored by ID, and LoadAllPreferences matches that ID against theSkins.
        PlayerPrefsFast.SetString(GardavioUtils.PLAYER_PREF_CUR_SKIN, this.skinCurrent.skinID);
        PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_SHOULD_BOUNCESHOP, this.shouldBounceShopButtonNewStuff);

        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUM_DIAMONDS, this.diamondsCurrent);
        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUM_DIAMONDS_EVER, this.diamondsMaxEverEarned);

        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUM_ZAPS_CURRENT, numZapsCurrent);

        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUM_10_DAYS_NUM_LEFT, this.purchase10DayNumDaysRemaining);
        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_10_DAYS_OF_MONTH, this.purchased10DayLastRewardDayOfMonth);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_10_DAYS_SECS_SINCE_REWARD, this.purchased10DaySecsSinceLastReward);

        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_SCORE_CURRENT, tileManager.gameScore);

        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_ADS_BASE_TIME, this.adTimerBaseTime);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_PERCENT_NATIVE, this.adPercentNative);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_PERCENT_UNITYADS, this.adPercentUnityAds);
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_PERCENT_CHARTBOOST, this.adPercentChartboost);
        PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_NUM_GAMES_PLAYED, tileGameNumGamesPlayed);
        PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_AD_MADE_PURCHASE_BEFORE, this.adHasMadeRealPurchaseBefore);
        // The remaining ad countdown is saved, so closing the app does not reset the wait.
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_AD_TIMER, this.adTimerCountdown);

        PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_IAPNOTICE_DONE, this.iapNotificationDone);

        // Update the crude timer before save.
        lastStoredCrudeCalendarSeconds = GardavioUtils.ComputeCrudeSecsFromTime(System.DateTime.Now);
        // The stamp is refreshed on every save, so HandleTimePassedFromRestartOrPause measures
        // from the latest save, not from the last resume.
        PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_LAST_TIME, lastStoredCrudeCalendarSeconds);

        for (int eachIndex = 0; eachIndex < this.upgradesAll.Count; eachIndex++) {
            this.upgradesAll[eachIndex].SavePlayerPrefs();
        }

        this.theUI.SavePlayerPrefs();
        this.tileManager.SavePlayerPrefs();
        this.audioManager.SavePlayerPrefs();

        // Flush comes after every object has written its fast prefs.
        PlayerPrefsFast.Flush();

        // These are not part of the scramblePrefs.
        int launchFlag = (firstTimeStartedAppDone) ? 1 : 0;
        PlayerPrefs.SetInt(GardavioUtils.PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE, launchFlag);
        PlayerPrefs.SetString(GardavioUtils.PLAYER_PREF_LAST_VERSION_RUN, this.lastVersionExecuted);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Restores the state written by SavePlayerPrefs, with each getter falling back to the field's
    /// current value, so a missing key keeps the inspector default. It also checks the saved
    /// in-progress score, picks the current skin and compares the last-run version. Upgrades
    /// gathered by InitializeGM load their own prefs when they are registered, after this call.
    /// </summary>
    public void LoadAllPreferences() {
        bool UseRealPreferenceSystemForProduction = false;

        UseRealPreferenceSystemForProduction = true;

        if (!UseRealPreferenceSystemForProduction) {
            return;
        }

        // The -42 default survives when a key is missing, and that turns off the score check
        // below.
        this.validOffsetScreenOne = PlayerPrefsFast.GetInt("PlnXOfst", this.validOffsetScreenOne);
        this.validOffsetScreenTwo = PlayerPrefsFast.GetInt("PlnYOfst", this.validOffsetScreenTwo);
        this.validOffsetScreenThree = PlayerPrefsFast.GetInt("PlnZOfst", this.validOffsetScreenThree);

        this.scoreHigh = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_SCORE_HIGH, this.scoreHigh);
        this.scoreAccumulated = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_SCORE_ACCUMULATED, this.scoreAccumulated);
        tileManager.gameScore = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_SCORE_CURRENT, tileManager.gameScore);

        // Saved scores of 2000 or less skip the check. Above that, when all three offsets were
        // saved, the first two are recomputed from the loaded score and compared. A mismatch, or
        // any score above 10000, replaces the score with Range(400, 600) × 2, an even value from
        // 800 to 1198.
        if(tileManager.gameScore > 2000) {
            // check current score, validate it is possible (i.e. matches our ever-increasing modulo results idea.
            if (validOffsetScreenOne != -42 &&
            validOffsetScreenTwo != -42 &&
            validOffsetScreenThree != -42) {
                // For this flat-playfield version of the game, we need a special SortingOffset applied at start (each run) 
                int realGameSeconds = (int)tileManager.gameScore / 2;
                // Example: a saved score of 3000 gives 1500, then (1500 + 187) % 16 = 7 and (1500
                // + 863) % 32 = 27, which must equal the saved first and second offsets.
                int computeOne = (realGameSeconds + 187) % 16;
                int computeTwo = (realGameSeconds + 863) % 32;
                int computeThree = (realGameSeconds + validOffsetScreenOne + validOffsetScreenTwo) % 256;

                // Okay... this sucks. Otherwise ... no ideas right now.
                computeThree = Mathf.Abs(computeThree);

                // If we fail any of these, trash the game score. Jesus dude. You engineered this hack to stop speed hacking of game score. Kudos for trying. Fuck off.
                if (tileManager.gameScore > 10000 ||  // Lock a capstone at 10k seconds, no matter what.
                    computeOne != validOffsetScreenOne || computeTwo != validOffsetScreenTwo || (computeThree + 1) < (computeThree / 3333)) {
                    tileManager.gameScore = UnityEngine.Random.Range(400, 600) * 2;
                }
            }
        }

        this.shouldBounceShopButtonNewStuff = PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_SHOULD_BOUNCESHOP, this.shouldBounceShopButtonNewStuff);
        
        this.diamondsCurrent = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUM_DIAMONDS, this.diamondsCurrent);
        this.diamondsMaxEverEarned = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUM_DIAMONDS_EVER, this.diamondsMaxEverEarned);

        this.numZapsCurrent = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUM_ZAPS_CURRENT, this.numZapsCurrent);

        this.purchase10DayNumDaysRemaining = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUM_10_DAYS_NUM_LEFT, this.purchase10DayNumDaysRemaining);
        this.purchased10DayLastRewardDayOfMonth = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_10_DAYS_OF_MONTH, this.purchased10DayLastRewardDayOfMonth);
        this.purchased10DaySecsSinceLastReward = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_10_DAYS_SECS_SINCE_REWARD, this.purchased10DaySecsSinceLastReward);

        // Defaults to false rather than to the field, so a missing key never resumes a game.
        this.resumeFromSaveGame = PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_GAME_WAS_IN_PROGRESS, false);

        // Set the skin before setting up the upgrades!
        string savedSkinID = PlayerPrefsFast.GetString(GardavioUtils.PLAYER_PREF_CUR_SKIN, string.Empty);
        // Falls back to skinDefault when no skin's ID matches the saved one; the first match ends
        // the search.
        this.skinCurrent = this.skinDefault;
        for (int eachSkin = 0; eachSkin < this.theSkins.Count; eachSkin++) {
            if (this.theSkins[eachSkin].skinID == savedSkinID) {
                this.skinCurrent = this.theSkins[eachSkin];
                break;
            }
        }

        this.adHasMadeRealPurchaseBefore = PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_AD_MADE_PURCHASE_BEFORE, this.adHasMadeRealPurchaseBefore);

        this.adTimerBaseTime = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_ADS_BASE_TIME, this.adTimerBaseTime);
        this.adPercentNative = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_PERCENT_NATIVE, this.adPercentNative);
        this.adPercentUnityAds = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_PERCENT_UNITYADS, this.adPercentUnityAds);
        this.adPercentChartboost = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_PERCENT_CHARTBOOST, this.adPercentChartboost);
        // These saved ad values override the inspector settings, including any values applied from
        // the server in an earlier run.
        this.adTimerCountdown = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_AD_TIMER, this.adTimerCountdown);

        iapNotificationDone = PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_IAPNOTICE_DONE, false);

        // Load The pnly thing we use for sneaky clock adjustment.
        lastStoredCrudeCalendarSeconds = PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_LAST_TIME, this.lastStoredCrudeCalendarSeconds);

        for (int eachIndex = 0; eachIndex < this.upgradesAll.Count; eachIndex++) {
            this.upgradesAll[eachIndex].LoadPrefsAndReConfigure();
        }

        this.tileGameNumGamesPlayed = PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_NUM_GAMES_PLAYED, this.tileGameNumGamesPlayed);

        this.floatyManager.LoadPrefsAndConfigure();

        this.theUI.LoadPrefsAndConfigure();
        tileManager.LoadPrefsAndReconfigure();

        this.audioManager.LoadPrefsAndReconfigure();

        // This Doesn't use fast prefs!
        int launchFlag = UnityEngine.PlayerPrefs.GetInt(GardavioUtils.PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE, 0);
        // Any stored value other than 1 counts as not started.
        this.firstTimeStartedAppDone = launchFlag == 1;

        isResaveNeeded = false;

        // Does not use the fast-prefs.
        string badVersionFlag = "NeverRunBefore";
        // Read from Unity's PlayerPrefs with a sentinel default that marks a first run.
        lastVersionExecuted = UnityEngine.PlayerPrefs.GetString(GardavioUtils.PLAYER_PREF_LAST_VERSION_RUN, badVersionFlag);
        // A missing version key means a first run. That case, like a version change, forces a save
        // so the current version is recorded. InitializeGM makes that save once the upgrades are
        // registered, as a save before then would delete their prefs.
        if (lastVersionExecuted == badVersionFlag) {
            isResaveNeeded = true;

            UnityEngine.Debug.Log("FIRST RUN - LastVersionExecuted was [" + lastVersionExecuted + "], currentAppVersion[" + this.currentAppVersion + "], version changed [" + versionWasChangedSinceLastRun + "]");
        }
        else if (lastVersionExecuted != this.currentAppVersion) {
            versionWasChangedSinceLastRun = true;

            isResaveNeeded = true;

            UnityEngine.Debug.Log("Version Changed -- LastVersionExecuted was [" + lastVersionExecuted + "], currentAppVersion[" + this.currentAppVersion + "], version changed [" + versionWasChangedSinceLastRun + "]");
        }

        // Overwritten after the comparison, so the next save records the version now running.
        lastVersionExecuted = currentAppVersion;
    }

    /// <summary>
    /// Clears the server-update flag once it has been seen.
    /// </summary>
    public void CheckAndUpdateServerValues() {
        if (this.isServerDataUpdated) {
            this.isServerDataUpdated = false;
        }
    }

    /// <summary>
    /// Coroutine that fetches the ad-settings text with WWW and yields until the request completes.
    /// On error it logs and retries in 600 s; otherwise ProcessServerText parses the body.
    /// </summary>
    private IEnumerator DoQueryServerForUpdatedValues() {
        string request_url = GameManager.URL_SERVER_BASE + GameManager.PHP_BASE_DATA_v_1_1;
        WWW serverRequest = new WWW(request_url);

        yield return serverRequest;
        if (serverRequest.error != null) {
            Debug.LogError("WWW error: [" + serverRequest.error + "]");

            // If we cannot determine the unity ads, retry after ten minutes.
            this.countDownToPollServer = 600.0f;
        }
        else {
            string serverText = serverRequest.text;

            // Only update if the request is actually different from the values that we have right now.
            this.ProcessServerText(serverText);
        }
    }

    /// <summary>
    /// Parses a reply of exactly five '='-separated fields: a status that must equal STATUS_GOOD,
    /// the seconds between ads, then the native, Unity and last ad weights. Numbers use the
    /// invariant culture, so a dot is the decimal mark on any device. A bad field skips the
    /// remaining parses and applies nothing; an out-of-range numeric field keeps its old value
    /// without failing the rest.
    /// </summary>
    private void ProcessServerText(string theText) {
        string[] tokens = theText.Split('=');

        // Example: STATUS_GOOD=330=0.5=1=0 splits into the five tokens expected here.
        if(theText == string.Empty || tokens.Length != 5) {
            Debug.LogError("ERROR - Unexpected return value from server. Incorrect number of tokens[" + tokens.Length + "]");
            return;
        }

        // Alg is this: If the return value was OK, set the override ad percentages. If not okay, use default in resource
        // bundle.
        bool isTokensValid = true;
        bool isTokensValueDifferentToEffectSave = false;
        string errTokens = string.Empty;
        string parseString = string.Empty;
        float parse_float = -1f;

        float nextAdTimerBaseTime = this.adTimerBaseTime;
        float nextAdPercentUnity = this.adPercentUnityAds;
        float nextAdPercentNative = this.adPercentNative;
        float nextAdPercentChartboost = this.adPercentChartboost;

        if (tokens[0] != "STATUS_GOOD") {
            isTokensValid = false;
            errTokens += "INCORRECT STATUS. ";
        }

        parseString = tokens[1];
        if (isTokensValid) {
            if (parseString == string.Empty || !float.TryParse(parseString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parse_float)) {
                isTokensValid = false;
                errTokens += "AD SECONDS BETWEEN[" + parseString + "] NOT A NUMBER. ";
            }
        }

        if (isTokensValid) {
            // The interval must lie between 10 and 1000 s; for example 5 or 2000 is ignored, while
            // the later fields are still parsed.
            if (parse_float < 10f || parse_float > 1000f) {
                // Leave the old value in place ... no changes.
            }
            else {
                // Compared at millisecond resolution after truncation, so 330.0004 and 330 count
                // as equal and trigger no save.
                if ((int)(this.adTimerBaseTime * 1000) != (int)(parse_float * 1000)) {
                    nextAdTimerBaseTime = parse_float;
                    isTokensValueDifferentToEffectSave = true;
                }
                else {
                    nextAdTimerBaseTime = this.adTimerBaseTime;
                }
            }
        }

        parseString = tokens[2];
        if (isTokensValid) {
            if (parseString == string.Empty || !float.TryParse(parseString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parse_float)) {
                isTokensValid = false;
                errTokens += "TOKEN[" + parseString + "] NOT A NUMBER. ";
            }
        }

        if (isTokensValid) {
            // Weights must lie between 0 and 1, and tokens[2] sets the native weight.
            if (parse_float < 0.0f || parse_float > 1.0f) {
                // Leave the old value in place ... no changes.
            }
            else {
                if ((int)(this.adPercentNative * 1000) != (int)(parse_float * 1000)) {
                    nextAdPercentNative = parse_float;
                    isTokensValueDifferentToEffectSave = true;
                }
                else {
                    nextAdPercentNative = this.adPercentNative;
                }
            }
        }

        parseString = tokens[3];
        if (isTokensValid) {
            if (parseString == string.Empty || !float.TryParse(parseString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parse_float)) {
                isTokensValid = false;
                errTokens += "TOKEN[" + parseString + "] NOT A NUMBER. ";
            }
        }

        if (isTokensValid) {
            // tokens[3] sets the Unity Ads weight, with the same range and comparison.
            if (parse_float < 0.0f || parse_float > 1.0f) {
                // Leave the old value in place ... no changes.
            }
            else {
                if ((int)(this.adPercentUnityAds * 1000) != (int)(parse_float * 1000)) {
                    nextAdPercentUnity = parse_float;
                    isTokensValueDifferentToEffectSave = true;
                }
                else {
                    nextAdPercentUnity = this.adPercentUnityAds;
                }
            }
        }

        parseString = tokens[4];
        if (isTokensValid) {
            if (parseString == string.Empty || !float.TryParse(parseString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parse_float)) {
                isTokensValid = false;
                errTokens += "TOKEN[" + parseString + "] NOT A NUMBER. ";
            }
        }

        if (isTokensValid) {
            // tokens[4] sets the last weight, again within 0 to 1.
            if (parse_float < 0.0f || parse_float > 1.0f) {
                // Leave the old value in place ... no changes.
            }
            else {
                if ((int)(this.adPercentChartboost * 1000) != (int)(parse_float * 1000)) {
                    nextAdPercentChartboost = parse_float;
                    isTokensValueDifferentToEffectSave = true;
                }
                else {
                    nextAdPercentChartboost = this.adPercentChartboost;
                }
            }
        }

        // Values are applied and saved only when the whole reply was valid and at least one of
        // them differs, so an unchanged reply causes no save.
        if (isTokensValid && isTokensValueDifferentToEffectSave) {
            // Alright ... I think we have everything validated. Do the save, and change the game manager values.
            this.isServerDataUpdated = true;

            this.adTimerBaseTime = nextAdTimerBaseTime;
            this.adPercentNative = nextAdPercentNative;
            this.adPercentUnityAds = nextAdPercentUnity;
            this.adPercentChartboost = nextAdPercentChartboost;

            Debug.Log("UPDATED AD VALUES: unity[" + this.adPercentUnityAds + "], native[" + this.adPercentNative + "], chartboost[" + this.adPercentChartboost + "]");
            SavePlayerPrefs();
        }
        else if (!isTokensValid) {
            Debug.LogError("ERROR - Failed communication with server[" + errTokens + "]");
        }
    }

    /// <summary>
    /// Marks Google Play as connected, plays three menu sounds and lets the UI react to the
    /// sign-in.
    /// </summary>
    void OnEventGooglePlayConnected(CEvent e) {
        Debug.Log("PLAYER CONNECTED TO GOOGLE PLAY");
        androidIsGooglePlayConnected = true;

        audioManager.PlayOneShot(this.audioShowMenuWhoosh);
        audioManager.PlayOneShot(this.audioMoreButton);
        audioManager.PlayOneShot(this.audioPlayButton);

        theUI.HandlePlayerLoggedIntoGooglePlay();
    }

    /// <summary>
    /// Only clears the flag, so the leaderboard and achievement buttons try to connect again on
    /// their next press.
    /// </summary>
    void OnEventGooglePlayDisconnected(CEvent e) {
        Debug.Log("PLAYER DIS --- CONNECTED from GOOGLE PLAY");
        androidIsGooglePlayConnected = false;
    }
}
