using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

// Shows the results of a round
public class RoundOverDisplay : MonoBehaviour
{
    private bool roundOver = false;

    public CanvasHandler canvasHandler;
    public DefeatedCounterDisplay defeatedCounterDisplay;

    public TMP_Text resultText;

    public bool IsRoundOver()
    {
        return roundOver;
    }

    // determines who won the round and displays results
    public void ShowWinner()
    {
        // Guards against repeat calls so results are shown and the stats are recorded once per
        // round.
        if (roundOver)
        {
            return;
        }
        roundOver = true;
        

        // The first player still flagged "remaining" is taken as the winner; if there is none, the
        // lookup below returns null and the round ends with no winner.
        Player winningPlayer = GetWinningPhotonPlayer();
        if (winningPlayer == null)
        {
            Debug.LogError("no photonView found");
        }

        PlayerBase playerBase = GetWinningPlayerBase(winningPlayer);
        StartCoroutine(DisplayResults(playerBase));
    }

    // displays the results of the round
    private IEnumerator DisplayResults(PlayerBase player)
    {
        // wait a few seconds
        yield return new WaitForSecondsRealtime(3);
        
        // The cursor is freed so the game-over canvas can be clicked.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        canvasHandler.SetCanvasAsActive(CanvasHandler.CanvasType.GameOver);

        if (player)
        {
            // disable the player model
            player.Spectating = true;
        }

        // add wins and matches complete to leaderboards
        string resultString = "";
        // When the match never started, nothing is recorded and only the explanation is shown.
        if (StartMatch.matchStarted == true)
        {
            // if local
            if (player && player.photonView && player.photonView.IsMine)
            {
                PlayfabCloudScriptAPI.SetWins(1);
                resultString += "#1\nCongratulations!";
            }
            else
            {
                bool isSpectator = false;

                object value;
                if (PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("IsSpectator", out value))
                {
                    isSpectator = (bool)value;
                }


                // Spectators see the winner's name; players who lost see the consolation line
                // instead.
                if (isSpectator)
                {
                    // display who won
                    if (player && player.photonView && player.photonView.Owner.CustomProperties.TryGetValue("DisplayName", out value))
                    {
                        resultString += (string)value + " wins!";
                    }
                }
                else
                {
                    resultString += "Better luck next time!";
                }
            }
            // Every client in a started match records one completed match and the number of
            // players it defeated.
            PlayfabCloudScriptAPI.SetCompletedMatch(1);
            PlayfabCloudScriptAPI.SetDefeats(defeatedCounterDisplay.defeatedPlayersCount);
        }
        else
        {
            resultString = "You can't start a match without any players!";
        }

        // set the result text
        if (resultText)
        {
            resultText.SetText(resultString);
        }

        // after auto return timeout
        yield return new WaitForSecondsRealtime(30);
        // return to lobby
        GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameLogicManager>().ReturnToLobby();
    }

    // gets the photon player object of the person who won
    private Player GetWinningPhotonPlayer()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            // test all photon players to find the one that won
            Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;
            foreach(KeyValuePair<int, Player> playerPair in players)
            {
                object isRemaining;
                if (playerPair.Value.CustomProperties.TryGetValue("remaining", out isRemaining) && (bool)isRemaining)
                {
                    return playerPair.Value;
                }
            }
        }

        return null;
    }

    // gets the gamelogic base player for the given photon player
    private PlayerBase GetWinningPlayerBase(Player photonPlayer)
    {
        if (photonPlayer == null)
        {
            Debug.LogError("not supplied a photonPlayer!");
            return null;
        }
        
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players)
        {
            // for each player object that has a PlayerBase
            PlayerBase playerBase = player.GetComponent<PlayerBase>();
            // The scene object is matched to the Photon player by actor number.
            if ((playerBase.photonView != null && playerBase.photonView.OwnerActorNr == photonPlayer.ActorNumber))
            {
                return playerBase;
            }
        }
        Debug.LogError("could not find winning player!");
        return null;
    }
}
