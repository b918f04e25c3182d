/*
 * Runs the game from a text console. Main builds the scene with GameScene.Build, runs a short
 * settle period, then reads one line at a time, passes it to DoCommand and prints the resulting
 * screen. DoCommand turns commands into clicks, mouse and key state on Input, pause calls on
 * EngineHost, or extra frames. RunFrames paces EngineHost.Frame against the shared stopwatch. The
 * static isPaused flag is shared by Main, DoCommand and RunFrames and decides whether frames
 * advance the game at all. PrintScreen reads the enabled Text and Button components and, during a
 * tile game, the board and pieces reached through gm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The console host: builds the scene, runs frames at 60 per second in real time, reads one command
/// a line from standard input and prints what the screen shows after each command.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each frame advances the game by this fixed step (1/60 s, about 0.0167 s), and RunFrames also
    /// spaces frames this far apart in real time.
    /// </summary>
    private const float FrameTime = 1f / 60f;
    /// <summary>
    /// Settle period run after start-up and after each command. At 60 frames per second it comes to
    /// 0.2 / (1/60) = 12 frames.
    /// </summary>
    private const float SettleTime = 0.2f;

    /// <summary>
    /// Set once by Main from GameScene.Build before the first PrintScreen. PrintBoard reads the
    /// tile manager, the game camera and the UI through it.
    /// </summary>
    private static GameManager gm;
    /// <summary>
    /// Set by pause and cleared by resume. While it is true, RunFrames only lets real time pass and
    /// Main skips the settle frames after each command.
    /// </summary>
    private static bool isPaused;
    /// <summary>
    /// Last pointer position given by down or move. The up command takes no coordinates, so it
    /// releases at this stored spot.
    /// </summary>
    private static float mouseX;
    private static float mouseY;
    /// <summary>
    /// Real-time reference for the pacing in RunFrames. It starts when the class loads and is never
    /// reset; only differences between readings are used.
    /// </summary>
    private static readonly Stopwatch clock = Stopwatch.StartNew();

    public static void Main()
    {
        // The host stays on this machine: without a setting the game polls a server on 127.0.0.1.
        if (Environment.GetEnvironmentVariable("URL_SERVER_BASE") == null)
        {
            Environment.SetEnvironmentVariable("URL_SERVER_BASE", "http://127.0.0.1:8000/");
        }
        gm = GameScene.Build();
        // Lets the freshly activated scene run its first 12 frames before the first printout.
        RunFrames(SettleTime);
        PrintScreen("start");

        string line;
        // The loop ends when input runs out (ReadLine returns null) or when the game has asked to
        // quit.
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # run no frames and print nothing, so a command
            // script can carry its own comments.
            if (line == string.Empty || line.StartsWith("#"))
            {
                continue;
            }
            if (!DoCommand(line))
            {
                break;
            }
            // A paused game gets no settle frames, so the screen is printed exactly as it stands.
            if (!isPaused)
            {
                RunFrames(SettleTime);
            }
            PrintScreen(line);
        }

        // Going to the background is when the game saves, as on a phone.
        EngineHost.Pause(true);
    }

    // Runs one command; false ends the host.
    private static bool DoCommand(string line)
    {
        // The word list is never empty here, because Main drops blank lines first. The rest string
        // is everything after the command word, so a button name may contain spaces.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "click":
                Button button = FindButton(rest);
                if (button == null)
                {
                    Console.Out.WriteLine("no clickable button named [" + rest + "]");
                }
                else
                {
                    button.onClick.Invoke();
                }
                break;
            case "down":
            case "move":
                // The down and move commands do the same thing: both set the pointer with the
                // button held. words[1] and words[2] must be present and must parse as
                // invariant-culture floats.
                mouseX = ParseFloat(words[1]);
                mouseY = ParseFloat(words[2]);
                Input.SetMouse(mouseX, mouseY, true);
                break;
            case "up":
                Input.SetMouse(mouseX, mouseY, false);
                break;
            case "key":
                if (rest != "escape")
                {
                    Console.Out.WriteLine("only 'key escape' is known");
                    break;
                }
                // Escape is held for 2/60 s, which RunFrames rounds to exactly 2 frames, and is
                // then released.
                Input.SetKey(KeyCode.Escape, true);
                RunFrames(2 * FrameTime);
                Input.SetKey(KeyCode.Escape, false);
                break;
            case "wait":
                RunFrames(ParseFloat(rest));
                break;
            case "pause":
                // Pausing notifies the engine before the flag is set. Resume does the reverse: it
                // clears the flag first and then notifies the engine.
                EngineHost.Pause(true);
                isPaused = true;
                break;
            case "resume":
                isPaused = false;
                EngineHost.Pause(false);
                break;
            case "quit":
                // Returning false makes Main leave its loop and run the final background pause.
                return false;
            default:
                Console.Out.WriteLine("unknown command [" + line + "]: click NAME, down X Y, move X Y, up, key escape, wait SECONDS, pause, resume, quit");
                break;
        }
        return true;
    }

    // Frames at 60 per second in real time; while paused no frames run, time just passes.
    private static void RunFrames(float seconds)
    {
        // The duration is rounded to whole frames, with a minimum of one. For example, wait 1
        // gives 60 frames, and wait 0.005 (0.3 frames, rounding to 0) still gives 1.
        int numFrames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        double start = clock.Elapsed.TotalSeconds;
        for (int i = 0; i < numFrames && !Application.isQuitRequested; i++)
        {
            // Frame i is due at start + i/60 s. If earlier frames ran late, wait is negative and
            // the frame runs at once, so lost time is caught up instead of pushing every later
            // frame back.
            double wait = start + i * FrameTime - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            // While paused, the loop still sleeps through the schedule but never advances the
            // game.
            if (!isPaused)
            {
                EngineHost.Frame(FrameTime);
            }
        }
    }

    /// <summary>
    /// Returns the first enabled button whose GameObject name matches exactly. Null means no match;
    /// DoCommand reports that case rather than clicking.
    /// </summary>
    private static Button FindButton(string name)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (button.enabled && button.name == name)
            {
                return button;
            }
        }
        return null;
    }

    private static float ParseFloat(string text)
    {
        // Invariant culture makes "0.5" parse the same way whatever the machine's locale is.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private static string Px(Vector3 screen)
    {
        // Rounds each coordinate to the nearest pixel and drops z. For example, (12.6, 3.4, 9)
        // prints as "(13,3)".
        return "(" + (int)Math.Round(screen.x) + "," + (int)Math.Round(screen.y) + ")";
    }

    private static void PrintScreen(string command)
    {
        // Game time is printed to one decimal. It stays still while paused, because no frames run.
        Console.Out.WriteLine("== " + command + "   [game time " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s]");

        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (text.enabled && !string.IsNullOrEmpty(text.text))
            {
                // Multi-line texts are kept on one output line, with each newline shown as " / ".
                Console.Out.WriteLine("text " + text.name + ": " + text.text.Trim().Replace("\n", " / "));
            }
        }

        List<string> names = new List<string>();
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            // Several buttons can share a name, so each name is listed once. The click command
            // still reaches only the first match.
            if (button.enabled && !names.Contains(button.name))
            {
                names.Add(button.name);
            }
        }
        Console.Out.WriteLine("buttons: " + string.Join(", ", names));

        PrintBoard();
    }

    // The board (row 7 on top), then the pieces; screen pixels have their origin at the bottom left.
    private static void PrintBoard()
    {
        TileManager tm = gm.tileManager;
        // Nothing is drawn before the tiles exist or while no tile game is running.
        if (tm.theTiles[0, 0] == null || !gm.tileGameIsActive)
        {
            return;
        }

        Console.Out.WriteLine("board ('#' filled, '.' empty, '*' gem, ' ' not in play):");
        for (int y = TileManager.NUM_ROWSCOLS - 1; y >= 0; y--)
        {
            string row = "  " + y + " ";
            for (int x = 0; x < TileManager.NUM_ROWSCOLS; x++)
            {
                TileSingle tile = tm.theTiles[x, y];
                // The checks run in order: a tile with a disabled sprite prints as a space, even
                // if it holds a gem; otherwise a gem prints '*', a filled tile '#', and an empty
                // one '.'.
                row += !tile.mySprite.enabled ? ' ' : tile.myDiamond != null ? '*' : tile.isFilled ? '#' : '.';
            }
            Console.Out.WriteLine(row);
        }
        Console.Out.WriteLine("    01234567");

        Camera cam = gm.gameCamera1;
        Vector3 cell00 = cam.WorldToScreenPoint(tm.theTiles[0, 0].posDesired);
        // Screen distance between two neighbouring cells, measured from cells (0,0) and (1,0). It
        // assumes equal spacing along both axes.
        float step = cam.WorldToScreenPoint(tm.theTiles[1, 0].posDesired).x - cell00.x;
        // Screen pixels per world unit along x. It converts the world-unit lift below into pixels.
        float pixelsPerUnit = cam.WorldToScreenPoint(Vector3.right).x - cam.WorldToScreenPoint(Vector3.zero).x;
        Console.Out.WriteLine("cell (0,0) at screen " + Px(cell00) + ", cell (x,y) at + (x,y) * " + (int)Math.Round(step) + " px");

        for (int i = 0; i < tm.placeables.Count; i++)
        {
            TilePlaceable piece = tm.placeables[i];
            string info = "piece " + (i + 1) + ": ";
            if (piece.isHidden)
            {
                info += "-";
            }
            else if (piece.isBeingDragged)
            {
                info += piece.myType.myType + " held, centre at " + Px(cam.WorldToScreenPoint(piece.transform.position));
                // The tile manager uses -1 in either coordinate to mean there is no legal cell to
                // report.
                if (tm.dragLastLegalSnapX != -1 && tm.dragLastLegalSnapY != -1)
                {
                    info += ", fits at cell (" + tm.dragLastLegalSnapX + "," + tm.dragLastLegalSnapY + ")";
                }
            }
            else
            {
                // A picked-up piece is centred this far above the mouse.
                float lift = (tm.dragYOffset + (piece.numVertTiles - 1) * 0.5f) * pixelsPerUnit;
                // Uses posTargetUnselected rather than the transform position, so a piece still
                // animating prints its target. For a 3-tile-tall piece, the height term in lift
                // adds (3 - 1) * 0.5 = 1 unit.
                info += piece.myType.myType + " at " + Px(cam.WorldToScreenPoint(piece.posTargetUnselected)) + ", held " + (int)Math.Round(lift) + " px above the mouse";
                if (piece.myAttachedDiamond != null)
                {
                    info += ", gem on tile " + piece.myAttachedDiamondIndex;
                }
                // A positive value in either countdown marks the piece as still arriving.
                if (piece.animCountdownDelay > 0f || piece.animCountdownTime > 0f)
                {
                    info += " (arriving)";
                }
            }
            Console.Out.WriteLine(info);
        }

        if (tm.tutorialHand.enabled)
        {
            Console.Out.WriteLine("tutorial hand at " + Px(cam.WorldToScreenPoint(tm.tutorialHand.transform.position)));
        }
        if (gm.theUI.blockDestroyActive)
        {
            Console.Out.WriteLine("zap mode: tap a filled tile");
        }
    }
}
