/*
 * Tests that drive a simulated engine frame by frame to check energy drain and floor building.
 * Each scene test first calls MakeIsland, which builds the ground, camera, grid, grid handler,
 * floor block, build handler, build manager and player, and then enters build mode. The tests then
 * aim the camera and hold keys, and check the player's energy list, the grid nodes and the RPCs
 * that PhotonStandIn records. The energy-list theory needs no scene and uses only EnergyList.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Energy drain and building, on an island with a build grid of 8 x 2 x 8 nodes of 5 units
// from (-20, 0, -20) over ground whose top is at y = 1: the lower row stands on the ground.
public class BuildingTests : World
{
    /// <summary>
    /// MakeIsland sets these fields, with player and cam set through PlacePlayer, and the scene
    /// tests read them afterwards.
    /// </summary>
    GridHandler gridHandler;
    GridScript grid;
    Floor floor;
    Build build;
    BuildHandler buildHandler;
    PlayerBase player;
    Camera cam;

    /// <summary>
    /// The drain tests compare the player's energy colours with the colours given here, so each
    /// case must pick distinct colours.
    /// </summary>
    static Material Mat(string name, Color color)
    {
        var mat = new Material(Shader.Find("Standard")) { name = name };
        mat.color = color;
        return mat;
    }

    /// <summary>
    /// A MeshRenderer is added only when materials are given, so the statue's model in
    /// ObjectsWithoutEnergyEmptyAtOnce has a collider but no renderer.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 scale, params Material[] mats)
    {
        var go = Make(name, typeof(BoxCollider));
        go.transform.position = position;
        go.transform.localScale = scale;
        if (mats.Length > 0) go.AddComponent<MeshRenderer>().sharedMaterials = mats;
        return go;
    }

    // The island as its scene holds it; the grid is built as GameGenerator starts it.
    void MakeIsland(bool buildGrid = true)
    {
        // The method is called on the type, so without this reset a value left over from an
        // earlier test would carry into this one.
        MaterialDrainValue.ResetCurrentMaterialIndex();
        // The ground is centred at the origin and 2 high, so a ray straight down from y = 9 hits
        // it at y = 1.
        Box("Ground", Vector3.zero, new Vector3(100, 2, 100));
        // The camera is tagged MainCamera so that code looking it up by tag finds this one, and it
        // carries the AudioManager.
        cam = Make("Main Camera", typeof(Camera), typeof(AudioManager)).GetComponent<Camera>();
        cam.gameObject.tag = "MainCamera";

        grid = Make("Grid", typeof(GridScript)).GetComponent<GridScript>();
        grid.transform.position = new Vector3(-20, 0, -20);
        grid.sizeX = 8; grid.sizeY = 2; grid.sizeZ = 8; grid.nodeSize = 5;
        // The component is added while its object is inactive, so grid and nodesPerFrame are
        // assigned before Awake and OnEnable run at activation.
        var handlerGo = new GameObject("Grid Handler");
        handlerGo.SetActive(false);
        gridHandler = handlerGo.AddComponent<GridHandler>();
        gridHandler.grid = grid;
        // The grid has 8 * 2 * 8 = 128 nodes, so at 32 nodes per frame it takes four frames to
        // build; Frames(5) below and Frames(6) in the loading test leave room for that.
        gridHandler.nodesPerFrame = 32;
        handlerGo.SetActive(true);

        // A floor block: BlockHealth on the root, its collider two levels below.
        var block = new GameObject("Floor Block", typeof(BlockHealth));
        var model = new GameObject("Model");
        model.transform.SetParent(block.transform);
        // The wall is 5 by 5 to match the node size and sits 2.4 below the block's root.
        var wall = Box("Wall", new Vector3(0, -2.4f, 0), new Vector3(5, 0.2f, 5));
        wall.transform.SetParent(model.transform);
        EngineHost.MakePrefab(block);

        floor = Make("Floor", typeof(Floor)).GetComponent<Floor>();
        floor.blockObject = block;
        floor.blockGizmo = new GameObject("Floor Gizmo");
        // A floor costs 2 energy, as the build test checks when 12.48 drops to 10.48.
        floor.coasts = 2;
        floor.grid = grid;

        var handler = Make("Build Handler", typeof(BuildHandler));
        handler.tag = "BuildHandler";
        buildHandler = handler.GetComponent<BuildHandler>();
        buildHandler.grid = grid;
        buildHandler.blocks.Add(floor);

        var manager = Make("Build Manager", typeof(PhotonView), typeof(Build));
        manager.tag = "Build Manager";
        build = manager.GetComponent<Build>();

        // The player is placed before the grid coroutine starts, so it exists while the grid is
        // still being built.
        PlacePlayer();
        if (buildGrid)
        {
            gridHandler.StartCoroutine(gridHandler.InitializeGrid());
            Frames(5);
        }
    }

    void PlacePlayer()
    {
        // The player and its UI look these objects up by tag, so each tag needs an object.
        foreach (var tag in new[] { "Selection Border", "Health Bar", "Mana Bar", "Charge Bar", "Energy Bar" })
            Make(tag, typeof(RectTransform)).tag = tag;
        foreach (var tag in new[] { "Health Text", "Mana Text", "Energy Text" })
            Make(tag, typeof(Text)).tag = tag;
        Make("Camera Pivot").tag = "Camera Pivot";
        Make("Pause Menu", typeof(PauseAndQuit)).tag = "Pause Menu";
        Make("Item UI", typeof(ItemUI)).tag = "Item UI";
        Make("HitMarker", typeof(HitMarker)).tag = "HitMarker";

        // Height 2.5 is the middle of the lower row of nodes, which runs from y = 0 to 5.
        player = MakePlayer("Player", new Vector3(-15, 2.5f, -15));
    }

    /// <summary>
    /// The key is released and one more frame runs, so the key-up is seen and a later press of the
    /// same key counts as new.
    /// </summary>
    static void Press(KeyCode key, int frames = 1)
    {
        EngineHost.HoldKey(key);
        Frames(frames);
        EngineHost.ReleaseKey(key);
        EngineHost.RunFrame();
    }

    // Mouse captured, build wand out (Q).
    void EnterBuildMode()
    {
        Press(KeyCode.LeftAlt);
        Press(KeyCode.Q);
        Assert.True(player.Building);
    }

    // The player reads its aim ray at the end of a frame.
    void Aim(Vector3 from, Vector3 euler)
    {
        cam.transform.position = from;
        cam.transform.eulerAngles = euler;
        Frames(1);
    }

    // Straight down onto the ground at (x, z): the lower-row node there.
    void AimDown(float x, float z) { Aim(new Vector3(x, 9, z), new Vector3(90, 0, 0)); }

    /// <summary>
    /// This is the total over every colour, whereas a single entry may hold only part of the
    /// energy.
    /// </summary>
    static float Sum(PlayerBase p) { return p.BuildEnergies.list.Sum(e => e.amount); }

    [Fact]
    public void DrainedEnergyBuildsAFloorOnTheGrid()
    {
        MakeIsland();
        Assert.False(GridHandler.initializing);
        var red = Mat("Red", Color.red);
        // The crate spans z = 10 to 20, so a ray from (0, 6, 0) along +z hits its near face.
        var crate = Box("Crate", new Vector3(0, 6, 15), new Vector3(10, 10, 10), red);
        crate.AddComponent<MaterialDrainValue>();
        EnterBuildMode();

        // Hold U on the crate until it is drained: about 12.5 energy at 5 per second.
        Aim(new Vector3(0, 6, 0), Vector3.zero);
        EngineHost.HoldKey(KeyCode.U);
        // 130 frames are enough to drain the crate completely before U is released.
        Frames(130);
        EngineHost.ReleaseKey(KeyCode.U);
        Frames(1);
        Assert.True(crate.GetComponent<MaterialDrainValue>().IsDepleted);
        // A fully drained object is shown with _Grayscale set to 1.
        Assert.Equal(1f, crate.GetComponent<MeshRenderer>().material.GetFloat("_Grayscale"));
        Assert.Single(player.BuildEnergies.list);
        Assert.Equal(Color.red, player.BuildEnergies.list[0].color);
        Assert.Equal(12.48, player.BuildEnergy, 0.1);

        AimDown(2.5f, 2.5f);
        Press(KeyCode.H);
        GridNode node = grid.GetNodeAtPosition(new Vector3(2.5f, 2.5f, 2.5f));
        Assert.True(node.InUse(BlockType.Floor, Direction.Down));
        // The block sits at the node's centre, (2.5, 2.5, 2.5), not at the point where the ray hit
        // the ground.
        Assert.Equal(new Vector3(2.5f, 2.5f, 2.5f), node.block.transform.position);
        Assert.Same(node, node.block.GetComponent<BlockHealth>().gridNode);
        // 12.48 minus the floor's cost of 2 leaves 10.48.
        Assert.Equal(10.48, player.BuildEnergy, 0.1);
        Assert.False(floor.Validate(null, floor.blockGizmo.transform));   // aimed off the grid
    }

    /// <summary>
    /// The first expected colour is also the colour of any energy held before the drain.
    /// </summary>
    public static IEnumerable<object[]> DrainCases()
    {
        // kind, energy held before, colours afterwards
        yield return new object[] { "two-colour crate", 0f, new[] { Color.red, Color.blue } };
        yield return new object[] { "tinkercad", 0f, new[] { Color.green, Color.yellow } };
        // The player holds 490, so only 10 more fits under the cap of 500 and the llama is not
        // emptied.
        yield return new object[] { "llama near the cap", 490f, new[] { Color.white } };
        // The list stays red then blue, so the crate's red joins the 10 red already held instead
        // of adding a new entry.
        yield return new object[] { "crate beside held red", 10f, new[] { Color.red, Color.blue } };
    }

    [Theory]
    [MemberData(nameof(DrainCases))]
    public void DrainGivesEnergyByColourUpToTheCap(string kind, float held, Color[] colours)
    {
        MakeIsland(false);
        GameObject target;
        if (kind == "tinkercad")
        {
            target = Make("Tinkercad Tree");
            target.transform.position = new Vector3(0, 6, 15);
            // Parts 10 wide at x = -3 and 7 cover x = -8 to 2 and 2 to 12, so the ray at x = 0
            // hits the green part.
            foreach (var (c, x) in new[] { (Color.green, -3f), (Color.yellow, 7f) })
                Box("Part", new Vector3(x, 6, 15), new Vector3(10, 10, 10), Mat("Part", c)).transform.SetParent(target.transform);
            // Tinkercad is added first, so its Awake has collected the child renderers before
            // MaterialDrainValue is added.
            target.AddComponent<Tinkercad>();
            target.AddComponent<MaterialDrainValue>();
        }
        else
        {
            bool llama = kind.StartsWith("llama");
            target = llama ? Box("Llama", new Vector3(0, 6, 15), new Vector3(10, 10, 10), Mat("Wool", Color.white))
                : Box("Crate", new Vector3(0, 6, 15), new Vector3(10, 10, 10), Mat("Red", Color.red), Mat("Blue", Color.blue));
            // The object is inactive while Llama or ColorChanger and MaterialDrainValue are added,
            // so all of them are present before any of their Awake methods runs at
            // SetActive(true).
            target.SetActive(false);
            if (llama) target.AddComponent<Llama>();
            else target.AddComponent<ColorChanger>().colorChangeMat = Mat("ColorChangerMat", Color.white);
            target.AddComponent<MaterialDrainValue>();
            target.SetActive(true);
        }
        if (held > 0) player.BuildEnergies.list.Add(new Energy(colours[0], held));
        EnterBuildMode();

        Aim(new Vector3(0, 6, 0), Vector3.zero);
        EngineHost.HoldKey(KeyCode.U);
        Frames(140);

        var drain = target.GetComponent<MaterialDrainValue>();
        var list = player.BuildEnergies.list;
        Assert.Equal(colours, list.Select(e => e.color).ToArray());
        if (held >= 490)
        {
            // The drain stops at the cap of 500, the llama's white merged into the white held.
            Assert.False(drain.IsDepleted);
            Assert.Equal(500, list[0].amount, 0.5);
        }
        else
        {
            Assert.True(drain.IsDepleted);
            // The drained energy is split evenly between the object's colours.
            Assert.Equal(held + 12.48, Sum(player), 0.1);
            // The last entry is the second colour's half: 12.48 / 2 = 6.24.
            Assert.Equal(6.24, list[list.Count - 1].amount, 0.1);
        }
    }

    // Too small to hold energy, or its model a child with no renderer of its own: it empties at once.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ObjectsWithoutEnergyEmptyAtOnce(bool pebble)
    {
        MakeIsland(false);
        var target = pebble ? Box("Pebble", new Vector3(0, 6, 15), Vector3.one * 0.3f, Mat("Grey", Color.grey)) : Make("Statue");
        if (!pebble) Box("Model", new Vector3(0, 6, 15), new Vector3(10, 10, 10)).transform.SetParent(target.transform);
        target.AddComponent<MaterialDrainValue>();
        EnterBuildMode();
        Aim(new Vector3(0, 6, 0), Vector3.zero);
        EngineHost.HoldKey(KeyCode.U);
        Frames(10);
        Assert.True(target.GetComponent<MaterialDrainValue>().IsDepleted);
        // Nothing counts as gained energy, but the pebble case still expects 0.1 in the list.
        Assert.Equal(0f, player.gainedEnergy);
        Assert.Equal(pebble ? 0.1f : 0f, Sum(player), 3);
    }

    [Theory]
    [InlineData("5,3", 4f, true, "4")]
    [InlineData("5,3", 2f, true, "5,1")]
    [InlineData("5,3", 8f, false, "")]    // exactly the amount held is not enough
    public void EnergyIsSpentFromTheEndOfTheList(string amounts, float cost, bool enough, string left)
    {
        // The amounts are parsed from the comma-separated text, so "5,3" gives two red entries of
        // 5 and 3.
        var energies = new EnergyList { list = amounts.Split(',').Select(a => new Energy(Color.red, float.Parse(a))).ToList() };
        Assert.Equal(enough, energies.HasEnoughEnergy(cost));
        // The subtraction also runs in the not-enough case, which the third case checks by
        // expecting an empty list.
        energies.SubtractFromList(cost);
        Assert.Equal(left, string.Join(",", energies.list.Select(e => e.amount)));
    }

    [Theory]
    [InlineData(2.5f, false, false, 20f, true)]   // on the ground
    [InlineData(7.5f, false, false, 20f, false)]  // in the air, nothing beside it
    [InlineData(7.5f, true, false, 20f, true)]    // in the air beside a floor
    [InlineData(2.5f, false, true, 20f, false)]   // a floor already there
    [InlineData(2.5f, false, false, 1f, false)]   // not enough energy
    public void AFloorIsBuiltOnlyWhereItFitsAndIsPaidFor(float height, bool floorBeside, bool floorThere, float energy, bool built)
    {
        MakeIsland();
        // The cost is set to 2 again here so the last assertion can subtract a fixed cost.
        floor.coasts = 2;
        GridNode node = grid.GetNodeAtPosition(new Vector3(2.5f, height, 2.5f));
        // The test treats the node at index + 1 as the neighbour of the aimed node.
        if (floorBeside) buildHandler.BuildObjectRemotely(node.index + 1, 0, BlockType.Floor);
        if (floorThere) buildHandler.BuildObjectRemotely(node.index, 0, BlockType.Floor);
        // Comparing the block before and after tells whether a new block was placed, even in the
        // case where a floor is already there.
        GameObject before = node.block;
        player.BuildEnergies.list.Add(new Energy(Color.red, energy));
        EnterBuildMode();

        // Looking along +z at the node's height: nothing is hit, so the node 5 units ahead.
        Aim(new Vector3(2.5f, height, 2.5f - buildHandler.buildDistance + 0.5f), Vector3.zero);
        Press(KeyCode.H);

        Assert.Same(node, buildHandler.GetGridNode());
        Assert.Equal(built, node.block != before);
        // When a floor is built, exactly its cost of 2 is taken; otherwise the energy is
        // unchanged.
        Assert.Equal(built ? energy - 2 : energy, Sum(player), 0.001);
    }

    // Two clients in a room: the drainer's own drain, build and damage count once here, and one
    // batch every half second brings them to the others.
    [Fact]
    public void BuildsDamageAndDrainGoOutInOneBatchedRpcToTheOtherClients()
    {
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.CreateRoom("island");
        // Seating a second player at actor 2 gives the Others target someone to reach, while this
        // client stays master.
        PhotonStandIn.SeatPlayer(new Photon.Realtime.Player(2, "bob"));
        MakeIsland();
        var crate = Box("Crate", new Vector3(0, 6, 15), new Vector3(10, 10, 10), Mat("Red", Color.red));
        crate.AddComponent<MaterialDrainValue>();
        EnterBuildMode();
        Frames(30);
        // After 30 settling frames the list is cleared, so only the drain, build and damage below
        // are counted.
        PhotonStandIn.SentRpcs.Clear();

        Aim(new Vector3(0, 6, 0), Vector3.zero);
        EngineHost.HoldKey(KeyCode.U);
        Frames(130);
        EngineHost.ReleaseKey(KeyCode.U);
        AimDown(2.5f, 2.5f);
        Assert.Equal(12.48, player.BuildEnergy, 0.1);   // the whole crate's energy
        Press(KeyCode.R);   // a quarter turn
        EngineHost.HoldKey(KeyCode.H);
        // Two hits on block 0 of 10 and 15 are expected to arrive as one entry: block 0 with 25
        // damage.
        build.AddHealthUpdate(0, 10);
        build.AddHealthUpdate(0, 15);
        Frames(30);

        var rpcs = PhotonStandIn.SentRpcs.Where(r => r.Method == "NetworkBuiltObjects").ToList();
        Assert.All(rpcs, r => Assert.Equal(RpcTarget.Others, r.Target));
        // The others grey the crate as far as it greyed here.
        Assert.Equal(1f, crate.GetComponent<MeshRenderer>().material.GetFloat("_Grayscale"));
        // The greyness sent for the crate adds up to 1 over every batch, matching a full drain.
        Assert.InRange(rpcs.Sum(r => ((float[])r.Args[6]).Sum()), 1f, 1.01f);
        // Exactly one batch carries the build: node index, a 90-degree rotation from the R press,
        // and the damage arrays.
        var rpc = Assert.Single(rpcs, r => ((int[])r.Args[0]).Length > 0);
        int index = grid.GetNodeAtPosition(new Vector3(2.5f, 2.5f, 2.5f)).index;
        Assert.Equal(new[] { index }, (int[])rpc.Args[0]);
        Assert.Equal(90, ((float[])rpc.Args[1])[0], 0.01);
        Assert.Equal(new[] { 0 }, (int[])rpc.Args[3]);
        Assert.Equal(new[] { 25f }, (float[])rpc.Args[4]);
        Assert.Single(Object.FindObjectsOfType<BlockHealth>(), b => b.gridNode.index == index);
    }

    [Fact]
    public void WhileTheGridIsBuiltThePlayerIsLoadingAndRpcsWait()
    {
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.CreateRoom("island");
        MakeIsland(false);
        var barrel = Box("Barrel", Vector3.zero, Vector3.one, Mat("Oak", Color.red));
        barrel.SetActive(false);   // hidden from the start, like a prefab asset it never starts
        barrel.AddComponent<MaterialDrainValue>();
        var crate = Box("Crate", new Vector3(0, 6, 15), new Vector3(10, 10, 10), Mat("Red", Color.red));
        crate.AddComponent<MaterialDrainValue>();
        // No frame has run yet, so the grid is still initializing when the RPC below arrives.
        gridHandler.StartCoroutine(gridHandler.InitializeGrid());
        // The room sees this player loading (StartMatch and CircleScript wait for it).
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["loading"]);
        // The RPC asks for node 70 to be built at 90 degrees with 40 damage, and for drain entry 0
        // to be greyed by 0.5.
        PhotonStandIn.Deliver(build.GetComponent<PhotonView>(), "NetworkBuiltObjects",
            new[] { 70 }, new[] { 90f }, new byte[] { 0 }, new[] { 70 }, new[] { 40f }, new[] { 0 }, new[] { 0.5f });
        Assert.True(GridHandler.initializing);
        // No block exists while the grid is still building; the RPC is held back until
        // initialization ends.
        Assert.Empty(Object.FindObjectsOfType<BlockHealth>());

        Frames(6);
        Assert.False(GridHandler.initializing);
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["loading"]);
        GameObject block = grid.GetNode(70).block;
        Assert.Equal(90, block.transform.eulerAngles.y, 0.01);
        // The block is built and then takes its 40 damage, leaving 60, which implies full health
        // is 100.
        Assert.Equal(60f, block.GetComponent<BlockHealth>().health);
        // The barrel is inactive and never starts, so drain entry 0 refers to the crate.
        Assert.Equal(0.5f, crate.GetComponent<MeshRenderer>().material.GetFloat("_Grayscale"));   // not the barrel
    }

    [Theory]
    [InlineData(60f, false)]
    [InlineData(100f, true)]
    public void ABlockBreaksWhenItsHealthRunsOut(float damage, bool breaks)
    {
        MakeIsland();
        buildHandler.BuildObjectRemotely(5, 0, BlockType.Floor);
        GameObject block = grid.GetNode(5).block;
        // Only the damage arrays are filled: node 5 takes the given damage, and no build or drain
        // is sent.
        PhotonStandIn.Deliver(build.GetComponent<PhotonView>(), "NetworkBuiltObjects",
            new int[0], new float[0], new byte[0], new[] { 5 }, new[] { damage }, new int[0], new float[0]);
        // The node is free at once; the block is gone at the frame's end.
        Assert.Equal(breaks, !grid.GetNode(5).InUse(BlockType.Floor, Direction.Down));
        Frames(1);
        Assert.Equal(breaks, block == null);
    }
}
