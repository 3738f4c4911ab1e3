using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lets Start run in edit mode too, so the Hierarchy updates without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class HideChildGameObjects : MonoBehaviour
{
    //This script serves SimGrave and Tavern. It can be used for other objects as well. Be sure to drag the objects you want hidden throughout this Project into the objectsToHide script.
    public List<Transform> objectsToHide;
    public bool hidden = true;

	// Use this for initialization
	void Start () {
        HideYoKids();
	}

	void OnValidate()
	{
        HideYoKids();
	}

    //this function makes the childen of the gameObject(s) it is attached to invisible when in the play phase of this project's scenes
    void HideYoKids()
    {
        // An empty list changes nothing, including flags set earlier.
        if (objectsToHide.Count > 0)
        {
            if (hidden)
            {
                // Objects are hidden from the Hierarchy window only outside the three listed
                // scenes. In those scenes, or when hidden is false, flags reset to None so the
                // objects reappear. Every entry must be non-null.
                if (SceneManager.GetActiveScene().name != "Launcher")
                {
                    if (SceneManager.GetActiveScene().name != "GameIsland")
                    {
                        if (SceneManager.GetActiveScene().name != "Esports Launcher")
                        {
                            for (int i = 0; i < objectsToHide.Count; i++)
                            {
                                objectsToHide[i].hideFlags = HideFlags.HideInHierarchy;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < objectsToHide.Count; i++)
                            {
                                objectsToHide[i].hideFlags = HideFlags.None;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < objectsToHide.Count; i++)
                        {
                            objectsToHide[i].hideFlags = HideFlags.None;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < objectsToHide.Count; i++)
                    {
                        objectsToHide[i].hideFlags = HideFlags.None;
                    }
                }
            }
            else
            {
                for (int i = 0; i < objectsToHide.Count; i++)
                {
                    objectsToHide[i].hideFlags = HideFlags.None;
                }
            }
        }
    }
}
