using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

// The island's manager: ends the round once at most one player remains and takes everyone back to the lobby
public class GameLogicManager : MonoBehaviour
{
    private RoundOverDisplay roundOverDisplay;
    private PlayersRemainingDisplay playersRemainingDisplay;

    void Start()
    {
        roundOverDisplay = GetComponent<RoundOverDisplay>();
        playersRemainingDisplay = FindObjectOfType<PlayersRemainingDisplay>();
    }

    void Update()
    {
        // -1 means no count has been made (offline there is none), so the round goes on
        int remainingPlayers = playersRemainingDisplay.GetRemainingPlayers();
        if (remainingPlayers != -1 && remainingPlayers <= 1 && !roundOverDisplay.IsRoundOver())
        {
            roundOverDisplay.ShowWinner();
        }
    }

    public void ReturnToLobby()
    {
        StartCoroutine(TotalDisconnect());
    }

    IEnumerator TotalDisconnect()
    {
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        PhotonNetwork.Disconnect();

        while (PhotonNetwork.IsConnected)
        {
            yield return null;
        }

        SceneManager.LoadScene(0);
    }
}
