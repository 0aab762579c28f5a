// The host's part: loads level 0, runs the typed commands as frames and input, and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // Scenes must be registered first: LoadLevel(0) picks from the registered list, and since
        // no frame is running it builds the boot scene at once.
        Scenes.Register();
        Application.LoadLevel(0);
        // One frame runs before the first print so the boot scene's Start calls have run and the
        // first screen shows their result.
        Host.Step();
        Console.WriteLine(ScreenLine());
        string line;
        // The loop ends when a frame has carried out a quit, when input runs out, or when Run
        // returns false for the quit command.
        while (!Host.Stopped && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (!Run(line)) break;
            if (!Host.Stopped) Console.WriteLine(ScreenLine());
        }
        // Application.Quit takes effect only at the end of a frame, so one more Step is needed for
        // OnApplicationQuit to be sent and Stopped to be set.
        if (!Host.Stopped) { Application.Quit(); Host.Step(); }
        Console.WriteLine("quit");
    }

    static bool Run(string line)
    {
        // Text after the first space is the argument: "click Image Button(Start)" gives cmd
        // "click" and arg "Image Button(Start)"; with no space the argument is empty.
        int space = line.IndexOf(' ');
        string cmd = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        int n;
        switch (cmd)
        {
            case "frames":
                // A missing or non-numeric count means one frame; zero or a negative count runs
                // none.
                Host.Step(int.TryParse(arg, out n) ? n : 1);
                return true;
            case "tap":
                // Each tap is its own frame because Step clears the input at the frame's end; "tap
                // 3" gives three frames with the mouse down, fewer if one of them quits.
                for (int i = 0, count = int.TryParse(arg, out n) ? n : 1; i < count && !Host.Stopped; i++) { Host.SetInput(true); Host.Step(); }
                return true;
            case "click":
            case "press":
                // Find sees only active objects, so a button that is still hidden, such as the
                // revival button, gives the message instead.
                GameObject go = GameObject.Find(arg);
                if (go == null) { Console.WriteLine("no active object: " + arg); return true; }
                // A click is one OnClick and one frame; a press sends OnPress true and then false
                // in separate frames, so the game sees the button held for one frame.
                if (cmd == "click") { go.SendMessage("OnClick"); Host.Step(); }
                else { go.SendMessage("OnPress", true); Host.Step(); go.SendMessage("OnPress", false); Host.Step(); }
                return true;
            case "key":
                KeyCode key;
                // The name must match a KeyCode member in case, such as Space; anything else is
                // reported and no frame runs.
                if (!Enum.TryParse(arg, out key)) { Console.WriteLine("unknown key: " + arg); return true; }
                // The key is held for this one frame only, with the mouse up.
                Host.SetInput(false, key);
                Host.Step();
                return true;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + line + " (frames N, tap N, click NAME, press NAME, key KEYCODE, quit)");
                return true;
        }
    }

    /// <summary>The scene, its active buttons, each active label, the slider and the GUI text of the last frame.</summary>
    static string ScreenLine()
    {
        List<GameObject> live = Host.Objects.Where(o => o.activeInHierarchy).ToList();
        List<string> parts = new List<string>();
        // A scene shows when its root is live, meaning a top-level object named after any
        // registered scene but the first, boot: "[scene_play]" during play, "[-]" when there is
        // none.
        string scene = string.Join(",", live.Where(o => o.transform.parent == null && Host.SceneNames.Skip(1).Contains(o.name)).Select(o => o.name));
        parts.Add("[" + (scene.Length > 0 ? scene : "-") + "]");
        // Any active object with a ClickEventReceiver counts as a button, under the name that
        // click and press expect.
        List<string> buttons = live.Where(o => o.GetComponent<ClickEventReceiver>() != null).Select(o => o.name).ToList();
        if (buttons.Count > 0) parts.Add("buttons: " + string.Join(", ", buttons));
        foreach (GameObject o in live)
        {
            UILabel label = o.GetComponent<UILabel>();
            if (label != null) parts.Add(o.name + ": " + label.text);
            UISlider slider = o.GetComponent<UISlider>();
            // Invariant culture with two decimals, so 0.5 prints as 0.50 with a dot on every
            // locale.
            if (slider != null) parts.Add(o.name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
        }
        // GuiText holds only what OnGUI drew in the last Step.
        if (Host.GuiText.Count > 0) parts.Add("gui: " + string.Join(" ", Host.GuiText));
        return string.Join(" | ", parts);
    }
}
