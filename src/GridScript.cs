using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The build grid: sizeX by sizeY by sizeZ nodes of nodeSize units, from this transform's position
/// upward. GridHandler fills it node by node; index = x + sizeX * (z + sizeZ * y).
/// </summary>
public class GridScript : MonoBehaviour
{
    public int sizeX = 50;
    public int sizeY = 8;
    public int sizeZ = 50;
    public float nodeSize = 5f;

    [System.NonSerialized]
    public List<GridNode> nodes = new List<GridNode>();

    public int NodeCount { get { return sizeX * sizeY * sizeZ; } }

    /// <summary>
    /// Null for an index outside the grid or a node not built yet.
    /// </summary>
    public GridNode GetNode(int _index)
    {
        if (_index < 0 || _index >= nodes.Count)
        {
            return null;
        }
        return nodes[_index];
    }

    /// <summary>
    /// The node whose cell holds the position, or null outside the grid.
    /// </summary>
    public GridNode GetNodeAtPosition(Vector3 _position)
    {
        Vector3 local = (_position - transform.position) / nodeSize;
        int x = Mathf.FloorToInt(local.x);
        int y = Mathf.FloorToInt(local.y);
        int z = Mathf.FloorToInt(local.z);

        if (x < 0 || y < 0 || z < 0 || x >= sizeX || y >= sizeY || z >= sizeZ)
        {
            return null;
        }
        return GetNode(x + sizeX * (z + sizeZ * y));
    }

    public Vector3 GetNodeCenter(int _index)
    {
        int x = _index % sizeX;
        int z = (_index / sizeX) % sizeZ;
        int y = _index / (sizeX * sizeZ);
        return transform.position + new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) * nodeSize;
    }
}
