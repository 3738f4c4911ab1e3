using System.Collections;
using Photon.Pun;
using TMPro;
using UnityEngine;

// Shows who is in the lobby and counts down to the match start the launcher was given
public class LobbyUI : MonoBehaviour
{
    public Launcher launcher;

    public TMP_Text playerCountText;
    public TMP_Text spectatorCountText;
    public TMP_Text countdownText;

    // Set by the launcher when the match start is called off; the countdown stops on it
    public bool cancelCountdown;

    void Update()
    {
        if (PhotonNetwork.InRoom)
        {
            playerCountText.SetText(launcher.GetTotalPlayers() + " / " + launcher.maxPlayersPerRoom);
            spectatorCountText.SetText(launcher.GetTotalSpectators() + " / " + launcher.maxSpectatorsPerRoom);
        }
    }

    // counts down to the launcher's match start time, then starts the match
    public IEnumerator CountdownToStart()
    {
        cancelCountdown = false;

        // A start time of -1 means the start was reset, which ends the wait as well
        while (!cancelCountdown && PhotonNetwork.Time < launcher.GetMatchStartTime())
        {
            countdownText.SetText("Match starts in " + Mathf.CeilToInt((float)(launcher.GetMatchStartTime() - PhotonNetwork.Time)));
            yield return null;
        }

        if (cancelCountdown || launcher.GetMatchStartTime() < 0)
        {
            cancelCountdown = false;
            countdownText.SetText("");
            yield break;
        }

        countdownText.SetText("Starting...");
        launcher.StartMatch();
    }
}
