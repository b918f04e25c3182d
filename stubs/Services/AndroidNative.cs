// Stand-in for the Android native plug-in (UnionAssets.FLE events, SA_Singleton, Google Play sign-in,
// leaderboards and achievements, AdMob interstitials, message and rate pop-ups).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnionAssets.FLE
{
    public class CEvent
    {
        public object data;

        public CEvent(object data)
        {
            this.data = data;
        }
    }

    // Listeners by event name; dispatch calls them at once.
    public class EventDispatcher
    {
        private Dictionary<string, List<Action<CEvent>>> listeners = new Dictionary<string, List<Action<CEvent>>>();

        public void addEventListener(string eventName, Action<CEvent> handler)
        {
            List<Action<CEvent>> list;
            if (!listeners.TryGetValue(eventName, out list))
            {
                list = new List<Action<CEvent>>();
                listeners[eventName] = list;
            }
            list.Add(handler);
        }

        public void removeEventListener(string eventName, Action<CEvent> handler)
        {
            List<Action<CEvent>> list;
            if (listeners.TryGetValue(eventName, out list))
            {
                list.Remove(handler);
            }
        }

        public void dispatch(string eventName, object data)
        {
            List<Action<CEvent>> list;
            if (!listeners.TryGetValue(eventName, out list))
            {
                return;
            }
            // A copy, since handlers may remove themselves.
            foreach (Action<CEvent> handler in list.ToArray())
            {
                handler(new CEvent(data));
            }
        }
    }
}

// One lazily created instance per type, dropped on EngineHost.OnReset so each scene starts fresh.
public class SA_Singleton<T> : UnionAssets.FLE.EventDispatcher where T : class, new()
{
    private static T _instance;

    static SA_Singleton()
    {
        EngineHost.OnReset += () => _instance = null;
    }

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new T();
            }
            return _instance;
        }
    }
}

// Google Play sign-in: connect signs the player in at once.
public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    private bool isConnected;

    public void connect()
    {
        if (isConnected)
        {
            return;
        }
        isConnected = true;
        // The event goes out synchronously inside connect, so a listener added after the call
        // never hears it; real Google Play sign-in finishes later and may not succeed.
        dispatch("player_connected", null);
    }
}

// Leaderboards and achievements kept in memory; the UI calls print them.
public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    private Dictionary<string, long> bestScores = new Dictionary<string, long>();
    private List<string> achievements = new List<string>();

    public void submitScoreById(string leaderboardId, long score)
    {
        long best;
        if (!bestScores.TryGetValue(leaderboardId, out best) || score > best)
        {
            bestScores[leaderboardId] = score;
        }
    }

    public void reportAchievementById(string achievementId)
    {
        if (!achievements.Contains(achievementId))
        {
            achievements.Add(achievementId);
        }
    }

    public void showLeaderBoardsUI()
    {
        List<string> parts = new List<string>();
        foreach (KeyValuePair<string, long> pair in bestScores)
        {
            parts.Add(pair.Key + " " + pair.Value);
        }
        Console.Out.WriteLine("[leaderboard] " + (parts.Count > 0 ? string.Join(", ", parts) : "no scores"));
    }

    public void showAchievementsUI()
    {
        Console.Out.WriteLine("[achievements] " + (achievements.Count > 0 ? string.Join(", ", achievements) : "none"));
    }
}

// AdMob interstitials: nothing plays, a line is printed.
public class AndroidAdMobController : SA_Singleton<AndroidAdMobController>
{
    public void Init(string adUnitId)
    {
    }

    public void SetInterstisialsUnitID(string adUnitId)
    {
    }

    public void StartInterstitialAd()
    {
        Console.Out.WriteLine("[ad] interstitial shown");
    }
}

public class AndroidMessage
{
    public static AndroidMessage Create(string title, string message)
    {
        Console.Out.WriteLine("[popup] " + title + ": " + message);
        return new AndroidMessage();
    }
}

public class AndroidRateUsPopUp
{
    public static AndroidRateUsPopUp Create(string title, string message, string url)
    {
        Console.Out.WriteLine("[popup] " + title + ": " + message);
        return new AndroidRateUsPopUp();
    }
}
