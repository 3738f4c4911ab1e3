using UnityEngine;

/// <summary>
/// The wand of the old item system, replaced by NewWandScript. Level prefabs may still hold one,
/// and LevelEditor removes those when a level loads.
/// </summary>
public class WandScript : MonoBehaviour
{
}
