using UnityEngine;

/// <summary>
/// The item part of the HUD. lootChestDisplay is the chest the local player stands at, whose open
/// prompt is shown; null when there is none.
/// </summary>
public class ItemUI : MonoBehaviour
{
    [ReadOnly] public GameObject lootChestDisplay;
}
