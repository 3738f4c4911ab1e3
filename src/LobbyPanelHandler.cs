/*
 * Switches the lobby UI between two states. Both hide the join panel and esports lobby and keep
 * the lobby holder visible.
 */
using UnityEngine;

public class LobbyPanelHandler : MonoBehaviour
{
    public GameObject joinPanelHolder;
    public GameObject gameplayHolder;
    public GameObject lobbyHolder;
    public GameObject esportsLobby;
    public GameObject spectatorHolder;

    public void SetInLobbyPanelActive()
    {
        joinPanelHolder.SetActive(false);
        gameplayHolder.SetActive(true);
        lobbyHolder.SetActive(true);
        spectatorHolder.SetActive(false);
        esportsLobby.SetActive(false);
    }

    /// <summary>
    /// Differs from the in-lobby state only by showing the spectator holder instead of the gameplay
    /// holder.
    /// </summary>
    public void SetSpectatorPanelActive()
    {
        joinPanelHolder.SetActive(false);
        gameplayHolder.SetActive(false);
        lobbyHolder.SetActive(true);
        spectatorHolder.SetActive(true);
        esportsLobby.SetActive(false);
    }

}
