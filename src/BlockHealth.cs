using UnityEngine;

/// <summary>
/// Sits on the root of a built block; the block's wall colliders lie two levels below it. When
/// its health runs out the block breaks and its grid node is free again.
/// </summary>
public class BlockHealth : MonoBehaviour
{
    public float health = 100;

    [ReadOnly]
    public GridNode gridNode;

    /// <summary>
    /// Lowers the health by the damage given.
    /// </summary>
    public void SetHealth(float _damage)
    {
        health -= _damage;

        if (health <= 0)
        {
            if (gridNode != null)
            {
                gridNode.RemoveBlock(gameObject);
            }
            Destroy(gameObject);
        }
    }
}
