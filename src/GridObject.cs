using UnityEngine;

/// <summary>
/// A block placed on the build grid. Creates the block with its rotation as euler angles and hands
/// the node to the block's BlockHealth; the gizmo shows where it goes.
/// </summary>
public abstract class GridObject : Block
{
    [ReadOnly]
    public BlockType blockType;

    [HideInInspector]
    public GameObject LastCreatedBlock;

    // Quarter turns added with the rotate key.
    private int m_turns;

    public virtual void CreateBlock(GridNode node, Vector3 rotation)
    {
        base.CreateBlock(node, Quaternion.Euler(rotation));
        LastCreatedBlock = createdBlock;

        BlockHealth health = createdBlock.GetComponent<BlockHealth>();
        if (health)
        {
            health.gridNode = node;
        }
    }

    /// <summary>
    /// Turns the gizmo with the camera in quarter turns; each press of the key adds a quarter turn.
    /// </summary>
    public virtual void RotateGizmo(KeyCode inputKey, Transform camera)
    {
        if (Input.GetKeyDown(inputKey))
        {
            m_turns = (m_turns + 1) % 4;
        }

        float yaw = Mathf.Round(camera.eulerAngles.y / 90f) * 90f + m_turns * 90f;
        blockGizmo.transform.rotation = Quaternion.Euler(0, yaw % 360f, 0);
    }

    public abstract BlockType GetBlockType();
}
