// Plays the engine's part: builds an example scene with the project's
// classes, then turns typed commands into input and steps frames through the stand-in engine.
using System;
using System.Collections.Generic;
using DALDARIO.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// One Engine.Step is 1/30 second, so "wait 1" runs about 30 frames and a click takes two.
    /// </summary>
    const float FrameTime = 1f / 30f;
    const string Help = "commands: click X Y | drag X1 Y1 X2 Y2 | tap X Y | esc | wait SECONDS | show";
    /// <summary>
    /// Set by Application.quitting; it ends the command loop and makes Frame do nothing.
    /// </summary>
    static bool s_quit;
    static Transform s_root;

    static int Main()
    {
        BuildScene();
        Application.quitting += () => s_quit = true;
        string line;
        while (!s_quit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var n = new List<float>();
            for (int i = 1; i < words.Length; i++) if (float.TryParse(words[i], out float value)) n.Add(value);
            // A command matches only if every word after the first parses as a float; otherwise
            // the tuple is ("", 0) and the help is printed. "click 5 x" gives n.Count 1 against
            // two words, so it prints the help, as an empty line does.
            switch (words.Length > 0 && n.Count == words.Length - 1 ? (words[0], n.Count) : ("", 0))
            {
                // Press and release at the same point, a distance of 0, which ClickInteractor
                // counts as a click.
                case ("click", 2): Click(new Vector2(n[0], n[1]), new Vector2(n[0], n[1])); break;
                // If the two points are more than clickDragThreshold pixels apart (15 by default),
                // ClickInteractor raises nothing.
                case ("drag", 4): Click(new Vector2(n[0], n[1]), new Vector2(n[2], n[3])); break;
                case ("tap", 2):
                    // Began and Ended go in separate frames because Input clears its touches after
                    // each step.
                    Input.AddTouch(0, new Vector2(n[0], n[1]), TouchPhase.Began);
                    Frame();
                    Input.AddTouch(0, new Vector2(n[0], n[1]), TouchPhase.Ended);
                    Frame();
                    break;
                case ("esc", 0):
                    Input.PressKey(KeyCode.Escape);
                    Frame();
                    break;
                case ("wait", 1):
                    // s_quit is tested here because after a quit Frame no longer steps, Time.time
                    // stays put, and end would never be reached.
                    for (float end = Time.time + n[0]; !s_quit && Time.time < end;) Frame();
                    break;
                case ("show", 0): Show(); break;
                default: Console.WriteLine(Help); break;
            }
        }
        if (s_quit) Console.WriteLine("The game quit.");
        return 0;
    }

    static void Frame()
    {
        if (!s_quit) Engine.Step(FrameTime);
    }

    static void Click(Vector2 press, Vector2 release)
    {
        Input.PressMouse(press);
        Frame();
        Input.ReleaseMouse(release);
        Frame();
    }

    static void Show()
    {
        Console.WriteLine($"Screen {Screen.width} x {Screen.height} {Screen.orientation}, camera rect {Camera.main?.rect}");
        Print(s_root, 0);
    }

    static void Print(Transform t, int depth)
    {
        // Inactive objects are skipped with all their children, such as a closed panel or hidden
        // messages.
        if (!t.gameObject.activeInHierarchy) return;
        Console.WriteLine(new string(' ', 2 * depth) + t.name);
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
    }

    static GameObject Make(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, y, z);
        return go;
    }

    static GameObject Target(string name, float x, float y)
    {
        var go = Make(name, s_root, x, y);
        go.AddComponent<BoxCollider>();
        return go;
    }

    static GameObject Panel(string name, Rect rect, Transform parent = null)
    {
        var go = Make(name, parent ?? s_root);
        // The rect is in screen pixels from the bottom left; EventSystem counts a pointer inside
        // it as over the UI.
        go.AddComponent<RectTransform>().rect = rect;
        return go;
    }

    static void BuildScene()
    {
        var scene = new GameObject("Scene");
        // Built inactive so that Awake and OnEnable wait until every field is set, as at a scene
        // load; the binders' bindings, for one, are filled in after AddComponent.
        scene.SetActive(false);
        s_root = scene.transform;

        var camera = Make("Main Camera", s_root, 0f, 0f, -10f);
        // On a 1920-pixel-high full viewport this gives 2 × 9.6 / 1920 = 0.01 units a pixel.
        camera.AddComponent<Camera>().orthographicSize = 9.6f;
        camera.AddComponent<PortraitAndTopHalfSetup>();
        camera.AddComponent<ClickInteractor>();

        // On a 1080 × 1920 screen with a full viewport, world (−2, 5) is screen (340, 1460) and
        // Sign is at (740, 1460).
        var phone = Target("Phone", -2f, 5f);
        var sign = Target("Sign", 2f, 5f);
        // World (0, 2) is screen (540, 1160).
        Target("Door", 0f, 2f).AddComponent<SlidingDoorController>();
        Make("EventSystem", s_root).AddComponent<EventSystem>();

        var lowerHalf = new Rect(0f, 0f, 1080f, 960f);
        var hint = Panel("Hint", lowerHalf);
        var chatPanel = Panel("ChatPanel", lowerHalf);
        chatPanel.SetActive(false);
        var chats = Make("Chats", chatPanel.transform);
        chats.AddComponent<ChatGroupSwitcher>();
        // One list per chat; null keeps the component's own list, and Chat2 reads its list as gaps
        // between messages.
        var delays = new[] { new List<float> { 0f, 1f, 1f }, new List<float> { 1f, 2f, 0f }, null };
        for (int c = 1; c <= 3; c++)
        {
            var chat = Make($"Chat{c}", chats.transform);
            var sequence = chat.AddComponent<ChatSequenceController>();
            if (c == 2) sequence.delayMapping = ChatSequenceController.DelayMappingMode.BetweenMessages;
            if (delays[c - 1] != null) sequence.perMessageDelaySeconds = delays[c - 1];
            for (int m = 1; m <= 3; m++) Make($"Chat{c} Message {m}", chat.transform);
        }

        var infoPanel = Panel("InfoPanel", lowerHalf);
        Make("Headline", infoPanel.transform);
        var content = Make("Content", infoPanel.transform);

        // The top-right corner: x 880–1080, y 1820–1920.
        var quitButton = Panel("QuitButton", new Rect(880f, 1820f, 200f, 100f));
        quitButton.AddComponent<Button>();
        var quit = quitButton.AddComponent<QuitGame>();
        quit.alsoQuitOnEscape = true;
        quit.logOnQuit = true;

        var panels = Make("Panels", s_root).AddComponent<PanelBinder>();
        panels.bindings.Add(new PanelBinder.Binding { targetObject = phone, panelRoot = chatPanel });
        panels.bindings.Add(new PanelBinder.Binding { targetObject = sign, panelRoot = infoPanel, contentRoot = content, toggleContentOnly = true });
        panels.defaultPanelRoot = hint;
        // A second binder with no bindings, which per SlidingDoorController's summary takes the
        // door as its target.
        Make("Doors", s_root).AddComponent<PanelBinder>().debug = true;

        // Activation sends Awake to every behaviour, then OnEnable, in tree order.
        scene.SetActive(true);
    }
}
