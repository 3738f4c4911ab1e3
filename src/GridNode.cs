using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the build grid. A block takes up one side of the node (a floor its Down side), so
/// a node can hold one block per block type and side.
/// </summary>
public class GridNode
{
    /// <summary>
    /// What HasNeighbour found: whether a neighbouring node holds a block of the type, and which.
    /// </summary>
    public struct Neighbour
    {
        public bool isAvailable;
        public GridNode node;
    }

    public int index;
    public Vector3 center;
    // The last block created on this node.
    public GameObject block;
    // Ground lies in the lower half of the node, so a block can stand here on its own.
    public bool isUsable;

    private Dictionary<(BlockType, Direction), GameObject> m_useCases;

    public GridNode(int _index, Vector3 _center, bool _isUsable)
    {
        index = _index;
        center = _center;
        isUsable = _isUsable;
    }

    /// <summary>
    /// A side counts as used while the block placed there still exists.
    /// </summary>
    public bool InUse(BlockType _type, Direction _direction)
    {
        return m_useCases != null && m_useCases.TryGetValue((_type, _direction), out GameObject _block) && _block;
    }

    public void AddNodeUseCase(BlockType _type, Direction _direction, GameObject _block)
    {
        if (m_useCases == null)
        {
            m_useCases = new Dictionary<(BlockType, Direction), GameObject>();
        }
        m_useCases[(_type, _direction)] = _block;
    }

    /// <summary>
    /// Frees every side the given block took up.
    /// </summary>
    public void RemoveBlock(GameObject _block)
    {
        if (m_useCases != null)
        {
            foreach (var key in new List<(BlockType, Direction)>(m_useCases.Keys))
            {
                if (m_useCases[key] == _block)
                {
                    m_useCases.Remove(key);
                }
            }
        }
        if (block == _block)
        {
            block = null;
        }
    }

    /// <summary>
    /// Looks at the four nodes beside this one, along the gizmo's forward and right, for a block
    /// of the given type lying on the same side (a floor to build out from).
    /// </summary>
    public Neighbour HasNeighbour(Transform _gizmo, GridScript _grid, BlockType _type)
    {
        Vector3 forward = new Vector3(_gizmo.forward.x, 0, _gizmo.forward.z).normalized;
        Vector3 right = new Vector3(_gizmo.right.x, 0, _gizmo.right.z).normalized;
        Vector3[] sides = { forward, -forward, right, -right };

        foreach (Vector3 side in sides)
        {
            GridNode _node = _grid.GetNodeAtPosition(center + side * _grid.nodeSize);
            if (_node != null && _node != this && _node.InUse(_type, Direction.Down))
            {
                return new Neighbour { isAvailable = true, node = _node };
            }
        }
        return new Neighbour { isAvailable = false, node = null };
    }
}
