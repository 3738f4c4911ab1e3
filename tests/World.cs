using System;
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

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame(deltaTime);
    }
}
