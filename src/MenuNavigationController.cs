using UnityEngine;

/// <summary>
/// Moves the login scene between its canvases: once a player has signed in or signed up, the login
/// canvas closes and the main menu opens.
/// </summary>
public class MenuNavigationController : MonoBehaviour
{
    public GameObject loginCanvas;
    public GameObject menuCanvas;

    public void LoginToMenu()
    {
        loginCanvas.SetActive(false);
        menuCanvas.SetActive(true);
    }
}
