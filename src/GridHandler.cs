using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Builds the grid's nodes over several frames once the level is generated. While it runs,
/// initializing is set and the local player's "loading" property is true, so StartMatch,
/// CircleScript and Build wait for it.
/// </summary>
public class GridHandler : MonoBehaviour
{
    public static bool initializing;

    public GridScript grid;

    [Tooltip("Nodes built per frame before yielding")]
    public int nodesPerFrame = 1000;

    // Set from the level's start, so what waits for the grid does not run before it has begun.
    void Awake()
    {
        initializing = true;
    }

    public IEnumerator InitializeGrid()
    {
        initializing = true;
        SetLoading(true);

        grid.nodes = new List<GridNode>(grid.NodeCount);
        for (int i = 0; i < grid.NodeCount; i++)
        {
            Vector3 center = grid.GetNodeCenter(i);
            // Ground within the lower half of the node lets a block stand on it.
            bool isUsable = Physics.Raycast(center, Vector3.down, grid.nodeSize / 2f);
            grid.nodes.Add(new GridNode(i, center, isUsable));

            if ((i + 1) % nodesPerFrame == 0)
            {
                yield return null;
            }
        }

        initializing = false;
        SetLoading(false);
    }

    // The room waits for every player whose "loading" property is true.
    void SetLoading(bool _loading)
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer != null)
        {
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "loading", _loading } });
        }
    }
}
