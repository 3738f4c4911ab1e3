using System;
using Photon.Pun;
using Xunit;
using UnityEngine;

// The stand-ins hold static state: the tests run one at a time, each from a reset world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    protected World()
    {
        EngineHost.Reset();
        Photon.Pun.PhotonStandIn.Reset();
        PlayFab.PlayFabStandIn.Reset();
    }

    public virtual void Dispose() { }

    /// <summary>A new active GameObject in the scene with the given components, as a scene file would hold it.</summary>
    protected static GameObject Make(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A new GameObject under `parent`, at its origin, with the given components.</summary>
    protected static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A networked player at `at`: PlayerBase with its drain beam, hands, neck and build wand; woken unless `wake` is false.</summary>
    protected static PlayerBase MakePlayer(string name, Vector3 at, bool wake = true)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.tag = "Player";
        go.transform.position = at;
        go.AddComponent<PhotonView>();
        go.AddComponent<Animator>();
        go.AddComponent<CharacterController>();
        var pb = go.AddComponent<PlayerBase>();
        pb.DrainBeam = Child(go, "Drain Beam", typeof(LineRenderer)).GetComponent<LineRenderer>();
        pb.LeftHand = Child(go, "Left Hand").transform;
        pb.RightHand = Child(go, "Right Hand").transform;
        pb.NeckPivot = Child(go, "Neck");
        pb.BuildWand = Child(go, "Build Wand", typeof(MeshRenderer));
        pb.BuildWand.tag = "Builder Wand";
        go.SetActive(wake);
        return pb;
    }

    /// <summary>GameIsland's generator on a 4x1x4 grid, with the assets it checks for: nine small levels, a wand,
    /// a hair style, a hair colour and a skin unless given.</summary>
    protected static GameGenerator MakeGenerator(int nodesPerFrame = 1000, GameObject[] levels = null, Material hairColor = null, params Texture[] skins)
    {
        var go = new GameObject("Game Generator");
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        var grid = go.AddComponent<GridScript>();
        grid.sizeX = grid.sizeZ = 4;
        grid.sizeY = 1;
        var handler = go.AddComponent<GridHandler>();
        handler.grid = grid;
        handler.nodesPerFrame = nodesPerFrame;
        var gen = go.AddComponent<GameGenerator>();
        gen.gridHandler = handler;
        if (levels == null) for (int i = 0; i < 9; i++) gen.generator.levels.Add(EngineHost.MakePrefab(new GameObject("Level " + i)));
        else gen.generator.levels.AddRange(levels);
        gen.generator.wands.Add(EngineHost.MakePrefab(new GameObject("Wand")));
        gen.generator.hairStyles.Add(EngineHost.MakePrefab(Make("Hair", typeof(MeshRenderer))));
        gen.generator.hairColors.Add(hairColor ?? new Material(Shader.Find("Standard")));
        gen.generator.playerTextures.AddRange(skins.Length > 0 ? skins : new[] { new Texture() });
        go.SetActive(true);
        return gen;
    }

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame(deltaTime);
    }
}
