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

	void LockAndHide()
	{
	}
}
