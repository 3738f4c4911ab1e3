/*
 * Each frame, while connected to a Photon room, counts the players whose "remaining" custom
 * property is true. It writes that count to whichever of the gameplay and spectator texts are
 * assigned, and GetRemainingPlayers returns the last count.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

// Shows how many players are left during a match
public class PlayersRemainingDisplay : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until the first frame in a room, and keeps its last value after the room is left.
    /// </summary>
    private int remainingPlayers = -1;

    public TMP_Text playersRemainingGameplayText;
    public TMP_Text playersRemainingSpectatorText;

    // displays player count
    private void Update()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            // loop over players and count how many are remaining
            Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;

            // Reset every frame so the count follows the current properties rather than adding up.
            remainingPlayers = 0;
            foreach (KeyValuePair<int, Player> playerPair in players)
            {
                object isRemaining;
                // Players without the property are not counted, and the cast expects a bool value.
                if (playerPair.Value.CustomProperties.TryGetValue("remaining", out isRemaining) && (bool)isRemaining)
                {
                    remainingPlayers++;
                }
            }

            if (playersRemainingGameplayText)
            {
                playersRemainingGameplayText.SetText(remainingPlayers.ToString());
            }
            
            if (playersRemainingSpectatorText)
            {
                playersRemainingSpectatorText.SetText(remainingPlayers.ToString());
            }
        }
    }

    public int GetRemainingPlayers()
    {
        return remainingPlayers;
    }
}
