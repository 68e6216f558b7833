/*
 * Stands in for Unity's player, the host's part: sets the data folder and a 1920x1080 screen, calls
 * the game's [RuntimeInitializeOnLoadMethod] methods as Unity does on load, then runs frames of
 * 1/60 s and reads one command a line from standard input until `quit` or the end of input, which
 * quits through Application.Quit. Nothing is drawn; `screen` prints the texts and controls that
 * the UI shows, and the commands click, type, slide, press keys and move the mouse.
 *   dotnet run --project stubs/Player -- [--data DIR]
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    const float FrameSeconds = 1f / 60f;
    const string Commands = "frames N | wait S | screen | click N|TEXT | type N TEXT | slide N VALUE | key NAME | hold NAME | release NAME | point X Y [down|up|move|drag|scroll D] | log | quit";
    static readonly List<string> logged = new List<string>();
    static readonly List<Selectable> shown = new List<Selectable>();
    static readonly List<string> labels = new List<string>();
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        string data = "player-data";
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--data") data = args[i + 1];
        EngineHost.SetPersistentDataPath(Path.GetFullPath(data));
        EngineHost.SetScreen(1920, 1080);
        Application.logMessageReceived += (text, stack, type) => logged.Add(type + ": " + text);
        EngineHost.Boot(Assembly.Load("DorteRel"));
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            try { Run(line); }
            catch (IndexOutOfRangeException) { Console.WriteLine("? " + Commands); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { Console.WriteLine("? " + e.Message); }
            catch (Exception e) { Debug.LogException(e); }
        }
        if (!EngineHost.QuitRequested) EngineHost.Quit();
        return 0;
    }

    static void Frames(int count) { for (int i = 0; i < count && !EngineHost.QuitRequested; i++) EngineHost.RunFrame(FrameSeconds); }
    static float Number(string text) { return float.Parse(text, Invariant); }
    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    static void Run(string line)
    {
        string[] part = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = part.Length > 1 ? line.Substring(line.IndexOf(' ')).Trim() : "";
        switch (part[0])
        {
            case "frames": Frames(int.Parse(part[1], Invariant)); break;
            case "wait": Frames(Mathf.RoundToInt(Number(part[1]) / FrameSeconds)); break;
            case "screen": Screen(); break;
            case "click": Click(Find(rest)); break;
            case "type": Type(Find(part[1]) as InputField, part.Length > 2 ? rest.Substring(part[1].Length).Trim() : ""); break;
            case "slide": Slide(Find(part[1]) as Slider, Number(part[2])); break;
            case "key": EngineHost.KeyDown(Key(part[1])); Frames(1); EngineHost.KeyUp(Key(part[1])); Frames(1); break;
            case "hold": EngineHost.KeyDown(Key(part[1])); Frames(1); break;
            case "release": EngineHost.KeyUp(Key(part[1])); Frames(1); break;
            case "point": Point(new Vector2(Number(part[1]), Number(part[2])), part.Length > 3 ? part[3] : "move", part.Length > 4 ? Number(part[4]) : 1); break;
            case "log": foreach (string entry in logged) Console.WriteLine(entry); logged.Clear(); break;
            case "quit": EngineHost.Quit(); if (!EngineHost.QuitRequested) Console.WriteLine("(the game kept running)"); break;
            default: Console.WriteLine("? " + Commands); break;
        }
    }

    // Shown when active, enabled, under enabled canvases and inside every Mask/RectMask2D above it:
    // a control with its centre inside (where a click lands), a text with any part inside, as the
    // top of a long scrolled report shows.
    static bool Visible(Behaviour item)
    {
        if (!item.isActiveAndEnabled) return false;
        RectTransform rect = item.transform as RectTransform;
        if (rect == null) return false;
        bool part = item is Text;
        Vector3 low = rect.TransformPoint(part ? rect.rect.min : rect.rect.center), high = rect.TransformPoint(part ? rect.rect.max : rect.rect.center);
        for (Transform t = rect; t != null; t = t.parent)
        {
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return false;
            if (t == rect || !(t is RectTransform area)) continue;
            Mask mask = t.GetComponent<Mask>();
            RectMask2D clip = t.GetComponent<RectMask2D>();
            if (!(mask != null && mask.isActiveAndEnabled || clip != null && clip.isActiveAndEnabled)) continue;
            Vector3 a = area.InverseTransformPoint(low), b = area.InverseTransformPoint(high); Rect r = area.rect;
            if (Math.Max(a.x, b.x) < r.xMin || Math.Min(a.x, b.x) > r.xMax || Math.Max(a.y, b.y) < r.yMin || Math.Min(a.y, b.y) > r.yMax) return false;
        }
        return true;
    }

    static string Label(Selectable control)
    {
        InputField field = control as InputField;
        if (field != null && field.placeholder is Text hint) return hint.text;
        foreach (Text text in control.GetComponentsInChildren<Text>())
            if (text.isActiveAndEnabled && text != (field != null ? field.textComponent : null) && text.text.Length > 0) return text.text;
        return "";
    }

    static string Value(Selectable control)
    {
        if (control is Slider slider) return " " + slider.value.ToString("0.###", Invariant) + " of " + slider.minValue.ToString("0.###", Invariant) + ".." + slider.maxValue.ToString("0.###", Invariant);
        if (control is Scrollbar bar) return " " + bar.value.ToString("0.###", Invariant);
        if (control is InputField field) return " = \"" + field.text + "\"";
        return "";
    }

    static string OneLine(string text) { return text.Replace("\r", "").Replace("\n", " / "); }

    /// <summary>Texts and numbered controls in hierarchy order; a control's own texts go on its line.</summary>
    static void Screen()
    {
        shown.Clear();
        labels.Clear();
        var inside = new HashSet<Text>();
        int printed = 0;
        var order = new List<Transform>();
        foreach (GameObject root in EngineHost.Roots()) order.AddRange(root.GetComponentsInChildren<Transform>());
        foreach (Transform t in order)
        {
            Selectable control = t.GetComponent<Selectable>();
            if (control != null && Visible(control) && (control is Button || control is Slider || control is Scrollbar || control is InputField))
            {
                foreach (Text text in control.GetComponentsInChildren<Text>()) inside.Add(text);
                string caption = Label(control);
                shown.Add(control);
                labels.Add(caption);
                printed++;
                Console.WriteLine("[" + shown.Count + "] " + control.GetType().Name + " \"" + OneLine(caption) + "\"" + Value(control) + (control.IsInteractable() ? "" : " (not interactable)"));
            }
            Text label = t.GetComponent<Text>();
            if (label != null && !inside.Contains(label) && label.text.Length > 0 && Visible(label)) { printed++; Console.WriteLine("  " + OneLine(label.text)); }
        }
        if (printed == 0) Console.WriteLine("(nothing on screen)");
    }

    // A number from the last screen, or the first shown control whose label holds the text.
    static Selectable Find(string which)
    {
        if (shown.Count == 0) { var quiet = Console.Out; Console.SetOut(TextWriter.Null); Screen(); Console.SetOut(quiet); }
        int number;
        if (int.TryParse(which, NumberStyles.Integer, Invariant, out number))
        {
            if (number < 1 || number > shown.Count) throw new ArgumentException("no control " + which);
            if (shown[number - 1] == null) throw new ArgumentException("control " + which + " is gone; print the screen again");
            return shown[number - 1];
        }
        for (int i = 0; i < shown.Count; i++) if (labels[i].IndexOf(which, StringComparison.OrdinalIgnoreCase) >= 0) return shown[i];
        throw new ArgumentException("no control labelled " + which);
    }

    static Vector2 Center(RectTransform rect) { return rect.TransformPoint(rect.rect.center); }

    /// <summary>Mouse to the control's centre, press and release, a frame each: the EventSystem sends enter, down, up and click.</summary>
    static void Click(Selectable control)
    {
        if (control == null) return;
        Vector2 at = Center((RectTransform)control.transform);
        EngineHost.SetMousePosition(at); Frames(1);
        EngineHost.MouseButton(0, true); Frames(1);
        EngineHost.MouseButton(0, false); Frames(1);
    }

    static void Type(InputField field, string text)
    {
        if (field == null) throw new ArgumentException("not an input field");
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(field.gameObject);
        field.text = text;
        field.DeactivateInputField();
        Frames(1);
    }

    /// <summary>Presses where the value lies on the slider's track, sets the exact value and releases, as a drag would.</summary>
    static void Slide(Slider slider, float value)
    {
        if (slider == null) throw new ArgumentException("not a slider");
        RectTransform track = (slider.handleRect != null ? slider.handleRect.parent : slider.fillRect != null ? slider.fillRect.parent : slider.transform) as RectTransform;
        Vector3[] corners = new Vector3[4];
        track.GetWorldCorners(corners);
        float n = Mathf.InverseLerp(slider.minValue, slider.maxValue, value);
        Vector2 at = new Vector2(Mathf.Lerp(corners[0].x, corners[2].x, n), (corners[0].y + corners[2].y) * .5f);
        EngineHost.SetMousePosition(at);
        var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = at, pressPosition = at };
        ExecuteEvents.Execute(slider.gameObject, pointer, ExecuteEvents.pointerDownHandler);
        slider.value = value;
        ExecuteEvents.Execute(slider.gameObject, pointer, ExecuteEvents.pointerUpHandler);
        Frames(1);
    }

    /// <summary>Moves the mouse and presses, releases, drags with the left button held, or scrolls; the EventSystem delivers it in the next frame.</summary>
    static void Point(Vector2 at, string action, float amount)
    {
        EngineHost.SetMousePosition(at);
        switch (action)
        {
            case "down": EngineHost.MouseButton(0, true); break;
            case "up": EngineHost.MouseButton(0, false); break;
            case "drag": if (!Input.GetMouseButton(0)) { EngineHost.MouseButton(0, true); Frames(1); } break;
            case "scroll": EngineHost.Scroll(new Vector2(0, amount)); break;
            case "move": break;
            default: throw new ArgumentException(action);
        }
        Frames(1);
    }
}
