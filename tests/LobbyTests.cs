/*
 * Drives the lobby in the Launcher scene and the island generation in GameIsland, with registered
 * builders rebuilding both scenes each time they load. The constructor resets static state,
 * creates the level and player prefabs, and loads Launcher. Each test therefore starts with
 * launcher, ui, panels and menuCamera pointing at fresh lobby objects. Tests submit through the
 * Launcher, seat other players and deliver RPCs through PhotonStandIn, then advance frames or
 * seconds to reach the countdown and the scene change. Island summarises the generated levels so
 * that two loads with the same room seed can be compared.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// The lobby and map generation: the Launcher scene and GameIsland as their scene files join them.
public class LobbyTests : World
{
    Launcher launcher;
    LobbyUI ui;
    LobbyPanelHandler panels;
    Rotate menuCamera;
    GameObject[] levels;
    /// <summary>
    /// The material and textures the generator takes the player's look from; the look test checks
    /// that the spawned player uses these exact instances.
    /// </summary>
    Material hairColor = new Material(Shader.Find("Standard"));
    Texture[] skins = { new Texture(), new Texture() };

    public LobbyTests()
    {
        // These statics outlive a test instance, so they are reset before the first scene loads,
        // and Dispose clears initializing again afterwards.
        GridHandler.initializing = false;
        LootRandomizer.CurrentChestIndex = 0;
        PersistentData.localPlayerData = new PersistentData.PlayerData { username = "alice" };
        _ = PhotonNetwork.PhotonServerSettings;
        EngineHost.SetBuildScenes("Launcher", "GameIsland");
        EngineHost.RegisterScene("Launcher", BuildLauncher);
        // The lambda reads levels when GameIsland loads, not now, so a test that calls MakeAssets
        // again changes the levels the island is built from.
        EngineHost.RegisterScene("GameIsland", () => MakeGenerator(4, levels, hairColor, skins));
        // Must run before Launcher loads, because BuildLauncher passes levels to its generator at
        // that moment.
        MakeAssets(8);
        SceneManager.LoadScene("Launcher");
    }

    public override void Dispose() { GridHandler.initializing = false; }

    static TMP_Text Text(string name) => Make(name, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();

    // Ten level prefabs (a LootRandomizer over chests) and the "player" prefab.
    void MakeAssets(int chestsPerLevel)
    {
        levels = new GameObject[10];
        for (int i = 0; i < levels.Length; i++)
        {
            var level = Make("Level " + i, typeof(LootRandomizer));
            level.tag = "Environment";
            var ground = Child(level, "Ground", typeof(BoxCollider));
            for (int c = 0; c < chestsPerLevel; c++)
                Child(c % 2 == 0 ? level : ground, "Chest " + c, typeof(LootChestScript)).transform.localPosition = new Vector3(c, 0, 1);
            levels[i] = EngineHost.MakePrefab(level);
        }

        var player = Make("player", typeof(PhotonView), typeof(PlayerRandomizer));
        player.tag = "Player";
        Child(player, "Body", typeof(SkinnedMeshRenderer));
        player.GetComponent<PlayerRandomizer>().playerHead = Child(player, "Head").transform;
        // Registered under "player", the name also passed when remote copies are instantiated.
        EngineHost.RegisterResource("player", EngineHost.MakePrefab(player));
    }

    void BuildLauncher()
    {
        menuCamera = Make("Menu Camera", typeof(Rotate)).GetComponent<Rotate>();
        panels = Make("Panels", typeof(LobbyPanelHandler)).GetComponent<LobbyPanelHandler>();
        panels.joinPanelHolder = Make("Join");
        panels.gameplayHolder = Make("Gameplay");
        panels.lobbyHolder = Make("Lobby");
        panels.esportsLobby = Make("Esports");
        panels.spectatorHolder = Make("Spectators");
        ui = Make("Lobby UI", typeof(LobbyUI)).GetComponent<LobbyUI>();
        ui.playerCountText = Text("Players");
        ui.spectatorCountText = Text("Spectators");
        ui.countdownText = Text("Countdown");
        launcher = Make("Launcher", typeof(PhotonView), typeof(Launcher), typeof(SpectatorController)).GetComponent<Launcher>();
        // The Launcher holds every panel and text it drives, and ui.launcher links the UI back to
        // it.
        launcher.rotCamera = menuCamera.gameObject;
        launcher.classIDField = Make("Class ID", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        launcher.joinErrorMessage = Text("Join Error");
        launcher.handler = panels;
        launcher.lobbyUI = ui;
        launcher.gameGenerator = MakeGenerator(4, levels, hairColor, skins);
        ui.launcher = launcher;
    }

    static Player Seat(int actor, string name, bool spectator)
    {
        var p = new Player(actor, name);
        // Both properties are set before seating, so the room sees the player's role and name as
        // soon as the player is seated.
        p.SetCustomProperties(new Hashtable { { "IsSpectator", spectator }, { "DisplayName", name } });
        PhotonStandIn.SeatPlayer(p);
        return p;
    }

    [Fact]
    public void QuickplayCreatesASeededRoom_SpawnsTheLocalPlayer_CountsTheRoom_AndCountsDownToTheIsland()
    {
        launcher.QuickplaySubmit();

        // No room is listed, so quickplay creates one and becomes master, spawns the local player,
        // stops the menu camera's rotation and swaps the join panel for the lobby panels.
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal(GameGenerator.GetOldRandomSeed(), PhotonNetwork.CurrentRoom.CustomProperties["room_seed"]);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Player"));
        Assert.False(menuCamera.canRot);
        Assert.True(panels.lobbyHolder.activeSelf && panels.gameplayHolder.activeSelf && !panels.joinPanelHolder.activeSelf);

        // A seated spectator is not counted among the 9 player places but fills the single
        // spectator place, so only the spectator flag turns false. The keys must keep their exact
        // spelling, availabile.
        Seat(2, "bob", true);
        Frames(1);
        Assert.Equal("1 / 9", ui.playerCountText.text);
        Assert.Equal("1 / 1", ui.spectatorCountText.text);
        Assert.Equal(true, PhotonNetwork.CurrentRoom.CustomProperties["player_slots_availabile"]);
        Assert.Equal(false, PhotonNetwork.CurrentRoom.CustomProperties["spectator_slots_availabile"]);

        // A start 2.5 seconds ahead shows as "Match starts in 3", rounded up; after 2 seconds the
        // lobby is still loaded, and by 2.6 seconds the island has replaced it.
        launcher.photonView.RPC("SetMatchStartTime", RpcTarget.AllBuffered, (float)PhotonNetwork.Time + 2.5f);
        Assert.Equal("Match starts in 3", ui.countdownText.text);
        EngineHost.RunSeconds(2f);
        Assert.Equal("Launcher", SceneManager.GetActiveScene().name);
        EngineHost.RunSeconds(0.6f);
        Assert.Equal("GameIsland", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Quickplay_JoinsAnOpenRoomWithAFreePlayerSlot_ElseCreatesOne(bool slotFree)
    {
        var host = new Player(1, "host");
        host.SetCustomProperties(new Hashtable { { "IsSpectator", false } });
        // A room named open with capacity 10 and one non-spectator host; here, whether quickplay
        // joins depends only on its player_slots_availabile flag.
        PhotonStandIn.AddRoom("open", 10, new Hashtable { { "player_slots_availabile", slotFree }, { "spectator_slots_availabile", true } }, host);

        launcher.QuickplaySubmit();
        Frames(1);

        Assert.Equal(slotFree, PhotonNetwork.CurrentRoom.Name == "open");
        Assert.Equal(!slotFree, PhotonNetwork.IsMasterClient);
        // Joining makes two players out of 9, while creating a room leaves one.
        Assert.Equal(slotFree ? "2 / 9" : "1 / 9", ui.playerCountText.text);
    }

    [Theory]
    [InlineData("abc1234", false, false)]
    [InlineData("abc1234", true, false)]
    [InlineData("abc123", false, true)]
    public void Submit_NeedsASevenCharacterClassId_ThenJoinsAsPlayerOrSpectator(string classId, bool spectator, bool tooShort)
    {
        launcher.classIDField.text = classId;
        // Passing true joins as a spectator.
        launcher.Submit(spectator);

        // A six-character id shows the join error and joins no room.
        Assert.Equal(tooShort, launcher.joinErrorMessage.gameObject.activeSelf);
        Assert.Equal(!tooShort, PhotonNetwork.InRoom);
        if (tooShort) return;
        // The class id goes into the app version upper-cased, after ESPORTS.
        Assert.Equal("ESPORTS ABC1234", PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion);
        Assert.Equal(spectator, panels.spectatorHolder.activeSelf);
        // A spectator spawns no player object of its own.
        Assert.Equal(spectator, GameObject.FindGameObjectWithTag("Player") == null);

        // a spectator follows the first player who turns up
        var bob = Seat(2, "bob", false);
        // Instantiating bob's player remotely is what a spectating launcher picks up within two
        // frames.
        PhotonStandIn.InstantiateRemote(bob, "player", Vector3.zero, Quaternion.identity);
        Frames(2);
        Assert.Equal(spectator, launcher.GetComponent<SpectatorController>().IsCurrentlySpectatingPlayer());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Countdown_StopsWhenTheStartIsReset_AndALaterStartStillRuns(bool byRpc)
    {
        launcher.QuickplaySubmit();
        launcher.photonView.RPC("SetMatchStartTime", RpcTarget.All, (float)PhotonNetwork.Time + 2f);
        Frames(5);

        // Sending -1 by RPC and calling ResetMatchStartTime both cancel the countdown: after 3
        // seconds the lobby remains and the text is empty.
        if (byRpc) launcher.photonView.RPC("SetMatchStartTime", RpcTarget.All, -1f);
        else launcher.ResetMatchStartTime();
        EngineHost.RunSeconds(3f);
        Assert.Equal("Launcher", SceneManager.GetActiveScene().name);
        Assert.Equal("", ui.countdownText.text);

        // A new start after the reset still counts down and loads the island.
        launcher.photonView.RPC("SetMatchStartTime", RpcTarget.All, (float)PhotonNetwork.Time + 1f);
        EngineHost.RunSeconds(1.1f);
        Assert.Equal("GameIsland", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CountdownOnAClient_EndsWithoutLoading_OnlyTheMasterStartsTheMatch()
    {
        // A room with a host already exists, so this client joins it and is not master.
        PhotonStandIn.AddRoom("open", 10, new Hashtable { { "player_slots_availabile", true } }, new Player(1, "host"));
        launcher.QuickplaySubmit();
        launcher.photonView.RPC("SetMatchStartTime", RpcTarget.All, (float)PhotonNetwork.Time + 1f);
        EngineHost.RunSeconds(1.5f);

        Assert.Equal("Launcher", SceneManager.GetActiveScene().name);
        // At zero a client shows "Starting..." but stays in the lobby; only the master moves to
        // the island.
        Assert.Equal("Starting...", ui.countdownText.text);
    }

    [Fact]
    public void ReturnToLobby_DisconnectsAndReloadsTheFirstScene()
    {
        launcher.QuickplaySubmit();
        // The old reference is kept because reloading Launcher reassigns the launcher field
        // through BuildLauncher.
        var old = launcher;

        old.ReturnToLobby();
        Frames(2);

        Assert.False(PhotonNetwork.IsConnected);
        // Unity's null comparison shows that the reload destroyed the old Launcher.
        Assert.True(old == null);
        Assert.NotNull(launcher);
    }

    // The island's levels and the chests switched on in them, in order.
    static string Island()
    {
        var gen = UnityEngine.Object.FindObjectOfType<GameGenerator>();
        // Each child of the generator is a level; the result reads name:chest,chest for each
        // level, joined by semicolons, in hierarchy order.
        return string.Join(";", gen.transform.Cast<Transform>().Select(level => level.name + ":" + string.Join(",",
            level.GetComponentsInChildren<LootChestScript>().Select(c => c.name))));
    }

    [Fact]
    public void TheRoomSeedGivesEveryLoadTheSameNineLevelsAndChests_AndTheGridIsBuilt()
    {
        launcher.QuickplaySubmit();
        launcher.StartMatch();
        Frames(10);
        string first = Island();
        // Reloading GameIsland rebuilds the generator, which must rebuild the same island from the
        // stored room seed.
        SceneManager.LoadScene("GameIsland");
        Frames(10);
        // A client joining now reads the seed in Awake and gets the host's buffered RPC too.
        PhotonStandIn.Deliver(UnityEngine.Object.FindObjectOfType<GameGenerator>().GetComponent<PhotonView>(), "GetRoomSeed");
        Frames(10);

        Assert.Equal(first, Island());
        var placed = UnityEngine.Object.FindObjectOfType<GameGenerator>().transform.Cast<Transform>().ToList();
        // Nine distinct levels out of the ten prefabs, one for each cell of a 3 by 3 grid.
        Assert.Equal(9, placed.Select(l => l.name).Distinct().Count());
        for (int x = -1; x < 2; x++)
            for (int z = -1; z < 2; z++)
                Assert.Contains(placed, l => l.position == new Vector3(400 * x - 10, 0, 400 * z - 10));
        // Each level's Ground is moved to the Environment layer.
        Assert.All(placed, l => Assert.Equal(LayerMask.NameToLayer("Environment"), l.Find("Ground").gameObject.layer));
        // With 8 chests per level prefab, between 5 and 8 remain in each level.
        Assert.All(placed, l => Assert.InRange(l.GetComponentsInChildren<LootChestScript>().Length, 5, 8));
        // Generation ends with GridHandler.initializing cleared and the local player's loading
        // property set to false.
        Assert.False(GridHandler.initializing);
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["loading"]);
    }

    [Fact]
    public void TheEsportsLauncherReadsNoSeedBeforeARoomIsJoined()
    {
        string error = null;
        // Records any exception logged while the scene loads; loading with no room must not try to
        // read the seed.
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception) error = msg; };
        EngineHost.SetBuildScenes("Launcher", "GameIsland", "Esports Launcher");
        EngineHost.RegisterScene("Esports Launcher", () => MakeGenerator());
        PhotonNetwork.ConnectUsingSettings();
        // Connected, but the room has been left, so no room properties exist.
        PhotonNetwork.LeaveRoom();   // connected, in no room yet
        SceneManager.LoadScene("Esports Launcher");
        Assert.Null(error);
    }

    [Theory]
    [InlineData(3, 3, 3)]
    [InlineData(20, 5, 15)]
    public void ExploreMode_GeneratesTheIslandOffline_WithFiveToFifteenChestsALevel_OrAllOfFewerThanSeven(int chests, int min, int max)
    {
        // Replaces the prefabs before GameIsland loads, and the generator lambda then uses these.
        MakeAssets(chests);
        SceneManager.LoadScene("GameIsland");
        // No room exists, so the island is generated offline within half a second.
        EngineHost.RunSeconds(0.5f);

        var placed = UnityEngine.Object.FindObjectOfType<GameGenerator>().transform.Cast<Transform>().ToList();
        Assert.Equal(9, placed.Count);
        // With 3 chests every chest stays; with 20, between 5 and 15 stay.
        Assert.All(placed, l => Assert.InRange(l.GetComponentsInChildren<LootChestScript>().Length, min, max));
    }

    [Fact]
    public void ThePlayersLookComesFromTheGeneratorsLists_AndIsSentToTheOthers()
    {
        launcher.QuickplaySubmit();
        var mine = GameObject.FindGameObjectWithTag("Player");
        // Exactly one SetPlayerPlayerTextures RPC is sent when the local player spawns, buffered
        // for the other players.
        var sent = PhotonStandIn.SentRpcs.Single(r => r.Method == "SetPlayerPlayerTextures");
        Assert.Equal(RpcTarget.OthersBuffered, sent.Target);
        Assert.Contains(mine.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture, skins);
        // The hair material sits on a child created under Head.
        Assert.Same(hairColor, mine.transform.Find("Head").GetChild(0).GetComponent<MeshRenderer>().sharedMaterial);

        var bob = Seat(2, "bob", false);
        var copy = PhotonStandIn.InstantiateRemote(bob, "player", Vector3.zero, Quaternion.identity);
        // A remote copy starts with no head child and gets one only when the RPC arrives.
        Assert.Equal(0, copy.transform.Find("Head").childCount);
        var args = sent.Args.ToArray();
        // The first RPC argument is a view ID, replaced with the copy's so that the delivered call
        // applies to the copy.
        args[0] = copy.GetPhotonView().ViewID;
        PhotonStandIn.Deliver(copy.GetPhotonView(), "SetPlayerPlayerTextures", args);
        Assert.Same(mine.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture,
            copy.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture);
        // Delivering the call gives the copy the same skin texture and adds its head child.
        Assert.Equal(1, copy.transform.Find("Head").childCount);
    }
}
