/*
 * Colors the tagged player markers on a spectator map while a spectator is watching a player. The
 * M key shows or hides that map outside the two launcher scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class PlayerMarker
{
	public Color markerColor;
	public bool isAssigned;
}

public class SpectatorMarkers : MonoBehaviour
{
	public List<PlayerMarker> playerMarkers;
	public GameObject spectatorMap;
	public GameObject fakeMarker;
	private SpectatorController controller;

	private void Awake()
	{
		controller = FindObjectOfType<SpectatorController>();

		if (controller)
		{
			// With a spectator present the placeholder marker starts invisible.
			fakeMarker.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	void Update()
	{
		if(controller && controller.IsCurrentlySpectatingPlayer())
		{
			fakeMarker.SetActive(false);
			AssignAndDisplayMarkers();
		}

		if (Input.GetKeyDown(KeyCode.M))
		{
			if (SceneManager.GetActiveScene().name != "Launcher")
			{
				if (SceneManager.GetActiveScene().name != "Esports Launcher")
				{
					spectatorMap.SetActive(!spectatorMap.activeInHierarchy);
				}
			}
		}
	}

	void AssignAndDisplayMarkers()
	{
		GameObject[] markerObjects = GameObject.FindGameObjectsWithTag("Player Marker");

		if (markerObjects == null) { return; }

		for (int i = 0; i < markerObjects.Length; i++)
		{
			// Marker object i takes color i from playerMarkers, so the list needs at least as many
			// entries as there are tagged objects; isAssigned makes each color apply only once.
			if(!playerMarkers[i].isAssigned)
			{
				markerObjects[i].GetComponent<SpriteRenderer>().color = playerMarkers[i].markerColor;
				playerMarkers[i].isAssigned = true;
				markerObjects[i].GetComponent<SpriteRenderer>().enabled = true;
			}
		}
	}
}
