using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the host does: a fresh scene per test, frames at 60 per second, the wired
/// buttons and the mouse. The studio server is a listener on 127.0.0.1 that URL_SERVER_BASE points at.
/// </summary>
public static class Sim
{
    public const float Step = 1f / 60f;

    // What the studio server answers; null answers 404.
    public static string ServerReply;
    public static int ServerHits;

    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "blockpuzzle-tests-" + Environment.ProcessId + ".prefs"));
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Environment.SetEnvironmentVariable("URL_SERVER_BASE", "http://127.0.0.1:" + port + "/");
        Thread serve = new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Interlocked.Increment(ref ServerHits);
                string reply = ServerReply;
                ctx.Response.StatusCode = reply == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(reply ?? "not found");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        });
        serve.IsBackground = true;
        serve.Start();
    }

    // A fresh install (no saved prefs), or a restart of the app over what was saved.
    public static GameManager Start(bool keepPrefs = false)
    {
        EngineHost.Reset();
        if (!keepPrefs)
        {
            PlayerPrefs.DeleteAll();
        }
        GameManager gm = GameScene.Build();
        Run(1f);
        return gm;
    }

    // The app goes to the background and is closed, then started again.
    public static GameManager Restart()
    {
        EngineHost.Pause(true);
        return Start(true);
    }

    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += Step)
        {
            EngineHost.Frame(Step);
        }
    }

    // A player can press only a button that shows.
    public static void Click(Button button)
    {
        Assert.True(button.gameObject.activeInHierarchy && button.enabled, button.name + " is not showing");
        button.onClick.Invoke();
        Run(0.5f);
    }

    public static GameManager StartGame(GameManager gm)
    {
        Click(gm.theUI.menuStartBtn);
        Run(2f);
        Assert.True(gm.tileGameIsActive);
        return gm;
    }

    public static Vector3 ToScreen(GameManager gm, Vector3 world)
    {
        return gm.gameCamera1.WorldToScreenPoint(world);
    }

    // Picks up the piece in the slot with the mouse, drags it so that it snaps at board cell (x, y)
    // (the cell under its centre; for an even size the cell left of or below the centre), and lets go.
    public static void DropPiece(GameManager gm, int slot, int x, int y)
    {
        TileManager tm = gm.tileManager;
        TilePlaceable piece = tm.placeables[slot];
        Vector3 grab = ToScreen(gm, piece.transform.position);
        Input.SetMouse(grab.x, grab.y, true);
        EngineHost.Frame(Step);
        Assert.True(tm.curDraggingPlaceable == piece, "piece " + slot + " was not picked up");

        TileSingle cell = tm.theTiles[x, y];
        float step = tm.theTiles[1, 0].transform.position.x - tm.theTiles[0, 0].transform.position.x;
        Vector3 target = cell.transform.position + new Vector3(piece.isEvenHoriz ? step / 2f : 0f, piece.isEvenVert ? step / 2f : 0f, 0f);
        Vector3 delta = ToScreen(gm, target) - ToScreen(gm, piece.transform.position);
        // The snap is worked out from where the piece was before the frame's move, so hold one more frame.
        for (int i = 1; i <= 6; i++)
        {
            float part = Mathf.Min(i, 5) / 5f;
            Input.SetMouse(grab.x + delta.x * part, grab.y + delta.y * part, true);
            EngineHost.Frame(Step);
        }
        Input.SetMouse(grab.x + delta.x, grab.y + delta.y, false);
        Run(3f);
    }

    // A player who has earned gems before (the menu offers the shop), after a restart with the store loaded.
    public static GameManager WithGems(int gems, GameManager gm = null)
    {
        gm = gm ?? Start();
        gm.diamondsCurrent = gems;
        gm.diamondsMaxEverEarned = gems;
        gm = Restart();
        Run(1.5f);
        return gm;
    }

    // A game after the tutorial, with its three pieces settled in their slots.
    public static GameManager LaterGame(GameManager gm)
    {
        gm.tileManager.isTutorialCompleted = true;
        StartGame(gm);
        Run(1.5f);
        return gm;
    }

    // The shop panel that shows the upgrade; there must be exactly one.
    public static UI_UpgradePanel Panel(GameManager gm, Upgrade upgrade)
    {
        return gm.theUI.upgradePanels.Single(p => p.gameObject.activeInHierarchy && p.myUpgrade == upgrade);
    }

    // Deals the shape into the slot, with a gem on its last tile if asked.
    public static TilePlaceable SetPiece(TileManager tm, int slot, PlaceableType.TYPE type, bool gemOnLastTile = false)
    {
        PlaceableType t = tm.GetPlaceableTypeFromEnum(type);
        tm.placeables[slot].ChangeToNewType(t, gemOnLastTile ? tm.GetNextAvailableDiamond() : null, t.myNumTiles - 1);
        return tm.placeables[slot];
    }

    // Fills board cell (x, y) as a placed ONE would.
    public static void Fill(TileManager tm, int x, int y)
    {
        tm.theTiles[x, y].FillWithColor(Color.white, PlaceableType.TYPE.ONE);
    }

    // What the stand-ins print while the action runs.
    public static string Printed(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return captured.ToString();
    }
}
