using UnityEngine;

/// <summary>
/// The emote wheel. toggleWheel: the wheel is open, so the player stands still with a free cursor.
/// emoteActive: an emote plays, so the body keeps its facing until the next key press ends it.
/// </summary>
public class AnimationWheel : MonoBehaviour
{
    public static bool toggleWheel = false;
    public static bool emoteActive = false;
}
