using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Copies the SpriteRenderer's animated sprite into a UI Image each frame; both components must sit
/// on the same object.
/// </summary>
public class LoadingScreenAnimation : MonoBehaviour
{
    private Image img;
    private SpriteRenderer sprite;

    // Start is called before the first frame update
    void Start()
    {
        img = GetComponent<Image>();
        sprite = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        img.sprite = sprite.sprite;
    }
}
