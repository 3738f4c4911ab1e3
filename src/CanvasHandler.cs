/*
 * Shows exactly one of three canvases at a time. On start, when connected to Photon, it reads the
 * local player's IsSpectator custom property and picks the spectator or gameplay canvas.
 * SetCanvasAsActive can switch it later, for example to game over.
 */
using UnityEngine;
using Photon.Pun;

public class CanvasHandler : MonoBehaviour
{
    public GameObject gameplayCanvas;
    public GameObject spectatorCanvas;
    public GameObject gameoverCanvas;

    public enum CanvasType
    {
        Gameplay,
        Spectator,
        GameOver
    }

    void Start()
    {
        // Stays false when offline or when the property is missing, so those cases show the
        // gameplay canvas.
        bool isSpectator = false;

        if (PhotonNetwork.IsConnected)
        {
            object isSpectatorProp;
            if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("IsSpectator", out isSpectatorProp))
            {
                // Assumes the stored value is a bool; any other type makes this cast throw.
                isSpectator = (bool)isSpectatorProp;
            }
        }

        if (isSpectator)
        {
            SetCanvasAsActive(CanvasType.Spectator);
        }
        else
        {
            SetCanvasAsActive(CanvasType.Gameplay);
        }
    }

    public void SetCanvasAsActive(CanvasType type)
    {
        GameObject activeCanvas = GetCanvasObjectFromType(type);

        // Each canvas is compared against the chosen one, so every call also hides the other two.
        gameplayCanvas.SetActive(activeCanvas == gameplayCanvas);
        spectatorCanvas.SetActive(activeCanvas == spectatorCanvas);
        gameoverCanvas.SetActive(activeCanvas == gameoverCanvas);
    }

    private GameObject GetCanvasObjectFromType(CanvasType type)
    {
        switch (type)
        {
            case CanvasType.Gameplay:
                return gameplayCanvas;

            case CanvasType.Spectator:
                return spectatorCanvas;

            case CanvasType.GameOver:
                return gameoverCanvas;

            // Any value outside the enum falls back to the gameplay canvas.
            default:
                return gameplayCanvas;
        }
    }
}
