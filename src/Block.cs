/*
 * Abstract base for placeable blocks: subclasses judge placement through Validate, and CreateBlock
 * spawns the block's prefab at a grid node's center.
 */
using UnityEngine;

public abstract class Block : MonoBehaviour
{
    public GameObject blockObject;
    public GameObject blockGizmo;

    [HideInInspector]
    public GameObject createdBlock;

    [HideInInspector]
    public int directions;

    public int coasts;
    public GridScript grid;

    public abstract bool Validate(GridNode gridNode, Transform gizmo);
    public virtual void CreateBlock(GridNode node, Quaternion rotation)
    {
        createdBlock = Instantiate(blockObject, node.center, rotation);
        // Stores the spawned instance on the node, replacing any block reference the node held.
        node.block = createdBlock;
    }
}
