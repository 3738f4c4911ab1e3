/*
 * Exposes one public MeshRenderer field and has no behaviour of its own.
 */
using UnityEngine;

public class DisplayPotion : MonoBehaviour
{
    public MeshRenderer mesh;
}
