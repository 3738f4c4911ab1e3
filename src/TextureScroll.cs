/*
 * Scrolls one texture on one material of the attached MeshRenderer. It adds uvAnimationRate times
 * frame time to an offset every frame and applies that offset only while the renderer is enabled.
 */
using UnityEngine;

public class TextureScroll : MonoBehaviour
{
    public int materialIndex;
    public Vector2 uvAnimationRate = Vector2.zero;
    public string textureName = "_MainTex";

    private Vector2 uvOffset = Vector2.zero;
    private MeshRenderer thisRenderer;

    void Start()
    {
        thisRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);

        if (thisRenderer.enabled)
        {
            thisRenderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }
}
