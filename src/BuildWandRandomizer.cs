/*
 * Cycles the hue of this object's emission colour, and of the display image when one is assigned,
 * around the colour wheel at full saturation and brightness. An object tagged "Builder Wand"
 * animates while its MeshRenderer is enabled. Any other object animates only while the shared
 * static isActive flag is set, and every instance's Start clears that flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildWandRandomizer : MonoBehaviour
{
    private float h;
    private Color startColor;
    private Color randomColor;
    private Material buildWandMat;

    // Display image on the build wand screen.
    [VariableToggle("displayImage", false)] 
    public Image display;

    [ReadOnly] 
    public bool displayImage;

    public static bool isActive;

    // Start is called before the first frame update
    void Start()
    {
        isActive = false;
        buildWandMat = GetComponent<MeshRenderer>().material;
        h = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if ((isActive && this.gameObject.tag != "Builder Wand") || (GetComponent<MeshRenderer>().enabled && this.gameObject.tag == "Builder Wand"))
        {
            buildWandMat.SetColor("_EmissionColor", Color.HSVToRGB(h, 1, 1, true));

            if (display)
            {
                display.color = Color.HSVToRGB(h, 1, 1, true);
            }

            if (h >= 1)
            {
                h = 0;
            }
            else
            {
                // At 0.0025 per frame a full hue cycle takes about 400 frames, so the speed
                // follows the frame rate rather than elapsed time.
                h += 0.0025f;
            }
        }
    }
}
