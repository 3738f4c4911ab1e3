/*
 * Loads the GameIsland scene, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExploreModeActivate : MonoBehaviour
{
    public void ExploreLevels()
    {
        SceneManager.LoadScene("GameIsland");
    }
}
