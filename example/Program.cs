/*
 * Parses the command line, loads the first scene and then drives the engine one frame at a time. A
 * background thread copies standard input into a blocking queue. Main either paces frames to real
 * time against a stopwatch, taking queued lines only when no wait is pending, or in --fast mode
 * hands each line to Run, which runs exactly the frames the action asks for. Apply splits a line
 * into a verb and a rest, then dispatches to helpers that find active UI components by object name
 * or child label. An IMGUI press spans several frames, with Gui, Aim and GuiCheck sharing
 * guiLabel, guiAt and guiTries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The engine's part at run time: loads the first scene, runs the frames and applies one user action
// a line from standard input (see README).
public static class Program
{
    /// <summary>
    /// Filled by the reader thread and drained by the main loop. The reader always appends "quit"
    /// when input ends, so a blocking Take in --fast mode receives a quit once input closes.
    /// </summary>
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    /// <summary>
    /// True when input is redirected; each applied line is then echoed with a "&gt; " prefix, so a
    /// transcript shows which output follows which action.
    /// </summary>
    static bool echo;
    /// <summary>
    /// Non-null while an IMGUI press is pending; both the real-time loop and Run keep calling
    /// GuiCheck every frame until it is cleared.
    /// </summary>
    static string guiLabel;
    /// <summary>
    /// Re-aims made for the pending IMGUI press; GuiCheck gives up when this reaches 5.
    /// </summary>
    static int guiTries;
    /// <summary>
    /// Pointer position of the pending press, in bottom-up screen coordinates.
    /// </summary>
    static Vector2 guiAt;

    public static int Main(string[] args)
    {
        bool fast = false;
        string first = "Menu";
        for (int i = 0; i < args.Length; i++)
        {
            // An unknown argument, or --prefs or --scene with no value after it, falls through to
            // the usage message and exit code 2.
            if (args[i] == "--fast") fast = true;
            else if (args[i] == "--prefs" && i + 1 < args.Length) PlayerPrefs.FilePath = args[++i];
            else if (args[i] == "--scene" && i + 1 < args.Length) first = args[++i];
            else
            {
                Console.Error.WriteLine("usage: Example [--fast] [--prefs FILE] [--scene NAME]");
                return 2;
            }
        }
        // Invariant culture on this thread and on threads created later, so int.Parse, uint.Parse
        // and the number formatting in Show behave the same on every machine locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        echo = Console.IsInputRedirected;
        // Scenes must be registered before LoadScene can name one; one frame then runs so the
        // first scene exists before any input is read.
        Scenes.Register();
        SceneManager.LoadScene(first);
        Engine.Frame();
        // Marked background so a reader still blocked in ReadLine does not keep the process alive
        // after the loop ends.
        new Thread(() =>
        {
            string l;
            while ((l = Console.ReadLine()) != null) lines.Add(l);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        long tick = 0;
        int waiting = 0;
        while (!Engine.QuitRequested)
        {
            // In --fast mode nothing is paced: each line blocks until it arrives, and Run performs
            // all of that line's frames before the next one is taken.
            if (fast)
            {
                if (!Run(lines.Take())) break;
                continue;
            }
            // An action returning n > 0 spends this pass's frame plus n - 1 more passes during
            // which no input is read. For example, "wait 3" sets waiting to 2, so three frames
            // pass before the next line. Lines returning 0 (comments, show, unknown verbs,
            // failures) spend no frame, so the inner loop keeps taking lines.
            int frames = 1;
            if (waiting > 0) waiting--;
            else
            {
                string l;
                while (lines.TryTake(out l))
                {
                    int n = Apply(l);
                    if (n < 0) { frames = -1; break; }
                    if (n > 0) { waiting = n - 1; break; }
                }
            }
            if (frames < 0) break;
            Engine.Frame();
            // An IMGUI press is checked right after the frame that laid the buttons out again.
            if (guiLabel != null) GuiCheck();
            tick++;
            // Frame k is due at k * FixedStep seconds after start. If FixedStep were 0.02, tick 50
            // would be due at 1000 ms; with 940 ms elapsed the loop sleeps 60 ms. A late frame
            // does not sleep, and no frames are skipped to catch up.
            long due = (long)(tick * Engine.FixedStep * 1000) - clock.ElapsedMilliseconds;
            if (due > 0) Thread.Sleep((int)due);
        }
        // Reached either through the engine's quit request or through a quit action.
        Engine.Quit();
        return 0;
    }

    // Applies one action and runs its frames, as --fast does; false once it asks to quit.
    public static bool Run(string line)
    {
        // With a quit (-1) no frame runs unless an IMGUI press is still pending. Frames continue
        // past the count while guiLabel is set, so in --fast mode each gui action is settled
        // before the next line is read.
        int frames = Apply(line);
        for (int i = 0; (i < frames || guiLabel != null) && !Engine.QuitRequested; i++)
        {
            Engine.Frame();
            if (guiLabel != null) GuiCheck();
        }
        return frames >= 0;
    }

    // Applies one line; returns the frames to run after it (0 for none, -1 to quit).
    static int Apply(string line)
    {
        // Blank lines and lines starting with # are skipped before echoing and cost no frame.
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return 0;
        if (echo) Console.WriteLine("> " + line);
        int sp = line.IndexOf(' ');
        // The verb is the text before the first space; the rest is everything after it, trimmed.
        string verb = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        try
        {
            switch (verb)
            {
                case "quit": return -1;
                case "show": Show(); return 0;
                // Negative counts are clamped to 0. A count that is not a number throws
                // FormatException, which the catch below reports.
                case "wait": return Math.Max(0, int.Parse(rest));
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                case "set": Set(rest); break;
                // Split takes the last word as the value, so an axis name may contain spaces. The
                // same value goes to both ETCInput and Input.
                case "axis": { var (n, v) = Split(rest); ETCInput.SetAxis(n, F(v)); Input.SetAxis(n, F(v)); break; }
                case "hold": ETCInput.SetButton(rest, true); Input.SetButton(rest, true); break;
                case "release": ETCInput.SetButton(rest, false); Input.SetButton(rest, false); break;
                // The key name is matched against KeyCode ignoring case.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                case "touch": Touch(rest).onDown.Invoke(); break;
                case "untouch": Touch(rest).onUp.Invoke(); break;
                case "gui": Gui(rest); break;
                case "scene": SceneManager.LoadScene(rest); break;
                case "match": Match(rest); break;
                // Lists up to 100 matches filtered by the given name, then destroys only those
                // whose name equals it exactly.
                case "nomatch": Service().ListMatches(0, 100, rest, r => { foreach (var m in r.matches) if (m.name == rest) Service().DestroyMatch(m.networkId, null); }); break;
                default: Console.WriteLine("? unknown action: " + verb); return 0;
            }
        }
        catch (Exception e)
        {
            // Listeners wired by Scenes.Relay call handlers through reflection, which wraps their
            // exceptions. Unwrapping reports the handler's own exception.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Lookup failures print just their message; any other exception also names its type. A
            // failed action returns 0 and so spends no frame.
            Console.WriteLine("? " + line + ": " + (e is TargetNotFound ? e.Message : e.GetType().Name + ": " + e.Message));
            return 0;
        }
        // A successful action spends one frame so it can take effect.
        return 1;
    }

    /// <summary>
    /// Marks errors whose message alone is enough for the user, unlike other exceptions.
    /// </summary>
    class TargetNotFound : Exception { public TargetNotFound(string m) : base(m) { } }

    /// <summary>
    /// Invariant parsing, so "0.5" means one half whatever the thread culture.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static (string, string) Split(string s)
    {
        // Splits at the last space, so "Cam Sens 2.5" gives ("Cam Sens", "2.5"). Input with no
        // space throws.
        int i = s.LastIndexOf(' ');
        if (i < 0) throw new TargetNotFound("needs NAME VALUE");
        return (s.Substring(0, i).Trim(), s.Substring(i + 1));
    }

    static string Label(Component c)
    {
        // Null when the component has no Text of its own or in its children, so such objects never
        // match a label lookup.
        Text t = c.GetComponentInChildren<Text>();
        return t != null ? t.text : null;
    }

    static List<T> Active<T>() where T : Component
    {
        // The null check drops destroyed components; objects in an inactive hierarchy are left
        // out, so hidden panels cannot be clicked or listed.
        return Object.FindObjectsOfType<T>().Where(c => c != null && c.gameObject.activeInHierarchy).ToList();
    }

    // NAME is an object's name or a button's label, optionally followed by an index among equal names.
    static T Find<T>(string key) where T : Component
    {
        // An exact object name wins over a label. Only if neither matches is a trailing number
        // read as an index among equal names: "Label 1" picks the second match in the order Active
        // returns. An out-of-range index gives null.
        List<T> all = Active<T>();
        T hit = all.FirstOrDefault(c => c.gameObject.name == key) ?? all.FirstOrDefault(c => Label(c) == key);
        if (hit != null) return hit;
        int i = key.LastIndexOf(' ');
        int n;
        if (i > 0 && int.TryParse(key.Substring(i + 1), out n))
        {
            string k = key.Substring(0, i);
            List<T> m = all.Where(c => c.gameObject.name == k || Label(c) == k).ToList();
            if (n >= 0 && n < m.Count) return m[n];
        }
        return null;
    }

    static void Click(string name)
    {
        Button b = Find<Button>(name);
        if (b != null)
        {
            // A non-interactable button prints a note but does not throw, so the action still
            // spends its frame.
            if (!b.Press()) Console.WriteLine("? " + name + " is not interactable");
            return;
        }
        Toggle t = Find<Toggle>(name);
        if (t == null) throw new TargetNotFound("no active button or toggle " + name);
        // A toggle reached through click is flipped rather than set.
        t.isOn = !t.isOn;
    }

    static void Type(string rest)
    {
        int i = rest.IndexOf(' ');
        // The name ends at the first space; the rest, spaces included, is the text. With no text
        // the field is cleared.
        string name = i < 0 ? rest : rest.Substring(0, i), text = i < 0 ? "" : rest.Substring(i + 1);
        InputField f = Find<InputField>(name);
        if (f == null) throw new TargetNotFound("no active field " + name);
        f.text = text;
        // onEndEdit is fired with the same text, as a finished edit would be.
        f.onEndEdit.Invoke(text);
    }

    static void Set(string rest)
    {
        var (name, v) = Split(rest);
        Slider s = Find<Slider>(name);
        // A slider takes the value as a float; otherwise a toggle is looked for.
        if (s != null) { s.value = F(v); return; }
        Toggle t = Find<Toggle>(name);
        if (t == null) throw new TargetNotFound("no active slider or toggle " + name);
        // Only "on", "true" and "1" turn the toggle on; any other word turns it off.
        t.isOn = v == "on" || v == "true" || v == "1";
    }

    static TouchArea Touch(string name)
    {
        TouchArea a = Find<TouchArea>(name);
        if (a == null) throw new TargetNotFound("no active touch area " + name);
        return a;
    }

    // Presses the IMGUI button at its last drawn place; IMGUI lays out anew each frame, so a press
    // that the next frame's layout moved away from is aimed again (up to 5 times).
    static void Gui(string label)
    {
        // The label must be among the buttons drawn in the last frame. guiLabel is set only after
        // a successful aim, and the try count restarts.
        if (!Aim(label)) throw new TargetNotFound("no IMGUI button " + label);
        guiLabel = label;
        guiTries = 0;
    }

    static bool Aim(string label)
    {
        // With several buttons of the same label, the first one drawn is aimed at.
        var bs = GUI.LastButtons.Where(b => b.label == label).ToList();
        if (bs.Count == 0) return false;
        Rect r = bs[0].rect;
        // Releases the pointer at its previous position before pressing at the new one.
        Input.SetPointer(guiAt, false);
        // IMGUI rects run top-down, the pointer bottom-up.
        guiAt = new Vector2(r.x + r.width / 2, Screen.height - (r.y + r.height / 2));
        // For example, a rect at y 100 with height 40 on a 600-pixel screen puts the pointer at y
        // 600 - 120 = 480.
        Input.SetPointer(guiAt, true);
        return true;
    }

    static void GuiCheck()
    {
        // Converts the pointer back to top-down coordinates, as the rects are stored.
        var p = new Vector2(guiAt.x, Screen.height - guiAt.y);
        // Checks run in order: still on the button ends the press; otherwise the try count rises,
        // and 5 tries end it; otherwise it re-aims, and a label that no longer exists ends it.
        // Every ending releases the pointer, which completes the click.
        if (GUI.LastButtons.Any(b => b.label == guiLabel && b.rect.Contains(p)) || ++guiTries >= 5 || !Aim(guiLabel))
        {
            if (guiTries >= 5) Console.WriteLine("? gui " + guiLabel + ": missed");
            Input.SetPointer(guiAt, false);
            guiLabel = null;
        }
    }

    // The matchmaking service as other players fill it: a match hosted at 127.0.0.1:7777.
    static NetworkMatch service;
    static NetworkMatch Service()
    {
        // Created once and kept across scene loads, so match and nomatch always talk to the same
        // component.
        if (service == null)
        {
            GameObject g = new GameObject("MatchService");
            Object.DontDestroyOnLoad(g);
            service = g.AddComponent<NetworkMatch>();
        }
        return service;
    }

    static void Match(string rest)
    {
        // With a space, the last word is the size, so "My Game 4" names "My Game" for 4 players.
        // Without a space the size is 6. A last word that is not a number makes uint.Parse throw.
        var (name, size) = rest.Contains(' ') ? Split(rest) : (rest, "6");
        Service().CreateMatch(name, uint.Parse(size), true, "", null);
    }

    /// <summary>
    /// Strips leading and trailing newlines and joins inner lines, so "A\nB\n" prints as "A | B"
    /// and each item stays on one line.
    /// </summary>
    static string One(string s) { return s == null ? "" : s.Trim('\n').Replace("\n", " | "); }

    static void Show()
    {
        Console.WriteLine("--- screen (frame " + Time.frameCount + ", scene " + SceneManager.GetActiveScene().name + ")");
        foreach (Text t in Active<Text>())
            if (t.enabled && t.GetComponentInParent<Button>() == null && !string.IsNullOrEmpty(t.text))
                Console.WriteLine("text " + t.gameObject.name + ": " + One(t.text));
        foreach (Button b in Active<Button>())
        {
            Text l = b.GetComponentInChildren<Text>();
            // "(off)" marks a non-interactable button; "(hidden)" marks a disabled label.
            Console.WriteLine("button " + b.gameObject.name + " \"" + One(Label(b)) + "\"" + (b.interactable ? "" : " (off)") + (l != null && !l.enabled ? " (hidden)" : ""));
        }
        foreach (Toggle t in Active<Toggle>()) Console.WriteLine("toggle " + t.gameObject.name + " " + (t.isOn ? "on" : "off"));
        foreach (Slider s in Active<Slider>()) Console.WriteLine("slider " + s.gameObject.name + " " + s.value);
        foreach (InputField f in Active<InputField>()) Console.WriteLine("field " + f.gameObject.name + " \"" + f.text + "\"");
        foreach (Image i in Active<Image>())
        {
            // An image is listed only when it has a sprite, a partial fill, transparency or is
            // disabled; images on buttons are skipped.
            if (i.GetComponent<Button>() != null) continue;
            string s = (i.sprite != null ? " sprite=" + i.sprite.name : "") + (i.fillAmount < 1 ? " fill=" + i.fillAmount.ToString("0.##") : "")
                + (i.color.a < 1 ? " alpha=" + i.color.a.ToString("0.##") : "") + (i.enabled ? "" : " (hidden)");
            if (s.Length > 0) Console.WriteLine("image " + i.gameObject.name + s);
        }
        Camera cam = Camera.main;
        if (cam != null) Console.WriteLine("camera at " + cam.transform.position + " looking " + cam.transform.forward);
        // IMGUI positions are printed top-down, as drawn.
        foreach (var b in GUI.LastButtons) Console.WriteLine("gui \"" + b.label + "\" at " + b.rect.x + "," + b.rect.y);
        foreach (var t in GUI.LastTextures) Console.WriteLine("texture " + t.name + " at " + (int)t.rect.x + "," + (int)t.rect.y);
        Console.WriteLine("---");
    }
}
