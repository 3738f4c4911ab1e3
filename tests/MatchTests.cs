/*
 * Drives whole matches on GameIsland through the engine host. The constructor resets the static
 * match flags and loads the scene, and the scene's registered builder, BuildIsland, fills every
 * field the tests read: the manager's components, the canvases, the cameras and the audio. Each
 * test then adds the pieces it needs, such as StartMatch with its generator and map camera, the
 * storm circle, spectator markers or a prompt. It connects or stays offline, seats remote players
 * with custom properties, and advances frames or seconds before asserting on UI text, transforms,
 * sent RPCs and recorded statistics. Dispose clears the statics again, so no test sees another
 * test's match state.
 */
using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Match start, defeat and round end, the storm, spectating and tutorial prompts: GameIsland's objects
// built as its scene file holds them.
public class MatchTests : World
{
    /// <summary>
    /// These fields are all set by BuildIsland when the constructor loads GameIsland, so they are
    /// ready before any test body runs.
    /// </summary>
    GameObject manager;
    RoundOverDisplay round;
    CanvasHandler canvases;
    DefeatedCounterDisplay counter;
    SpectatorController spectator;
    CircleTimeDisplay stormTime;
    AudioManager audio;
    /// <summary>
    /// Spectating moves pivot above the followed player, and tests compare it with that player's
    /// position plus one unit up.
    /// </summary>
    Transform pivot, mainCamera;
    Rotate menuCamera;

    public MatchTests()
    {
        // These are cleared before the scene loads, so the island's components start without a
        // match or grid flag left over from an earlier test.
        GridHandler.initializing = false;
        StartMatch.matchStarted = false;
        // The defeat test ends back on Launcher, which is registered here as an empty scene so
        // that the load succeeds.
        EngineHost.SetBuildScenes("Launcher", "GameIsland", "Esports Launcher");
        EngineHost.RegisterScene("Launcher", () => Make("Launcher"));
        EngineHost.RegisterScene("GameIsland", BuildIsland);
        // Loading runs BuildIsland, which assigns the fields above; before this call they are
        // null.
        SceneManager.LoadScene("GameIsland");
    }

    // the statics a scene leaves behind
    public override void Dispose()
    {
        GridHandler.initializing = false;
        StartMatch.matchStarted = false;
        MapScript.toggleMap = false;
    }

    /// <summary>
    /// Creates the object with the given components and sets its tag to the same string as its
    /// name, so tag lookups made by the scene's code find it.
    /// </summary>
    static GameObject Tagged(string tag, params Type[] components)
    {
        var go = Make(tag, components);
        go.tag = tag;
        return go;
    }

    static TMP_Text Text(string name) => Make(name, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();

    // The island's ground, cameras, HUD and Game Manager.
    void BuildIsland()
    {
        Make("Ground", typeof(BoxCollider)).transform.localScale = new Vector3(1100, 1, 1100);
        menuCamera = Make("Menu Camera", typeof(Rotate)).GetComponent<Rotate>();
        // Main Camera is a child of the rotating menu camera, so the offline test can check
        // through canRot that dropping the player stops the rotation.
        var cam = Child(menuCamera.gameObject, "Main Camera", typeof(Camera), typeof(AudioManager));
        cam.tag = "MainCamera";
        mainCamera = cam.transform;
        mainCamera.position = new Vector3(0, 10, -60);
        audio = cam.GetComponent<AudioManager>();
        // The music source sits on the camera while effects get their own object, so tests can
        // tell the music clip and its isPlaying apart from one-shot sounds.
        audio.musicSource = cam.AddComponent<AudioSource>();
        audio.effectsSource = Make("Effects", typeof(AudioSource)).GetComponent<AudioSource>();
        pivot = Tagged("Camera Pivot").transform;
        Tagged("Pause Menu", typeof(PauseAndQuit));
        // These tagged HUD pieces exist so that the lookups made by the player and HUD code
        // succeed; each bar needs a RectTransform and each label a Text.
        foreach (var bar in new[] { "Selection Border", "Health Bar", "Mana Bar", "Charge Bar", "Energy Bar" }) Tagged(bar, typeof(RectTransform));
        foreach (var text in new[] { "Health Text", "Mana Text", "Energy Text" }) Tagged(text, typeof(Text));
        Tagged("Item UI", typeof(ItemUI));
        Tagged("HitMarker", typeof(HitMarker));

        // One object carries every match display, and RoundOverDisplay is wired to the canvas
        // handler and counter below rather than finding them itself.
        manager = Tagged("Game Manager", typeof(CanvasHandler), typeof(DefeatedCounterDisplay), typeof(RoundOverDisplay),
            typeof(SpectatorController), typeof(CircleTimeDisplay), typeof(PlayersRemainingDisplay), typeof(GameLogicManager));
        canvases = manager.GetComponent<CanvasHandler>();
        canvases.gameplayCanvas = Make("Gameplay Canvas");
        canvases.spectatorCanvas = Make("Spectator Canvas");
        canvases.gameoverCanvas = Make("Game Over Canvas");
        counter = manager.GetComponent<DefeatedCounterDisplay>();
        counter.defeatedCounterText = Text("Defeated");
        round = manager.GetComponent<RoundOverDisplay>();
        round.canvasHandler = canvases;
        round.defeatedCounterDisplay = counter;
        round.resultText = Text("Result");
        spectator = manager.GetComponent<SpectatorController>();
        stormTime = manager.GetComponent<CircleTimeDisplay>();
        stormTime.circleTimeText = Text("Storm Time");
        manager.GetComponent<PlayersRemainingDisplay>().playersRemainingSpectatorText = Text("Remaining");
    }

    // The networked "player" prefab: PlayerBase with its bones, beam and build wand, a map marker and a name tag.
    static void RegisterPlayer()
    {
        // The false argument leaves the object inactive, so the marker and name tag are attached
        // before the prefab is taken; the object is activated only after registration.
        var pb = MakePlayer("player", Vector3.zero, false);
        var p = pb.gameObject;
        Child(p, "Marker", typeof(SpriteRenderer)).tag = "Player Marker";
        var tag = Child(p, "Name Tag", typeof(UsernameDisplay)).GetComponent<UsernameDisplay>();
        tag.usernameText = Child(p, "Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        tag.myPlayer = pb;
        // Every later instantiation of "player", local or remote, clones this prefab, so each copy
        // gets its own Player Marker sprite and a UsernameDisplay that points at its own
        // PlayerBase.
        EngineHost.RegisterResource("player", EngineHost.MakePrefab(p));
        p.SetActive(true);
    }

    static void Connect(bool spectating = false, int seed = 7)
    {
        // The properties are set before connecting and creating the room, so the spectator flag
        // and display name are already there when match code reads them.
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "IsSpectator", spectating }, { "DisplayName", "alice" } });
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.CreateRoom("match", new RoomOptions { CustomRoomProperties = new Hashtable { { "room_seed", seed } } });
    }

    /// <summary>
    /// props are flat key/value pairs; for example ("loading", true, "remaining", true) sets two
    /// properties, one call each, and an odd count throws on the missing value.
    /// </summary>
    static Player Seat(int actor, string name, params object[] props)
    {
        var p = new Player(actor, name);
        p.SetCustomProperties(new Hashtable { { "DisplayName", name } });
        for (int i = 0; i < props.Length; i += 2) p.SetCustomProperties(new Hashtable { { props[i], props[i + 1] } });
        PhotonStandIn.SeatPlayer(p);
        return p;
    }

    /// <summary>
    /// Spawns the "player" resource as if another client had instantiated it, so a "player"
    /// resource must already be registered.
    /// </summary>
    static PlayerBase Remote(Player owner, Vector3 at)
    {
        return PhotonStandIn.InstantiateRemote(owner, "player", at, Quaternion.identity).GetComponent<PlayerBase>();
    }

    /// <summary>
    /// Creates an account and logs in so the match's statistics have a player to write to. The
    /// returned id is how tests read those statistics back, which is why the callbacks can stay
    /// empty.
    /// </summary>
    static string LogIn()
    {
        PlayFabSettings.TitleId = "T";
        string id = PlayFabStandIn.AddPlayer("alice", "alice@example.org", "secret1");
        PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest { Username = "alice", Password = "secret1" }, r => { }, e => { });
        return id;
    }

    // The generator (nine small levels, a 4x1x4 grid), the map camera over the island and StartMatch.
    StartMatch MakeStartMatch()
    {
        var generator = MakeGenerator(1);

        var map = Tagged("Map Cam", typeof(Camera), typeof(MapScript));
        // The map camera looks straight down from (30, 500, -40), so a click at the centre of the
        // screen pins the spot directly below it, at x 30 and z -40.
        map.transform.position = new Vector3(30, 500, -40);
        map.transform.rotation = Quaternion.Euler(90, 0, 0);

        var go = new GameObject("Start Match");
        // The object stays inactive while the prefabs, loading screen, audio and generator are
        // assigned, so StartMatch's Awake and Start see all of them.
        go.SetActive(false);
        var start = go.AddComponent<StartMatch>();
        start.playerPrefab = EngineHost.MakePrefab(Tagged("Player"));
        start.llamaPrefab = EngineHost.MakePrefab(Make("Llama", typeof(Llama)));
        start.StaticLoadingScreen = Make("Loading Screen");
        start.audioManager = audio;
        start.generator = generator;
        go.SetActive(true);
        // Music is started here so the offline test can check that opening the map stops it.
        audio.PlayMusic(new AudioClip(), 1);
        return start;
    }

    [Fact]
    public void Offline_WaitsForTheGrid_OpensTheMap_AndDropsThePlayerAtThePinAfter20Seconds()
    {
        var start = MakeStartMatch();
        // At 0.3 s the grid is still being generated, so the loading screen is up and the map is
        // shut; by 0.8 s the screen is hidden and the map is open.
        EngineHost.RunSeconds(0.3f);
        Assert.True(start.StaticLoadingScreen.activeSelf);
        Assert.False(MapScript.toggleMap);

        EngineHost.RunSeconds(0.5f);
        Assert.False(start.StaticLoadingScreen.activeSelf);
        Assert.True(MapScript.toggleMap);
        Assert.False(audio.musicSource.isPlaying);

        // A one-frame click at the screen centre sets the drop pin. Twenty seconds later the
        // player stands at the pin's x and z, a Llama has been spawned, and the map, the menu
        // rotation and the spawning flag are all off.
        EngineHost.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        EngineHost.HoldMouseButton(0);
        Frames(1);
        EngineHost.ReleaseMouseButton(0);
        EngineHost.RunSeconds(20f);

        var landed = GameObject.FindGameObjectWithTag("Player").transform.position;
        Assert.Equal(30, landed.x, 2);
        Assert.Equal(150.5f, landed.y, 2);
        Assert.Equal(-40, landed.z, 2);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Llama>());
        Assert.False(MapScript.toggleMap);
        Assert.False(menuCamera.canRot);
        Assert.False(start.spawningPlayer);
    }

    [Theory]
    [InlineData("loaded")]
    [InlineData("forced")]
    [InlineData("spectator")]
    public void Online_WaitsForEveryMemberOrAForcedStart_ThenDropsTheLocalPlayerRandomly_OrSpectates(string how)
    {
        // A plain tagged prefab with a PhotonView is enough here, because this test only counts
        // the spawned players and checks their positions.
        EngineHost.RegisterResource("player", EngineHost.MakePrefab(Tagged("Player", typeof(PhotonView))));
        Connect(spectating: how == "spectator");
        // from the lobby, where each player's PlayerBase marked itself remaining
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "remaining", how != "spectator" } });
        // The second player is seated while still loading, so the match has to wait. After 2 s
        // only the local player has cleared loading: its "loading" property is false while the
        // loading screen stays up.
        var bob = Seat(2, "bob", "loading", true, "remaining", true);
        var start = MakeStartMatch();
        EngineHost.RunSeconds(2f);
        Assert.True(start.StaticLoadingScreen.activeSelf);
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["loading"]);

        // Either 44 more seconds pass (46 in all) and force the start without the second player,
        // or that player reports that it has loaded; two frames later the loading screen is gone.
        if (how == "forced") EngineHost.RunSeconds(44f);
        else bob.SetCustomProperties(new Hashtable { { "loading", false } });
        Frames(2);
        Assert.False(start.StaticLoadingScreen.activeSelf);
        // The remote player's copy is created by hand, so it is left out when looking for the copy
        // the local client spawned.
        var bobs = how == "spectator" ? null : PhotonStandIn.InstantiateRemote(bob, "player", new Vector3(5, 1, 5), Quaternion.identity);
        EngineHost.RunSeconds(20f);

        // Any Player-tagged object other than the remote copy is the local drop: a spectator has
        // none, and everyone else has exactly one, owned by this client, at height 150.5 with x
        // and z within -500..499.
        var mine = GameObject.FindGameObjectsWithTag("Player").Where(p => p != bobs).ToList();
        if (how == "spectator")
        {
            Assert.Empty(mine);
            PhotonStandIn.InstantiateRemote(bob, "player", new Vector3(5, 1, 5), Quaternion.identity);   // bob lands just after
            Frames(1);
            Assert.True(spectator.IsCurrentlySpectatingPlayer());
            return;
        }
        var at = Assert.Single(mine).transform.position;
        Assert.True(mine[0].GetPhotonView().IsMine);
        Assert.Equal(150.5f, at.y, 2);
        Assert.InRange(at.x, -500, 499);
        Assert.InRange(at.z, -500, 499);
        Assert.False(menuCamera.canRot);
    }

    [Fact]
    public void ADefeatedPlayerDropsOutAndSpectatesTheAttacker_TheLastOneStandingEndsTheRound_AndAllReturnToTheLobby()
    {
        // Statistics, the networked prefab and a connected room are set up first; matchStarted is
        // set directly so the round logic runs without going through StartMatch.
        string id = LogIn();
        RegisterPlayer();
        Connect();
        StartMatch.matchStarted = true;
        var bob = Seat(2, "bob", "remaining", true);
        var carol = Seat(3, "carol", "remaining", true);
        var me = PhotonNetwork.Instantiate("player", new Vector3(0, 1, 0), Quaternion.identity).GetComponent<PlayerBase>();
        var bobs = Remote(bob, new Vector3(20, 1, 0));
        Remote(carol, new Vector3(-20, 1, 0));
        Frames(2);

        // 150 damage defeats the local player, with the remote player as attacker. The local
        // "remaining" property goes false, and the defeated counter stays 0 because it counts
        // defeats this client makes, as the winner case shows.
        me.DoDamage(150, bobs);
        me.DoDamage(10, bobs);   // a hit on the fallen body does not defeat it again
        Assert.Single(PhotonStandIn.SentRpcs, r => r.Method == "PlayerDefeated");
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["remaining"]);
        Assert.Equal(0, counter.GetDefeatedPlayersCount());
        // After 3.1 s the defeated body is destroyed. The pivot sits one unit above the attacker,
        // the spectator canvas is up, and "2" players remain. The round is not over while two are
        // left.
        EngineHost.RunSeconds(3.1f);
        Assert.True(me == null);
        Assert.True(spectator.IsCurrentlySpectatingPlayer());
        Assert.Equal(bobs.transform.position + Vector3.up, pivot.position);
        Assert.True(canvases.spectatorCanvas.activeSelf);
        Assert.Equal("2", manager.GetComponent<PlayersRemainingDisplay>().playersRemainingSpectatorText.text);
        Assert.False(round.IsRoundOver());

        // Once the third player is out, only the attacker is left, so the round ends within a
        // frame. 3.1 s later this client shows the loser's text and the game-over canvas, with one
        // completed match and no win recorded.
        carol.SetCustomProperties(new Hashtable { { "remaining", false } });
        Frames(1);
        Assert.True(round.IsRoundOver());
        EngineHost.RunSeconds(3.1f);
        Assert.Equal("Better luck next time!", round.resultText.text);
        Assert.True(canvases.gameoverCanvas.activeSelf);
        Assert.Equal(1, PlayFabStandIn.GetStatistic(id, "Completed Matches"));
        Assert.Equal(0, PlayFabStandIn.GetStatistic(id, "Wins"));

        // After 30 more seconds the client has disconnected and loaded Launcher.
        EngineHost.RunSeconds(30f);
        Assert.False(PhotonNetwork.IsConnected);
        Assert.Equal("Launcher", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("winner", "#1\nCongratulations!", 1, 1, 1)]
    [InlineData("spectator", "bob wins!", 0, 0, 1)]
    [InlineData("alone", "You can't start a match without any players!", 0, 0, 0)]
    public void RoundOver_ShowsThisClientsResult_AndRecordsItsStats(string role, string text, int wins, int defeats, int completed)
    {
        string id = LogIn();
        RegisterPlayer();
        Connect(spectating: role == "spectator");
        StartMatch.matchStarted = role != "alone";
        // A spectator has no player of its own. In "alone" there is a player but no match has
        // started and there is no opponent, so the no-players text shows and no statistic is
        // recorded.
        var me = role == "spectator" ? null : PhotonNetwork.Instantiate("player", Vector3.up, Quaternion.identity).GetComponent<PlayerBase>();
        if (role != "alone")
        {
            var bob = Seat(2, "bob", "remaining", true);
            var bobs = Remote(bob, new Vector3(20, 1, 0));
            Frames(1);
            if (role == "winner")
            {
                // bob's client reports that I defeated him
                PhotonStandIn.Deliver(bobs.photonView, "PlayerDefeated", bobs.photonView.ViewID, me.photonView.ViewID);
                // The delivered RPC names the remote view as defeated and the local view as
                // attacker, so this client's counter reads 1. The opponent then leaves the
                // remaining set, which makes this client the winner.
                Assert.Equal("1", counter.defeatedCounterText.text);
                bob.SetCustomProperties(new Hashtable { { "remaining", false } });
            }
        }
        // 3.2 s is just past the 3.1 s the defeat test waits before reading the result.
        EngineHost.RunSeconds(3.2f);

        Assert.Equal(text, round.resultText.text);
        Assert.Equal(wins, PlayFabStandIn.GetStatistic(id, "Wins"));
        Assert.Equal(defeats, PlayFabStandIn.GetStatistic(id, "Defeats"));
        Assert.Equal(completed, PlayFabStandIn.GetStatistic(id, "Completed Matches"));
    }

    CircleScript MakeCircle(params int[] stormTimes)
    {
        // The circle object is the storm's parent; tests read its scale, which starts at 1500
        // across, and its position.
        var circle = Make("Circle");
        circle.transform.localScale = new Vector3(1500, 100, 1500);
        var go = new GameObject("Storm");
        // As with StartMatch, the object stays inactive until its fields are set. Each stormTimes
        // entry is a round's wait in seconds, so 2 shows as "Storm in 0:02".
        go.SetActive(false);
        go.transform.parent = circle.transform;
        go.AddComponent<PhotonView>();
        var storm = go.AddComponent<CircleScript>();
        storm.stormTimes.AddRange(stormTimes);
        storm.smog = Make("Smog");
        storm.audioManager = audio;
        storm.generator = Make("Game Generator", typeof(PhotonView), typeof(GameGenerator)).GetComponent<GameGenerator>();
        storm.exitTheCircleNoise = new AudioClip { name = "exit" };
        storm.circleClosingNoise = new AudioClip { name = "closing" };
        storm.outsideTheCircleMusic = new AudioClip { name = "storm music" };
        go.SetActive(true);
        return storm;
    }

    [Fact]
    public void Offline_TheStormWaitsShrinksToANewCentre_AndHurtsThePlayerEachSecondOutsideIt()
    {
        RegisterPlayer();
        // Offline, the player is a plain Instantiate of the registered prefab rather than a
        // network spawn.
        var player = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("player"), Vector3.up, Quaternion.identity)).GetComponent<PlayerBase>();
        var storm = MakeCircle(2, 2, 2, 2, 2);
        var circle = storm.transform.parent;
        Frames(3);
        Assert.Equal("Storm in 0:02", stormTime.circleTimeText.text);

        // Trigger events are sent by hand. Leaving the circle plays the exit sound and switches
        // the music clip to the storm music.
        storm.gameObject.SendMessage("OnTriggerExit", player.GetComponent<Collider>());
        Assert.Contains("exit", EngineHost.PlayedSounds);
        Assert.Same(storm.outsideTheCircleMusic, audio.musicSource.clip);
        // After 2.6 s outside, health is down from 100 to 97, the countdown reads "Storm closing",
        // and the closing sound has played.
        EngineHost.RunSeconds(2.6f);
        Assert.Equal(97, player.Health);
        Assert.StartsWith("Storm closing", stormTime.circleTimeText.text);
        Assert.Contains("closing", EngineHost.PlayedSounds);

        // Back inside, no more damage is taken. Two seconds later the first shrink is done: scale
        // goes from 1500 to 900, y stays at -150, the centre lies within 281.8 of the origin, and
        // the countdown runs again.
        storm.gameObject.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        EngineHost.RunSeconds(2f);
        Assert.Equal(97, player.Health);
        Assert.Equal(new Vector3(900, 100, 900), circle.localScale);
        Assert.Equal(-150, circle.position.y);
        Assert.InRange(new Vector2(circle.position.x, circle.position.z).magnitude, 0, 281.8f);
        Assert.StartsWith("Storm in", stormTime.circleTimeText.text);

        // Out, in and out again within a second, as at the edge: still one hit a second.
        storm.gameObject.SendMessage("OnTriggerExit", player.GetComponent<Collider>());
        EngineHost.RunSeconds(0.7f);
        storm.gameObject.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        storm.gameObject.SendMessage("OnTriggerExit", player.GetComponent<Collider>());
        EngineHost.RunSeconds(2.6f);
        Assert.Equal(89, player.Health);   // four hits at the second round's 2
    }

    [Fact]
    public void StormOnline_TheMasterPicksEachCentreInsideTheLast_SendsItToTheOthers_AndHalvesOnceARound()
    {
        Connect();
        // With one-second waits, 4.5 s covers two shrinks. As master, this client sends each new
        // centre only to the other clients.
        var storm = MakeCircle(1, 1, 1, 1, 1);
        var circle = storm.transform.parent;
        EngineHost.RunSeconds(4.5f);

        var sent = PhotonStandIn.SentRpcs.Where(r => r.Method == "StartCircleShrinkToPoints").ToList();
        Assert.Equal(2, sent.Count);
        Assert.All(sent, r => Assert.Equal(RpcTarget.Others, r.Target));
        // Each RPC's first argument is the centre as a Vector2 of x and z. The 225 bound is (900 −
        // 450) / 2, half the difference between the old and new scales, which keeps the second
        // circle within the first.
        Vector2 first = (Vector2)sent[0].Args[0], second = (Vector2)sent[1].Args[0];
        Assert.InRange(first.magnitude, 0, 281.8f);
        Assert.InRange((second - first).magnitude, 0, 225.01f);
        // The circle ends at the second centre, with y still held at -150.
        Assert.Equal(new Vector3(450, 100, 450), circle.localScale);
        Assert.Equal(new Vector3(second.x, -150, second.y), circle.position);
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "SetStormTime");
    }

    SpectatorMarkers MakeMarkers()
    {
        var go = new GameObject("Spectator Markers");
        go.SetActive(false);
        var markers = go.AddComponent<SpectatorMarkers>();
        // The two colours are handed out in the order players are seen: the first player gets red
        // and the second gets blue.
        markers.playerMarkers.Add(new PlayerMarker { markerColor = Color.red });
        markers.playerMarkers.Add(new PlayerMarker { markerColor = Color.blue });
        markers.spectatorMap = Make("Spectator Map");
        markers.spectatorMap.SetActive(false);
        markers.fakeMarker = Make("Fake Marker", typeof(SpriteRenderer));
        go.SetActive(true);
        return markers;
    }

    [Fact]
    public void ASpectatorFollowsAPlayer_ColoursEachMarkerOnce_TogglesTheMap_AndShowsSizedNameTags()
    {
        RegisterPlayer();
        Connect(spectating: true);
        var bob = Seat(2, "bob");
        var bobs = Remote(bob, new Vector3(0, 10, 0));
        var markers = MakeMarkers();
        Frames(1);
        // Before anyone is spectated, the name tag stays empty.
        Assert.Equal("", bobs.GetComponentInChildren<UsernameDisplay>().usernameText.text);

        spectator.SpectateAnyPlayer();
        var carol = Seat(3, "carol");
        var carols = Remote(carol, new Vector3(0, 10, 100));
        Frames(1);
        // Following the first seated player puts the pivot one unit above it and hides the fake
        // marker. The followed player's tag shows its name at font size 20, while the player 100
        // units further away gets 16.
        Assert.Equal(bobs.transform.position + Vector3.up, pivot.position);
        Assert.False(markers.fakeMarker.activeSelf);
        Assert.Equal(Color.red, bobs.GetComponentInChildren<SpriteRenderer>().color);
        Assert.Equal(Color.blue, carols.GetComponentInChildren<SpriteRenderer>().color);
        var tag = bobs.GetComponentInChildren<UsernameDisplay>().usernameText;
        Assert.Equal("bob", tag.text);
        Assert.Equal(20, tag.fontSize, 3);
        Assert.Equal(16, carols.GetComponentInChildren<UsernameDisplay>().usernameText.fontSize, 3);

        // On GameIsland, pressing M shows the spectator map.
        EngineHost.HoldKey(KeyCode.M);
        Frames(1);
        EngineHost.ReleaseKey(KeyCode.M);
        Assert.True(markers.spectatorMap.activeSelf);

        // When the followed player leaves, the spectator moves to the one who remains; when none
        // are left, it falls back to free flying and follows no one.
        PhotonStandIn.UnseatPlayer(bob);
        Frames(2);
        Assert.Equal(carols.transform.position + Vector3.up, pivot.position);
        PhotonStandIn.UnseatPlayer(carol);
        Frames(2);
        Assert.True(spectator.freeFlying);
        Assert.False(spectator.IsCurrentlySpectatingPlayer());
    }

    [Theory]
    [InlineData("Launcher", false)]
    [InlineData("Esports Launcher", false)]
    public void TheSpectatorMapTogglesWithM_OutsideTheLaunchers(string scene, bool toggles)
    {
        SpectatorMarkers markers = null;
        // The scene's builder captures the markers so the test can read them after loading; in
        // both launchers, M leaves the map hidden.
        EngineHost.RegisterScene(scene, () => markers = MakeMarkers());
        SceneManager.LoadScene(scene);
        EngineHost.HoldKey(KeyCode.M);
        Frames(1);
        Assert.Equal(toggles, markers.spectatorMap.activeSelf);
    }

    [Fact]
    public void APromptShowsItsTextOnTheIsland_AndFadesOutWhileThePlayerStandsInIt()
    {
        // Three tutorial texts start active; a tootNum of 1 selects the second text, index 1.
        var island = Make("Tutorial Island", typeof(TutorialIsland)).GetComponent<TutorialIsland>();
        island.texts = new[] { Make("Text 0"), Make("Text 1"), Make("Text 2") };
        var go = new GameObject("Prompt");
        go.SetActive(false);
        var mesh = go.AddComponent<MeshRenderer>();
        // The half-transparent material gives the fade something to restore: alpha 0.5 comes back
        // after the player leaves.
        mesh.material = new Material(Shader.Find("Standard")) { color = new Color(1, 1, 1, 0.5f) };
        var prompt = go.AddComponent<PopUpPrompt>();
        prompt.tootNum = 1;
        prompt.tmps = new[] { (TextMeshProUGUI)Text("Prompt Text") };
        prompt.images = new[] { Make("Prompt Image", typeof(Image)).GetComponent<Image>() };
        go.SetActive(true);
        var player = Tagged("Player", typeof(BoxCollider)).GetComponent<Collider>();

        // A collider not tagged Player is ignored. When the Player enters, every text except index
        // 1 is hidden, and within 0.6 s the mesh, the text face and the image fade to alpha 0.
        go.SendMessage("OnTriggerEnter", Make("Rock", typeof(BoxCollider)).GetComponent<Collider>());
        Assert.All(island.texts, t => Assert.True(t.activeSelf));
        go.SendMessage("OnTriggerEnter", player);
        Assert.Equal(new[] { false, true, false }, island.texts.Select(t => t.activeSelf));
        EngineHost.RunSeconds(0.6f);
        Assert.Equal(0, mesh.material.color.a);
        Assert.Equal(0, prompt.tmps[0].faceColor.a);
        Assert.Equal(0, prompt.images[0].color.a);

        // Leaving hides every text and, within 0.6 s, restores each starting alpha: 0.5 for the
        // mesh, 255 for the byte-valued face colour and 1 for the image.
        go.SendMessage("OnTriggerExit", player);
        Assert.All(island.texts, t => Assert.False(t.activeSelf));
        EngineHost.RunSeconds(0.6f);
        Assert.Equal(0.5f, mesh.material.color.a, 3);
        Assert.Equal(255, prompt.tmps[0].faceColor.a);
        Assert.Equal(1, prompt.images[0].color.a, 3);
    }
}
