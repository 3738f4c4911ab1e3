/*
 * Checks menu and small UI components one at a time. Each test builds only the objects a component
 * reads and sets its serialized fields while the object is inactive, using reflection for private
 * ones. It then drives the component with simulated keys, clicks, frames or scene loads and
 * asserts on what is active, the shown text, transforms or opened URLs. Tests that depend on a
 * scene register their own build list and builders before loading, and the helpers keep no state.
 */
using System.Linq;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The chat channel selector and AppId warning; the menus and small UI pieces, built as their scenes hold them.
public class MenuTests : World
{
    static void SetPrivate(object target, string field, object value)
    {
        // Writes a private instance field by name; a wrong name makes GetField return null, and
        // the SetValue call then throws.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    // A component on an inactive object, so its [SerializeField] fields are set before Awake, as the scene loader does.
    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Holds the key for one frame and releases it, then runs one more frame so the key is up
    /// before the next Press.
    /// </summary>
    static void Press(KeyCode key)
    {
        EngineHost.HoldKey(key);
        Frames(1);
        EngineHost.ReleaseKey(key);
        Frames(1);
    }

    [Fact]
    public void Channel_selector_labels_itself_and_shows_its_channel_in_the_chat()
    {
        var chat = Make("Chat", typeof(ChatGui)).GetComponent<ChatGui>();
        var selector = Make("Channel Button", typeof(ChannelSelector)).GetComponent<ChannelSelector>();
        var label = Make("Label", typeof(Text)).GetComponent<Text>();
        // The label is a child of the selector, and SetChannel writes the channel name into it.
        label.transform.SetParent(selector.transform);

        selector.SetChannel("Region");
        // Clicking passes the selector's channel to the chat, where it becomes the selected
        // channel.
        selector.OnPointerClick(new PointerEventData(null));

        Assert.Equal("Region", label.text);
        Assert.Equal("Region", chat.selectedChannelName);
    }

    [Fact]
    public void AppId_checker_warns_until_a_chat_AppId_is_set()
    {
        var checker = Make("AppId Checker", typeof(ChatAppIdCheckerUI)).GetComponent<ChatAppIdCheckerUI>();
        checker.Description = Make("Description", typeof(Text)).GetComponent<Text>();
        // With no chat AppId set, the first frame shows the setup warning; once an AppId is set,
        // the next frame clears the text.
        Frames(1);
        Assert.Contains("Please setup a Chat AppId", checker.Description.text);

        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "chat-app-id";
        Frames(1);
        Assert.Equal("", checker.Description.text);
    }

    [Fact]
    public void C_swaps_the_controls_prompt_and_panel()
    {
        var show = Inactive<ShowControls>("Controls");
        GameObject prompt = Make("Prompt"), panel = Make("Panel");
        // Both references are private serialized fields, so they are set while the object is
        // inactive, before its Awake runs.
        SetPrivate(show, "m_controlsPrompt", prompt);
        SetPrivate(show, "m_controlsPanel", panel);
        show.gameObject.SetActive(true);
        Assert.True(prompt.activeSelf);
        Assert.False(panel.activeSelf);

        Press(KeyCode.C);
        Assert.False(prompt.activeSelf);
        Assert.True(panel.activeSelf);
        Press(KeyCode.C);
        Assert.True(prompt.activeSelf);
        Assert.False(panel.activeSelf);

        // With no prompt or panel assigned, the component switches its own object off when it is
        // enabled.
        var unset = Inactive<ShowControls>("Unset Controls");
        unset.gameObject.SetActive(true);
        Assert.False(unset.gameObject.activeSelf);
    }

    [Fact]
    public void Tab_cycles_focus_through_the_form_fields()
    {
        var tab = Make("Form", typeof(TabSwitchFormField)).GetComponent<TabSwitchFormField>();
        tab.fields = Enumerable.Range(0, 3).Select(i => Make("Field " + i, typeof(TMP_InputField)).GetComponent<TMP_InputField>()).ToArray();
        Frames(1);

        // Tab moves focus forward and wraps from the last field back to the first, including when
        // the last field was focused by a click.
        Press(KeyCode.Tab);
        Assert.True(tab.fields[0].isFocused);
        Press(KeyCode.Tab);
        Assert.True(tab.fields[1].isFocused);
        tab.fields[2].Select();   // a click on the last field
        Frames(1);
        Press(KeyCode.Tab);
        Assert.True(tab.fields[0].isFocused);
    }

    [Fact]
    public void Popup_shows_its_text_and_hides()
    {
        var popup = Make("Popup", typeof(Popup)).GetComponent<Popup>();
        popup.messageMesh = Make("Message", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        popup.SetMessageText("Hello");
        Assert.Equal("Hello", popup.messageMesh.text);
        popup.HidePopup();
        Assert.False(popup.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(RuntimePlatform.WindowsPlayer)]
    [InlineData(RuntimePlatform.WebGLPlayer)]
    public void YouTube_line_pulses_and_opens_the_channel(RuntimePlatform platform)
    {
        // The test runs on a desktop player and on WebGL; on both, the line pulses between scale 1
        // and 1.2 and the click opens the same channel address.
        EngineHost.platform = platform;
        var line = Make("YouTube Line", typeof(RectTransform), typeof(Text));
        var yt = Make("YouTube", typeof(ToYoutube)).GetComponent<ToYoutube>();
        yt.textRect = line.GetComponent<RectTransform>();
        // With only one candidate line, the random pick is always that line.
        yt.randomLines = new[] { "Watch us!" };
        Frames(1);
        float first = line.transform.localScale.x;
        EngineHost.RunSeconds(1.5f);

        Assert.Equal("Watch us!", line.GetComponent<Text>().text);
        Assert.InRange(line.transform.localScale.x, 1f, 1.2f);
        Assert.NotEqual(first, line.transform.localScale.x);
        yt.OnClick();
        Assert.Equal("https://www.youtube.com/user/BraviZo", EngineHost.OpenedUrls.Single());
    }

    /// <summary>
    /// Same helper as in the match tests: the tag equals the object's name.
    /// </summary>
    static GameObject Tagged(string tag, params System.Type[] components)
    {
        var go = Make(tag, components);
        go.tag = tag;
        return go;
    }

    [Fact]
    public void Explore_mode_loads_GameIsland_offline_with_its_levels()
    {
        GameGenerator gen = null;
        // The build list holds only Launcher and GameIsland; loading GameIsland calls
        // MakeGenerator and keeps the generator so its levels can be counted.
        EngineHost.SetBuildScenes("Launcher", "GameIsland");
        EngineHost.RegisterScene("GameIsland", () => gen = MakeGenerator());
        Make("Explore Button", typeof(ExploreModeActivate)).GetComponent<ExploreModeActivate>().ExploreLevels();
        // After half a second GameIsland is active, no connection has been made, and the generator
        // has nine children tagged Environment.
        EngineHost.RunSeconds(0.5f);

        Assert.Equal("GameIsland", SceneManager.GetActiveScene().name);
        Assert.False(PhotonNetwork.IsConnected);
        Assert.Equal(9, gen.transform.Cast<Transform>().Count(t => t.gameObject.tag == "Environment"));
    }

    // A local player on the island with the HUD it looks up, and the out-of-bounds volume below the map.
    [Theory]
    [InlineData("GameIsland")]
    [InlineData("Tutorial Island")]
    public void Out_of_bounds_defeats_the_player_in_GameIsland_else_puts_it_back(string scene)
    {
        // The registered scene is empty; it only sets the active scene name, and that name decides
        // how OutOfBounds treats the player.
        EngineHost.SetBuildScenes(scene);
        EngineHost.RegisterScene(scene, () => { });
        SceneManager.LoadScene(scene);
        Tagged("MainCamera", typeof(Camera), typeof(AudioManager));
        Tagged("Camera Pivot");
        Tagged("Pause Menu", typeof(PauseAndQuit));
        foreach (var bar in new[] { "Selection Border", "Health Bar", "Mana Bar", "Charge Bar", "Energy Bar" }) Tagged(bar, typeof(RectTransform));
        foreach (var text in new[] { "Health Text", "Mana Text", "Energy Text" }) Tagged(text, typeof(Text));
        Tagged("Item UI", typeof(ItemUI));
        Tagged("HitMarker", typeof(HitMarker));
        // The player starts below the map at (50, -80, 50), after the tagged HUD objects it looks
        // up already exist.
        var pb = MakePlayer("Player", new Vector3(50, -80, 50));
        var p = pb.gameObject;
        var fall = Make("Out Of Bounds", typeof(BoxCollider), typeof(OutOfBounds));
        Frames(1);

        // The trigger is sent with the player's CharacterController. On GameIsland the player is
        // defeated with 0 health and stays where it fell; in any other scene it keeps 100 health
        // and is moved to (0, 201, 0).
        fall.SendMessage("OnTriggerEnter", p.GetComponent<CharacterController>());
        Frames(1);

        bool island = scene == "GameIsland";
        Assert.Equal(island, pb.Defeated);
        Assert.Equal(island ? 0f : 100f, pb.Health);
        Assert.InRange(Vector3.Distance(island ? new Vector3(50, -80, 50) : new Vector3(0, 201, 0), p.transform.position), 0f, 0.1f);
    }

    [Theory]
    [InlineData("Level Preview", 0f, 200f, 0f)]
    [InlineData("Tutorial Island", -146f, 0f, -193f)]
    public void Level_tester_spawns_the_test_player(string scene, float x, float y, float z)
    {
        EngineHost.SetBuildScenes(scene);
        LevelTester tester = null;
        // The prefab is made outside the builder and assigned inside it, so LevelTester has it
        // when the scene loads; each scene has its own spawn point, for example (0, 200, 0) in
        // Level Preview.
        var prefab = EngineHost.MakePrefab(new GameObject("Test Player"));
        EngineHost.RegisterScene(scene, () =>
        {
            tester = Make("Level Tester", typeof(LevelTester)).GetComponent<LevelTester>();
            tester.testPlayer = prefab;
        });
        SceneManager.LoadScene(scene);
        Frames(1);

        Assert.Equal(new Vector3(x, y, z), GameObject.Find("Test Player(Clone)").transform.position);
    }

    [Fact]
    public void Loading_animation_copies_the_sprite_and_vignette_shows_water()
    {
        var go = Make("Loading", typeof(Image), typeof(SpriteRenderer), typeof(LoadingScreenAnimation));
        go.GetComponent<SpriteRenderer>().sprite = new Sprite();
        Frames(1);
        // After one frame the Image holds the same sprite object as the SpriteRenderer.
        Assert.Same(go.GetComponent<SpriteRenderer>().sprite, go.GetComponent<Image>().sprite);

        var vignette = Make("Vignette", typeof(SpriteRenderer));
        vignette.SetActive(false);
        var handler = Inactive<VignetteHandler>("Vignette Handler");
        // The water vignette is a private field set before Awake; SetWaterActive then shows and
        // hides the vignette's object.
        SetPrivate(handler, "m_waterVignette", vignette.GetComponent<SpriteRenderer>());
        handler.gameObject.SetActive(true);
        handler.SetWaterActive(true);
        Assert.True(vignette.activeSelf);
        handler.SetWaterActive(false);
        Assert.False(vignette.activeSelf);
    }

    [Fact]
    public void Lobby_panels_and_match_canvases_swap()
    {
        var lobby = Make("Lobby Panels", typeof(LobbyPanelHandler)).GetComponent<LobbyPanelHandler>();
        // The panels are in this order: join, gameplay, lobby, esports, spectators. The spectator
        // view shows lobby and spectators, and the in-lobby view swaps spectators for gameplay.
        GameObject[] panels = { lobby.joinPanelHolder = Make("Join"), lobby.gameplayHolder = Make("Gameplay"), lobby.lobbyHolder = Make("Lobby"), lobby.esportsLobby = Make("Esports"), lobby.spectatorHolder = Make("Spectators") };
        lobby.SetSpectatorPanelActive();
        Assert.Equal(new[] { false, false, true, false, true }, panels.Select(p => p.activeSelf));
        lobby.SetInLobbyPanelActive();
        Assert.Equal(new[] { false, true, true, false, false }, panels.Select(p => p.activeSelf));

        // A local player flagged IsSpectator makes CanvasHandler start on the spectator canvas;
        // SetCanvasAsActive then leaves only the game-over canvas shown.
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.LocalPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "IsSpectator", true } });
        var canvases = Inactive<CanvasHandler>("Manager");
        GameObject[] shown = { canvases.gameplayCanvas = Make("Gameplay Canvas"), canvases.spectatorCanvas = Make("Spectator Canvas"), canvases.gameoverCanvas = Make("Game Over Canvas") };
        canvases.gameObject.SetActive(true);
        Frames(1);
        Assert.Equal(new[] { false, true, false }, shown.Select(c => c.activeSelf));
        canvases.SetCanvasAsActive(CanvasHandler.CanvasType.GameOver);
        Assert.Equal(new[] { false, false, true }, shown.Select(c => c.activeSelf));
    }
}
