using UnityEngine;

/// <summary>
/// Marks the llama, so MaterialDrainValue drains it as a llama: a fixed 250 energy, three times
/// faster than other objects.
/// </summary>
public class Llama : MonoBehaviour
{
}
