/*
 * Exercises the project's components by driving Engine.Step with xUnit facts and theories, each
 * test in its own SceneTests instance. Helpers build objects under _root, and Click, Drag and Tap
 * each spend two 0.25-second steps so that press and release fall in separate frames. The
 * constructor subscribes to ClickInteractor.OnClick and Application.quitting and Dispose
 * unsubscribes, so _clicks and _quits hold only one test's events. Time and Screen are never
 * reset, so a test that needs a screen size sets it itself, and timings are measured from
 * Time.time at the start.
 */
using System.Collections.Generic;
using System.IO;
using DALDARIO.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The stand-in engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds its scene under an inactive root, activates it as a scene load would, plays
/// the player's input through the stand-in engine and destroys the root at the end. Screen points
/// are those of the example scene: 100 pixels a world unit, screen (540, 960) is world (0, 0).
/// </summary>
public class SceneTests : System.IDisposable
{
    readonly GameObject _root = new GameObject("Root");
    readonly List<ClickInteractor.ClickInfo> _clicks = new List<ClickInteractor.ClickInfo>();
    int _quits;
    GameObject _phone, _sign, _hint, _chatPanel, _infoPanel, _content;

    public SceneTests()
    {
        // Deactivated before anything is added, so the components' Awake and OnEnable wait until
        // the test activates the root, after all fields are set.
        _root.SetActive(false);
        // The method group gives equal delegates here and in Dispose, so the -= there removes this
        // subscription.
        ClickInteractor.OnClick += _clicks.Add;
        Application.quitting += CountQuit;
    }

    public void Dispose()
    {
        ClickInteractor.OnClick -= _clicks.Add;
        Application.quitting -= CountQuit;
        // Reset because the theory below sets it, and later tests expect a desktop.
        Application.isMobilePlatform = false;
        // Destroy sends OnDisable and then OnDestroy and takes the whole tree out of the object
        // list, so later tests do not find this test's objects.
        Object.Destroy(_root);
    }

    void CountQuit() => _quits++;

    GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        // Objects go under _root unless another parent is given.
        go.transform.parent = (parent ?? _root).transform;
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    GameObject Target(string name, float x, float y, GameObject parent = null)
    {
        var go = Make(name, parent, x, y);
        go.AddComponent<BoxCollider>();
        return go;
    }

    GameObject Panel(string name, Rect rect)
    {
        var go = Make(name);
        go.AddComponent<RectTransform>().rect = rect;
        return go;
    }

    /// <summary>
    /// In pixels: the full width of a 1080-pixel-wide screen and the lower 960 rows, so any point
    /// with y below 960 counts as over the UI.
    /// </summary>
    static readonly Rect LowerHalf = new Rect(0f, 0f, 1080f, 960f);

    /// <summary>The example's camera at (0, 0, -10) with PortraitAndTopHalfSetup and ClickInteractor.</summary>
    PortraitAndTopHalfSetup AddCamera()
    {
        var go = Make("Main Camera");
        go.transform.position = new Vector3(0f, 0f, -10f);
        // On a 1920-pixel-high full viewport, 2 × 9.6 / 1920 = 0.01 units a pixel, which gives the
        // 100 pixels a unit the tests rely on.
        go.AddComponent<Camera>().orthographicSize = 9.6f;
        var setup = go.AddComponent<PortraitAndTopHalfSetup>();
        go.AddComponent<ClickInteractor>();
        return setup;
    }

    PanelBinder BuildPanels()
    {
        AddCamera();
        Make("EventSystem").AddComponent<EventSystem>();
        _phone = Target("Phone", -2f, 5f);
        _sign = Target("Sign", 2f, 5f);
        _hint = Panel("Hint", LowerHalf);
        _chatPanel = Panel("ChatPanel", LowerHalf);
        _infoPanel = Panel("InfoPanel", LowerHalf);
        _content = Make("Content", _infoPanel);
        // Added while the root is inactive, so the bindings and defaultPanelRoot are in place
        // before the binder's Awake and OnEnable.
        var binder = Make("Panels").AddComponent<PanelBinder>();
        binder.bindings.Add(new PanelBinder.Binding { targetObject = _phone, panelRoot = _chatPanel });
        binder.bindings.Add(new PanelBinder.Binding { targetObject = _sign, panelRoot = _infoPanel, contentRoot = _content, toggleContentOnly = true });
        binder.defaultPanelRoot = _hint;
        return binder;
    }

    GameObject Chat(string name, GameObject parent, int messages, params float[] delays)
    {
        var chat = Make(name, parent);
        // The delays are appended to the component's list, one for each message when the counts
        // match.
        chat.AddComponent<ChatSequenceController>().perMessageDelaySeconds.AddRange(delays);
        for (int i = 1; i <= messages; i++) Make($"{name} Message {i}", chat);
        return chat;
    }

    GameObject ChatPanel(out ChatGroupSwitcher switcher)
    {
        var panel = Make("ChatPanel");
        // Starts hidden, so each later SetActive(true) is an opening of the panel.
        panel.SetActive(false);
        var chats = Make("Chats", panel);
        switcher = chats.AddComponent<ChatGroupSwitcher>();
        // Three chats of two messages each, with delays 0 and 1.
        for (int c = 1; c <= 3; c++) Chat($"Chat{c}", chats, 2, 0f, 1f);
        return panel;
    }

    static void Frames(float seconds)
    {
        // Four steps a second; 0.25 is exact in binary, so Frames(0.75f) takes exactly three steps
        // whatever Time.time was before.
        for (float end = Time.time + seconds; Time.time < end;) Engine.Step(0.25f);
    }

    static void Click(float x, float y) => Drag(x, y, x, y);

    static void Drag(float x, float y, float toX, float toY)
    {
        Input.PressMouse(new Vector2(x, y));
        // Press and release need separate frames because Input is cleared after each step.
        Engine.Step(0.25f);
        Input.ReleaseMouse(new Vector2(toX, toY));
        Engine.Step(0.25f);
    }

    static void Tap(int finger, float x, float y)
    {
        // The finger id is what ClickInteractor reports as pointerId.
        Input.AddTouch(finger, new Vector2(x, y), TouchPhase.Began);
        Engine.Step(0.25f);
        Input.AddTouch(finger, new Vector2(x, y), TouchPhase.Ended);
        Engine.Step(0.25f);
    }

    /// <summary>
    /// Counts activeSelf, so the result is the number of messages the chat shows, even while the
    /// chat itself is inactive.
    /// </summary>
    static int Shown(GameObject chat)
    {
        int shown = 0;
        for (int i = 0; i < chat.transform.childCount; i++)
            if (chat.transform.GetChild(i).gameObject.activeSelf) shown++;
        return shown;
    }

    static bool[] Visible(params GameObject[] objects) => System.Array.ConvertAll(objects, o => o.activeInHierarchy);

    static int OnlyActive(List<GameObject> groups)
    {
        // Asserts that exactly one group is active and returns its index.
        var active = groups.FindAll(g => g.activeSelf);
        Assert.Single(active);
        return groups.IndexOf(active[0]);
    }

    QuitGame AddQuitButton()
    {
        Make("EventSystem").AddComponent<EventSystem>();
        // Pixels x 880–1080, y 1820–1920, so (900, 1850) lies inside.
        var button = Panel("QuitButton", new Rect(880f, 1820f, 200f, 100f));
        button.AddComponent<Button>();
        return button.AddComponent<QuitGame>();
    }

    [Fact]
    public void QuitGame_ButtonAndEscapeQuit()
    {
        var quit = AddQuitButton();
        quit.alsoQuitOnEscape = true;
        quit.logOnQuit = true;
        // Debug.Log writes to the console, so the log is captured here; the finally block puts the
        // real output back even when an assertion fails.
        var stdout = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try
        {
            _root.SetActive(true);
            // EventSystem.Update clicks the button in the frame of the release.
            Click(900f, 1850f);
            Assert.Equal(1, _quits);
            Assert.Contains("Quit requested.", log.ToString());
            // Escape counts only because alsoQuitOnEscape was set above.
            Input.PressKey(KeyCode.Escape);
            Engine.Step(0.25f);
            Assert.Equal(2, _quits);
        }
        finally
        {
            System.Console.SetOut(stdout);
        }
    }

    [Fact]
    public void QuitGame_UnwiredWhileInactive_WiredOnceAgain_NoEscapeUnlessAsked()
    {
        var quit = AddQuitButton();
        _root.SetActive(true);
        quit.gameObject.SetActive(false);
        Click(900f, 1850f);
        quit.gameObject.SetActive(true);
        Click(900f, 1850f);
        Input.PressKey(KeyCode.Escape);
        Engine.Step(0.25f);
        // One quit, from the second click only: the click while inactive does nothing, re-enabling
        // must not wire a second listener, and Escape is ignored because alsoQuitOnEscape is left
        // as it is.
        Assert.Equal(1, _quits);
    }

    [Fact]
    public void PortraitSetup_PortraitScreenAndTopHalfViewport()
    {
        // Set every time, since an earlier test may have left the screen in portrait.
        Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        var setup = AddCamera();
        setup.setTopHalfViewport = true;
        Target("Phone", 0f, 0f);
        _root.SetActive(true);
        // The setup turns the landscape 1920 × 1080 screen into a portrait 1080 × 1920 one.
        Assert.Equal((1080, 1920, ScreenOrientation.Portrait), (Screen.width, Screen.height, Screen.orientation));
        Assert.Equal(new Rect(0f, 0.5f, 1f, 0.5f), setup.GetComponent<Camera>().rect);
        Click(540f, 960f);   // world (0, 0) on a full viewport; the lower edge of the top half here
        Click(540f, 1440f);  // the centre of the top half
        // The top half is 960 pixels high, so 2 × 9.6 / 960 = 0.02 units a pixel; y 960 maps to
        // (960 − 960 − 480) × 0.02 = −9.6 and misses, while y 1440 maps to 0 and hits the 1-unit
        // box at the origin.
        Assert.Equal(new[] { false, true }, _clicks.ConvertAll(c => c.hasHit));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]  // on mobile the native resolution stays
    public void PortraitSetup_NoStandaloneResolutionOrMobile_KeepsSizeAndFullViewport(bool standaloneResolution, bool mobile)
    {
        Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
        var setup = AddCamera();
        setup.setStandaloneResolution = standaloneResolution;
        Application.isMobilePlatform = mobile;
        _root.SetActive(true);
        // The orientation still turns to Portrait, while the size stays 1920 × 1080 in both cases.
        Assert.Equal((1920, 1080, ScreenOrientation.Portrait), (Screen.width, Screen.height, Screen.orientation));
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), setup.GetComponent<Camera>().rect);
    }

    [Fact]
    public void ClickInteractor_ClickAndTapRaiseOnClick_DragDoesNot()
    {
        AddCamera();
        var phone = Target("Phone", -2f, 5f);
        _root.SetActive(true);
        // Phone at world (−2, 5) is screen (540 − 200, 960 + 500) = (340, 1460).
        Click(340f, 1460f);
        Tap(4, 340f, 1460f);
        // Moved 60 pixels, past the 15-pixel threshold, so no third event.
        Drag(340f, 1460f, 340f, 1400f);
        Assert.Equal(2, _clicks.Count);
        var (click, tap) = (_clicks[0], _clicks[1]);
        // Mouse clicks report pointer id −1.
        Assert.Equal((true, phone, false, -1), (click.hasHit, click.hit.collider.gameObject, click.isTouch, click.pointerId));
        Assert.Equal((true, phone, true, 4), (tap.hasHit, tap.hit.collider.gameObject, tap.isTouch, tap.pointerId));
    }

    [Fact]
    public void ClickInteractor_ThresholdMissOverUIAndLayers()
    {
        var interactor = AddCamera().GetComponent<ClickInteractor>();
        var phone = Target("Phone", -2f, 5f);
        Make("EventSystem").AddComponent<EventSystem>();
        Panel("Hint", LowerHalf);
        _root.SetActive(true);
        // A 15-pixel move is not greater than 15, so it still counts.
        Drag(340f, 1460f, 355f, 1460f);  // 15 pixels still count
        Drag(340f, 1460f, 356f, 1460f);  // 16 do not
        // (100, 100) is inside LowerHalf, and its ray, at world (−4.4, −8.6), hits nothing.
        Tap(2, 100f, 100f);              // over the panel, nothing behind it
        Click(100f, 100f);
        phone.layer = 3;
        // The mask clears bit 3, the phone's layer, so the last click hits nothing; the point is
        // outside the panel as well.
        interactor.interactableLayers = ~(1 << 3);
        Click(340f, 1460f);
        // Four events for five actions: the 16-pixel drag raised none.
        Assert.Equal(new[] { (true, false), (false, true), (false, true), (false, false) },
            _clicks.ConvertAll(c => (c.hasHit, c.overUIOnRelease)));
    }

    [Fact]
    public void PanelBinder_SceneClicksSwitchPanels()
    {
        BuildPanels();
        _root.SetActive(true);
        // At the start, the hint and InfoPanel are visible, while the chat panel and Content are
        // hidden.
        Assert.Equal(new[] { true, false, true, false }, Visible(_hint, _chatPanel, _infoPanel, _content));
        Click(340f, 1460f);  // Phone
        Assert.Equal(new[] { false, true, true, false }, Visible(_hint, _chatPanel, _infoPanel, _content));
        // Sign at world (2, 5) is screen (740, 1460); its binding toggles only Content, so
        // InfoPanel stays active and the chat panel closes.
        Click(740f, 1460f);  // Sign: its content only
        Assert.Equal(new[] { false, false, true, true }, Visible(_hint, _chatPanel, _infoPanel, _content));
        Click(740f, 1460f);  // Sign again
        // Clicking the open target again closes it, and the default hint returns.
        Assert.Equal(new[] { true, false, true, false }, Visible(_hint, _chatPanel, _infoPanel, _content));
    }

    [Fact]
    public void PanelBinder_ChildOpens_UIIgnored_UnboundAndEmptyCloses()
    {
        BuildPanels();
        // At world (−2, 6), which is screen (340, 1560).
        Target("Antenna", -2f, 6f, _phone);
        Target("Lamp", 0f, 8f);
        _root.SetActive(true);
        Click(340f, 1560f);  // Antenna, a child of Phone
        // The release lies inside the chat panel's rect, so the click is expected to change
        // nothing.
        Click(100f, 100f);   // released over the open panel
        Assert.Equal(new[] { false, true }, Visible(_hint, _chatPanel));
        // Lamp at world (0, 8) is screen (540, 1760); clicking an object without a binding closes
        // the open panel.
        Click(540f, 1760f);  // Lamp, bound to nothing
        Assert.Equal(new[] { true, false }, Visible(_hint, _chatPanel));
        Click(340f, 1460f);
        // (540, 1300) is world (0, 3.4), where there is no collider in this test.
        Click(540f, 1300f);  // empty space
        Assert.Equal(new[] { true, false }, Visible(_hint, _chatPanel));
    }

    [Fact]
    public void PanelBinder_WithoutBindingsRegistersDoors()
    {
        AddCamera();
        Target("Door", 0f, 2f).AddComponent<SlidingDoorController>();
        var hint = Make("Hint");
        Make("Doors").AddComponent<PanelBinder>().defaultPanelRoot = hint;
        _root.SetActive(true);
        // The door at world (0, 2) is screen (540, 1160); the first click hides the hint and the
        // second brings it back.
        Click(540f, 1160f);
        Assert.False(hint.activeSelf);
        Click(540f, 1160f);
        Assert.True(hint.activeSelf);
    }

    [Fact]
    public void PanelBinder_HasBindingForTransform()
    {
        var binder = BuildPanels();
        var antenna = Make("Antenna", _phone);
        var door = Target("Door", 0f, 2f);
        door.AddComponent<SlidingDoorController>();
        _root.SetActive(true);
        // The method is static and checks all binders; a child of a bound object counts too.
        Assert.True(PanelBinder.HasBindingForTransform(_phone.transform));
        Assert.True(PanelBinder.HasBindingForTransform(antenna.transform));
        Assert.False(PanelBinder.HasBindingForTransform(_hint.transform));
        // A valid binding turns the door fallback off.
        Assert.False(PanelBinder.HasBindingForTransform(door.transform));
        // A disabled binder still answers; a destroyed one no longer does.
        binder.gameObject.SetActive(false);
        // The binder's object is inactive here, yet the binding is still found.
        Assert.True(PanelBinder.HasBindingForTransform(_sign.transform));
        Object.Destroy(binder.gameObject);
        Assert.False(PanelBinder.HasBindingForTransform(_sign.transform));
    }

    [Fact]
    public void ChatSequence_ShowsMessagesAfterTheirDelays()
    {
        // Three messages, with 0, 1 and 1 second before each in the default mode.
        var chat = Chat("Chat", _root, 3, 0f, 1f, 1f);
        var sequence = chat.GetComponent<ChatSequenceController>();
        _root.SetActive(true);
        // The first message, with delay 0, shows at activation.
        Assert.Equal(1, Shown(chat));
        Frames(0.75f);
        Assert.Equal(1, Shown(chat));
        // The fourth step reaches 1 second, when the second message shows.
        Frames(0.25f);
        Assert.Equal(2, Shown(chat));
        Frames(1f);
        Assert.Equal(3, Shown(chat));
        chat.SetActive(false);
        // Deactivating the chat hides all its messages.
        Assert.Equal(0, Shown(chat));
        chat.SetActive(true);
        sequence.StopSequence();
        Frames(3f);
        // After re-enabling, only the first message is back, and the stopped sequence shows no
        // more.
        Assert.Equal(1, Shown(chat));
        sequence.StartSequence();
        // StartSequence plays again: 1 + 1 seconds later all three show.
        Frames(2f);
        Assert.Equal(3, Shown(chat));
        sequence.ResetAll();
        // ResetAll hides all three, the first included.
        Assert.Equal(0, Shown(chat));
    }

    [Fact]
    public void ChatDelays_BetweenMessages_FirstForcedToZero_NegativeAsZero()
    {
        // In BetweenMessages mode, 1 and 2 are expected as the gaps after the first and second
        // message, so they show at 0, 1 and 3 seconds.
        var between = Chat("Between", _root, 3, 1f, 2f, 0f);
        between.GetComponent<ChatSequenceController>().delayMapping = ChatSequenceController.DelayMappingMode.BetweenMessages;
        // In the default mode the first delay of 5 is treated as 0 and −1 as 0, so two messages
        // show at once and the third after 1 second.
        var before = Chat("Before", _root, 3, 5f, -1f, 1f);
        _root.SetActive(true);
        Assert.Equal((1, 2), (Shown(between), Shown(before)));
        Frames(1f);
        Assert.Equal((2, 3), (Shown(between), Shown(before)));
        Frames(1.75f);
        // After 2.75 seconds the third message of Between is still waiting for its 3-second mark.
        Assert.Equal(2, Shown(between));
        Frames(0.25f);
        Assert.Equal(3, Shown(between));
    }

    [Fact]
    public void ChatGroupSwitcher_EachOpeningPlaysTheNextChat()
    {
        var panel = ChatPanel(out var switcher);
        _root.SetActive(true);
        // Four openings pick groups 0, 1, 2 and again 0.
        for (int open = 0; open < 4; open++)
        {
            panel.SetActive(true);
            var chat = switcher.chatGroups[open % 3];
            Assert.Equal(open % 3, OnlyActive(switcher.chatGroups));
            Assert.Equal(1, Shown(chat));
            Frames(1f);
            Assert.Equal(2, Shown(chat));
            panel.SetActive(false);
        }
    }

    [Fact]
    public void ChatGroupSwitcher_SelectionCallsAndPersistentObjects()
    {
        var panel = ChatPanel(out var switcher);
        // A one-message chat under Chats, listed as persistent, so it is not taken as a chat
        // group.
        var headline = Chat("Headline", switcher.gameObject, 1);
        switcher.persistentObjects.Add(headline);
        _root.SetActive(true);
        panel.SetActive(true);
        var groups = switcher.chatGroups;
        Assert.DoesNotContain(headline, groups);
        switcher.SetIndex(2);
        Assert.Equal((2, ChatGroupSwitcher.SelectionMode.ByIndex), (OnlyActive(groups), switcher.selection));
        Assert.Equal(1, Shown(groups[2]));
        switcher.Next();
        Assert.Equal(0, OnlyActive(groups));
        switcher.Previous();
        Assert.Equal(2, OnlyActive(groups));
        // −3 is expected to land on group 0.
        switcher.ActivateChatAt(-3);
        Assert.Equal(0, OnlyActive(groups));
        switcher.selection = ChatGroupSwitcher.SelectionMode.RoundRobin;
        // RoundRobin continues from the 0 the opening took, so it selects 1.
        switcher.SelectAndActivate();  // the opening took 0
        Assert.Equal(1, OnlyActive(groups));
        switcher.selection = ChatGroupSwitcher.SelectionMode.Random;
        // The random pick is unknown, so the test only checks that exactly one group is active.
        switcher.SelectAndActivate();
        OnlyActive(groups);
        // Switching never hid the persistent headline.
        Assert.True(headline.activeSelf);
    }

    [Fact]
    public void ChatComponents_EditorResetAndValidate()
    {
        var chats = Make("Chats");
        var switcher = chats.AddComponent<ChatGroupSwitcher>();
        var chat1 = Chat("Chat1", chats, 3);
        var chat2 = Chat("Chat2", chats, 3);
        Make("Background", chats);
        // The editor Reset is expected to gather the two chats, without Background, which has no
        // ChatSequenceController, and to leave both inactive.
        chats.SendMessage("Reset");
        Assert.Equal(new[] { chat1, chat2 }, switcher.chatGroups);
        Assert.Equal(new[] { false, false }, new[] { chat1.activeSelf, chat2.activeSelf });

        var sequence = chat1.GetComponent<ChatSequenceController>();
        // Reset collects the three messages and gives each a zero delay.
        chat1.SendMessage("Reset");
        Assert.Equal(3, sequence.messages.Count);
        Assert.Equal(new[] { 0f, 0f, 0f }, sequence.perMessageDelaySeconds);
        sequence.perMessageDelaySeconds = new List<float> { 5f, 1f };
        // Before-each mode: the first delay is forced to 0 and the list is padded with a 0 to
        // three entries, {5, 1} → {0, 1, 0}.
        chat1.SendMessage("OnValidate");
        Assert.Equal(new[] { 0f, 1f, 0f }, sequence.perMessageDelaySeconds);
        sequence.delayMapping = ChatSequenceController.DelayMappingMode.BetweenMessages;
        sequence.perMessageDelaySeconds = new List<float> { 5f, 1f, 2f, 9f };
        // BetweenMessages mode keeps 5 as the first entry and cuts the list to three, {5, 1, 2, 9}
        // → {5, 1, 2}.
        chat1.SendMessage("OnValidate");
        Assert.Equal(new[] { 5f, 1f, 2f }, sequence.perMessageDelaySeconds);
    }
}
