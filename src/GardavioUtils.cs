using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Shared constants and helpers: saved-pref keys, tags, achievement thresholds and ids, analytics
/// logging, number formatting, the crude clock, and small math and sprite helpers.
/// </summary>
public static class GardavioUtils
{
    // Saved-pref keys. The *_PREFIX keys get a suffix appended by the caller.
    public const string PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE = "FirstTimeStartedAppDone";
    public const string PLAYER_PREF_LAST_VERSION_RUN = "LastVersionRun";
    public const string PLAYER_PREF_LAST_TIME = "LastTime";
    public const string PLAYER_PREF_IAPNOTICE_DONE = "IapNoticeDone";
    public const string PLAYER_PREF_TUTORIAL_DONE = "TutorialDone";
    public const string PLAYER_PREF_GAME_WAS_IN_PROGRESS = "GameWasInProgress";
    public const string PLAYER_PREF_NUM_GAMES_PLAYED = "NumGamesPlayed";

    public const string PLAYER_PREF_SCORE_CURRENT = "ScoreCurrent";
    public const string PLAYER_PREF_SCORE_HIGH = "ScoreHigh";
    public const string PLAYER_PREF_SCORE_ACCUMULATED = "ScoreAccumulated";

    public const string PLAYER_PREF_NUM_DIAMONDS = "NumDiamonds";
    public const string PLAYER_PREF_NUM_DIAMONDS_EVER = "NumDiamondsEver";
    public const string PLAYER_PREF_NUM_ZAPS_CURRENT = "NumZapsCurrent";
    public const string PLAYER_PREF_NUMPIECES_UNTIL_DIAMOND = "NumPiecesUntilDiamond";
    public const string PLAYER_PREF_NUMPIECES_LAST_INDEX = "NumPiecesLastIndex";
    public const string PLAYER_PREF_DIAMOND_CHANCE_FAILED_BOOST = "DiamondChanceFailedBoost";

    public const string PLAYER_PREF_CUR_SKIN = "CurSkin";
    public const string PLAYER_PREF_SHOULD_BOUNCESHOP = "ShouldBounceShop";

    public const string PLAYER_PREF_AUDIO_ENABLED = "AudioEnabled";
    public const string PLAYER_PREF_MUSIC_ENABLED = "MusicEnabled";
    public const string PLAYER_PREF_MUSIC_INDEX = "MusicIndex";

    public const string PLAYER_PREF_ADS_BASE_TIME = "AdsBaseTime";
    public const string PLAYER_PREF_AD_TIMER = "AdTimer";
    public const string PLAYER_PREF_AD_MADE_PURCHASE_BEFORE = "AdMadePurchaseBefore";
    public const string PLAYER_PREF_PERCENT_NATIVE = "PercentNative";
    public const string PLAYER_PREF_PERCENT_UNITYADS = "PercentUnityAds";
    public const string PLAYER_PREF_PERCENT_CHARTBOOST = "PercentChartboost";

    public const string PLAYER_PREF_NUM_10_DAYS_NUM_LEFT = "TenDaysNumLeft";
    public const string PLAYER_PREF_10_DAYS_OF_MONTH = "TenDaysDayOfMonth";
    public const string PLAYER_PREF_10_DAYS_SECS_SINCE_REWARD = "TenDaysSecsSinceReward";

    public const string PLAYER_PREF_INPROGRESS_PREFIX = "InProgressTile";
    public const string PLAYER_PREF_INPROGRESS_DIAMOND_PREFIX = "InProgressDiamond";
    public const string PLAYER_PREF_PLACEABLE_PREFIX = "Placeable";
    public const string PLAYER_PREF_PLACEABLE_DIAMONDINDEX = "PlaceableDiamondIndex";

    public const string PLAYER_PREF_UPGRADES_ISNEW_PREFIX = "UpgradeIsNew_";
    public const string PLAYER_PREF_UPGRADES_NUMUPGRADED_PREFIX = "UpgradeNumUpgraded_";
    public const string PLAYER_PREF_UPGRADES_TIME_UNTIL_ACTIVE_PREFIX = "UpgradeTimeUntilActive_";

    // Tags the scene gives to the pieces and the board tiles.
    public const string TAG_TILEPLACEABLE = "TilePlaceable";
    public const string TAG_TILESINGLE = "TileSingle";

    // Score thresholds for the six score achievements. The first also unlocks the leaderboard and
    // achievement buttons on the main menu.
    public const int ACHIEVEMENT_SCORE_1 = 100;
    public const int ACHIEVEMENT_SCORE_2 = 250;
    public const int ACHIEVEMENT_SCORE_3 = 500;
    public const int ACHIEVEMENT_SCORE_4 = 1000;
    public const int ACHIEVEMENT_SCORE_5 = 2500;
    public const int ACHIEVEMENT_SCORE_6 = 5000;

    // Google Play ids.
    public const string ACHIEVEMENT_ID_1 = "YOUR_ACHIEVEMENT_ID_1";
    public const string ACHIEVEMENT_ID_2 = "YOUR_ACHIEVEMENT_ID_2";
    public const string ACHIEVEMENT_ID_3 = "YOUR_ACHIEVEMENT_ID_3";
    public const string ACHIEVEMENT_ID_4 = "YOUR_ACHIEVEMENT_ID_4";
    public const string ACHIEVEMENT_ID_5 = "YOUR_ACHIEVEMENT_ID_5";
    public const string ACHIEVEMENT_ID_6 = "YOUR_ACHIEVEMENT_ID_6";
    public const string ANDROID_LEADERBOARD_MAIN_ID = "YOUR_LEADERBOARD_ID";

    // A heartbeat event is logged after every this many seconds of play.
    private const float HEARTBEAT_INTERVAL_SECS = 300f;
    private static float heartBeatSecs;

    // The crude clock counts seconds from the start of 2024.
    private static readonly DateTime CRUDE_CLOCK_START = new DateTime(2024, 1, 1);

    // No analytics service is wired in, so events go to the log.
    public static void AnalyticsLog(string eventName)
    {
        Debug.Log("Analytics: " + eventName);
    }

    public static void AnalyticsLog(string eventName, float value)
    {
        Debug.Log("Analytics: " + eventName + " = " + value.ToString(CultureInfo.InvariantCulture));
    }

    // Fed every frame's time; logs a heartbeat every HEARTBEAT_INTERVAL_SECS.
    public static void AnalyticsLogHeartBeat(float deltaTime)
    {
        heartBeatSecs += deltaTime;
        if (heartBeatSecs >= HEARTBEAT_INTERVAL_SECS)
        {
            heartBeatSecs -= HEARTBEAT_INTERVAL_SECS;
            AnalyticsLog("HeartBeat");
        }
    }

    /// <summary>
    /// Formats a whole number for display; any fraction is dropped. abbreviate shortens 1000 and
    /// up to one decimal and a K, M, B or T suffix (12345 gives "12.3K"). useSeparators groups
    /// thousands with commas (12345 gives "12,345").
    /// </summary>
    public static string FormatLongNumberString(double number, bool abbreviate, bool useSeparators)
    {
        double whole = Math.Truncate(number);
        if (abbreviate && Math.Abs(whole) >= 1000.0)
        {
            string[] suffixes = { "K", "M", "B", "T" };
            int suffixIndex = -1;
            double shortened = whole;
            while (Math.Abs(shortened) >= 1000.0 && suffixIndex < suffixes.Length - 1)
            {
                shortened /= 1000.0;
                suffixIndex++;
            }
            shortened = Math.Truncate(shortened * 10.0) / 10.0;
            return shortened.ToString(useSeparators ? "#,0.#" : "0.#", CultureInfo.InvariantCulture) + suffixes[suffixIndex];
        }

        return whole.ToString(useSeparators ? "#,0" : "0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Seconds from the start of 2024 to the given time, as a float. Subtracting two readings gives
    /// the seconds passed between them. As a float the reading steps by 8 s until 2028 and by 16 s
    /// until 2032, which is fine for the timers it feeds, counted in minutes and hours.
    /// </summary>
    public static float ComputeCrudeSecsFromTime(DateTime time)
    {
        return (float)(time - CRUDE_CLOCK_START).TotalSeconds;
    }

    public static float LerpFloat(float from, float to, float t)
    {
        return from + (to - from) * t;
    }

    // The sprite's rectangle within its texture, in 0..1 UV space.
    public static Rect GetUVsOfSprite(Sprite sprite)
    {
        Texture texture = sprite.texture;
        Rect pixels = sprite.rect;
        return new Rect(pixels.x / texture.width, pixels.y / texture.height, pixels.width / texture.width, pixels.height / texture.height);
    }
}
