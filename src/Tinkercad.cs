using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A model imported from Tinkercad: one child mesh per colour. Collects the child renderers and
/// their colours in Awake, so MaterialDrainValue can drain them by colour when it starts.
/// </summary>
public class Tinkercad : MonoBehaviour
{
    [ReadOnly] public MeshRenderer[] rends;
    [ReadOnly] public List<Color> totalColors;

    void Awake()
    {
        // Only direct children count; MaterialDrainValue reads child i for renderer i.
        List<MeshRenderer> childRends = new List<MeshRenderer>();
        totalColors = new List<Color>();
        foreach (Transform child in transform)
        {
            MeshRenderer rend = child.GetComponent<MeshRenderer>();
            if (rend)
            {
                childRends.Add(rend);
                totalColors.Add(rend.sharedMaterial.color);
            }
        }
        rends = childRends.ToArray();
    }
}
