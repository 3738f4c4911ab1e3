using UnityEngine;
using UnityEngine.SceneManagement;

public class HideLayers : MonoBehaviour
{
	[SerializeField]
	bool hideLayers = true;

	// Use this for initialization
	void Start()
	{
		// Runs only when hideLayers is set, both on start and on inspector edits.
		if (hideLayers)
		{
			LockAndHide();
		}
	}

	void OnValidate()
	{
		if (hideLayers)
		{
			LockAndHide();
		}
	}

	// Like HideChildGameObjects: outside the game's own scenes the children are locked and hidden
	// from the Hierarchy; in those scenes they show again.
	void LockAndHide()
	{
		string scene = SceneManager.GetActiveScene().name;
		bool gameScene = scene == "Launcher" || scene == "GameIsland" || scene == "Esports Launcher";
		foreach (Transform child in transform)
		{
			child.gameObject.hideFlags = gameScene ? HideFlags.None : HideFlags.HideInHierarchy | HideFlags.NotEditable;
		}
	}
}
