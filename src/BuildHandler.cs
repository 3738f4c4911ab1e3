using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places blocks for the local player while the build wand is out: keeps the current block's
/// gizmo on the grid node the camera aims at, and builds there when Build passes on the input.
/// Builds and damage from other clients come in by grid index.
/// </summary>
public class BuildHandler : MonoBehaviour
{
    public GridScript grid;

    [Tooltip("The blocks that can be built; currentBlock picks one")]
    public List<GridObject> blocks;
    public int currentBlock;

    [Tooltip("How far from the camera a block can be placed")]
    public float buildDistance = 15f;
    public KeyCode rotateKey = KeyCode.R;

    private GridNode m_currentNode;

    /// <summary>
    /// True while the local player is in build mode; the gizmo shows only then.
    /// </summary>
    public bool UpdateBuildHandling()
    {
        PlayerBase player = PlayerBase.GetLocalPlayer();
        GridObject block = GetCurrentBlock();
        bool building = player && player.Building && !player.Defeated && block;

        if (block && block.blockGizmo)
        {
            block.blockGizmo.SetActive(building);
        }

        if (!building)
        {
            m_currentNode = null;
            return false;
        }

        // The aimed point is just in front of what the screen centre looks at, or the end of the
        // build reach when nothing is that close.
        Camera cam = Camera.main;
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        Vector3 point = ray.origin + ray.direction * buildDistance;
        if (Physics.Raycast(ray, out RaycastHit hit, buildDistance))
        {
            point = hit.point + hit.normal * 0.01f;
        }

        m_currentNode = grid.GetNodeAtPosition(point);
        if (m_currentNode != null)
        {
            block.blockGizmo.transform.position = m_currentNode.center;
        }
        block.RotateGizmo(rotateKey, cam.transform);

        return true;
    }

    /// <summary>
    /// Builds the current block on the aimed node if it fits there and the player has the energy
    /// it costs, which is spent.
    /// </summary>
    public bool OnBuildInput()
    {
        GridObject block = GetCurrentBlock();
        PlayerBase player = PlayerBase.GetLocalPlayer();
        if (m_currentNode == null || !block || !player)
        {
            return false;
        }

        Transform gizmo = block.blockGizmo.transform;
        if (!block.Validate(m_currentNode, gizmo) || !player.BuildEnergies.HasEnoughEnergy(block.coasts))
        {
            return false;
        }

        player.BuildEnergies.SubtractFromList(block.coasts);
        block.CreateBlock(m_currentNode, gizmo.eulerAngles);
        return true;
    }

    public GridNode GetGridNode()
    {
        return m_currentNode;
    }

    public GridObject GetCurrentBlock()
    {
        if (currentBlock < 0 || currentBlock >= blocks.Count)
        {
            return null;
        }
        return blocks[currentBlock];
    }

    public float GetRotation()
    {
        return GetCurrentBlock().blockGizmo.transform.eulerAngles.y;
    }

    /// <summary>
    /// A block another client built, from its batched RPC. A node side already holding that block
    /// type is left alone.
    /// </summary>
    public void BuildObjectRemotely(int index, float rotation, BlockType type)
    {
        GridNode node = grid.GetNode(index);
        GridObject block = blocks.Find(b => b && b.GetBlockType() == type);
        if (node == null || !block || node.InUse(type, Direction.Down))
        {
            return;
        }

        block.CreateBlock(node, new Vector3(0, rotation, 0));
    }

    public void DoDamageToBuiltObject(int index, float damage)
    {
        GridNode node = grid.GetNode(index);
        if (node == null || !node.block)
        {
            return;
        }

        BlockHealth health = node.block.GetComponent<BlockHealth>();
        if (health)
        {
            health.SetHealth(damage);
        }
    }
}
