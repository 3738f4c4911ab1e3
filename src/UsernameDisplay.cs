/*
 * Places a player's display name over their on-screen position while a spectator is watching a
 * player, and scales the font by camera distance. Otherwise the text is emptied.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using UnityEngine.UI;

public class UsernameDisplay : MonoBehaviour {

	private float maxDist = 100;
	private float minDist = 20;

	private float maxSize = 24;
	private float minSize = 16;

	private SpectatorController checkSpectator;

	public TextMeshProUGUI usernameText;
	public PlayerBase myPlayer;

	void Start () {
		usernameText.text = "";
		checkSpectator = FindObjectOfType<SpectatorController>();
	}

    private void LateUpdate()
    {
		if (checkSpectator && checkSpectator.IsCurrentlySpectatingPlayer())
		{
			Vector3 screenPos;

			screenPos = Camera.main.WorldToViewportPoint(transform.position);

			// Only points strictly inside the viewport on both axes are labelled.
			if (screenPos.z > 0 && /*enemies not hit by the camera will return a negative z component*/
			screenPos.x < 1 &&
			screenPos.x > 0 &&
			screenPos.y < 1 &&
			screenPos.y > 0)
			{
				Vector3 screenTextPos = Camera.main.WorldToScreenPoint(transform.position);

				usernameText.transform.position = screenTextPos;

				object _name;
				// The name comes from the owner's "DisplayName" custom property; without it the
				// label stays blank.
				if (myPlayer.photonView.Owner.CustomProperties.TryGetValue("DisplayName", out _name))
				{
					usernameText.text = (string)_name;
					usernameText.fontSize = CheckDistance();
				}
				else
				{
					usernameText.text = "";
				}
			}
			else
			{
				usernameText.text = "";
			}
		}
		else
		{
			usernameText.text = "";
		}
	}

	private float CheckDistance()
	{
		float distance = Vector3.Distance(this.transform.position, Camera.main.transform.position);

		if(distance > maxDist)
		{
			return minSize;
		}
		else if(distance < minDist)
		{
			return maxSize;
		}

		// Font size falls linearly from 24 at distance 20 to 16 at distance 100: the slope is -0.1
		// and the intercept 26, so 60 units gives 20.
		float slope = (minSize - maxSize) / (maxDist - minDist);
		float yIntercept = minSize - (slope * maxDist);

		return (slope * distance) + yIntercept;
	}
}
