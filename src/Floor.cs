/*
 * Grid floor piece: Validate accepts a node when no floor fills its downward slot and either the
 * node is usable or a neighbour check passes, and CreateBlock claims that slot.
 */
using UnityEngine;

public class Floor : GridObject
{
    GridScript GridBase
    {
        get { return grid; }
    }

    public override void CreateBlock(GridNode node, Vector3 rotation)
    {
        base.CreateBlock(node, rotation);
        // Registers the last created block under the floor type and downward direction, the same
        // pair Validate passes to InUse.
        node.AddNodeUseCase(BlockType.Floor, Direction.Down, LastCreatedBlock);

        blockType = BlockType.Floor;
    }

    public override void RotateGizmo(KeyCode inputKey, Transform camera)
    {
        base.RotateGizmo(inputKey, camera);
    }

    public override bool Validate(GridNode gridNode, Transform gizmo)
    {
        GridNode currentNode = gridNode;
        bool hasNeighbour = currentNode != null && currentNode.HasNeighbour(gizmo, GridBase, GetBlockType()).isAvailable;
        bool block = currentNode != null && currentNode.InUse(BlockType.Floor, Direction.Down);

        if (currentNode != null)
        {
            // Both branches require !block, so an occupied slot always fails; for example, an
            // unusable node with an available neighbour still passes.
            if (currentNode.isUsable && !block ||
                hasNeighbour && !block)
            {
                return true;
            }
        }

        return false;
    }

    public override BlockType GetBlockType()
    {
        return BlockType.Floor;
    }
}
