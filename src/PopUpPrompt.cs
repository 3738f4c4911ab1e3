using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Handles the feedback system in island one
public class PopUpPrompt : MonoBehaviour
{
    /// <summary>
    /// Faded together with the mesh, using alpha relative to the mesh's starting alpha.
    /// </summary>
    public TextMeshProUGUI[] tmps = new TextMeshProUGUI[] { }; // an array of TextMeshPros
    public Image[] images = new Image[] { }; // an array of images

    /// <summary>
    /// Index passed to the island when the player enters; -1 is sent on exit.
    /// </summary>
    public int tootNum = 0; // the number of the toot

    public TutorialIsland island;

    private MeshRenderer mRender;

    IEnumerator Appearing, Disappearing;

    /// <summary>
    /// The mesh's starting alpha is the upper limit of Materialize; the text and images are scaled
    /// to it so they reach full opacity when the mesh does.
    /// </summary>
    private float defaultAlpha, currentAlpha; // default alpha for all features so it can be reverted to at the end of the visibility change

    void Awake()
    {
        island = FindObjectOfType<TutorialIsland>();
        mRender = GetComponent<MeshRenderer>();
        if(mRender)
            defaultAlpha = mRender.material.color.a;
    }

    // if the player has collided with this object, material disappears...
    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Player")
        {
            island.ActivateText(tootNum);
            // The opposite fade is stopped first so two coroutines never write the alpha at once.
            if (Appearing != null)
            {
                StopCoroutine(Appearing);
                Appearing = null;
            }
            Disappearing = Vanish();
            StartCoroutine(Disappearing);
        }
    }

    // Material reappears when leaving it
    void OnTriggerExit(Collider col)
    {
        if (col.tag == "Player")
        {
            island.ActivateText(-1);
            if (Disappearing != null)
            {
                StopCoroutine(Disappearing);
                Disappearing = null;
            }
            Appearing = Materialize();
            StartCoroutine(Appearing);
        }
    }

    // Makes the TextMeshPro elements in the object become visible
    IEnumerator Materialize()
    {
        if (mRender)
        {
            while (mRender.material.color.a < defaultAlpha)
            {
                // Alpha changes by one unit per second, so a mesh at alpha 0.5 takes about half a
                // second to fade in.
                float alpha = mRender.material.color.a + Time.deltaTime;
                if (alpha > defaultAlpha)
                    alpha = defaultAlpha;
                SetAlpha(mRender, alpha);

                foreach (TextMeshProUGUI tmp in tmps)
                    SetAlpha(tmp, alpha/defaultAlpha);

                foreach (Image image in images)
                    SetAlpha(image, alpha / defaultAlpha);

                yield return null;
            }
        }
        yield break;
    }
    
    // Makes the TextMeshPro elements in the object disappear
    IEnumerator Vanish()
    {
        if (mRender)
        {
            while (mRender.material.color.a > 0)
            {
                float alpha = mRender.material.color.a - Time.deltaTime;
                if (alpha < 0)
                    alpha = 0;
                SetAlpha(mRender, alpha);

                foreach (TextMeshProUGUI tmp in tmps)
                    SetAlpha(tmp, alpha / defaultAlpha);

                foreach (Image image in images)
                    SetAlpha(image, alpha / defaultAlpha);

                yield return null;
            }
            Disappearing = null;
        }
        yield break;
    }

    // sets the alpha of the object to defined alpha
    void SetAlpha(MeshRenderer renderer, float _newAlpha)
    {
        if (renderer)
            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, _newAlpha);
    }

    // sets the alpha of the object to defined alpha, this is for the TMP glyphs
    void SetAlpha(TextMeshProUGUI tmp, float _newAlpha)
    {
        if (tmp)
        {
            // The channels are divided by 255 to turn the 0-255 colour values into the 0-1 range
            // that Color takes.
            tmp.faceColor = new Color(tmp.faceColor.r / 255f, tmp.faceColor.g / 255f, tmp.faceColor.b / 255f, _newAlpha);
            tmp.outlineColor = new Color(tmp.outlineColor.r / 255f, tmp.outlineColor.g / 255f, tmp.outlineColor.b / 255f, _newAlpha);
        }
    }

    // sets the alpha of the object to defined alpha, this is for the images
    void SetAlpha(Image image, float _newAlpha)
    {
        if (image)
            image.color = new Color(image.color.r, image.color.g, image.color.b, _newAlpha);
    }
}
