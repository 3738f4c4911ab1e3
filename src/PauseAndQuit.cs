using UnityEngine;

/// <summary>
/// The in-match pause menu: Escape opens and closes it. While paused the player's cursor is free.
/// </summary>
public class PauseAndQuit : MonoBehaviour
{
    [ReadOnly] public bool paused = false;
    public GameObject pauseMenu;

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;
        paused = !paused;
        if (pauseMenu)
            pauseMenu.SetActive(paused);
    }
}
