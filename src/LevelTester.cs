/*
 * Spawns a test player prefab locally, with no networking, so levels can be previewed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Script to help load Test Players in when previewing levels without connecting to PUN.
public class LevelTester : MonoBehaviour
{
    public GameObject testPlayer;
    
    void Start()
    {
        if (testPlayer != null)
        {
            // The Tutorial Island scene has its own spawn point; every other scene spawns above
            // the centre.
            Instantiate(testPlayer, SceneManager.GetActiveScene().name == "Tutorial Island" ? new Vector3(-146f, 0f, -193f) : new Vector3(0f, 200, 0f), Quaternion.identity);
        }
        else
        {
            DebugChannelSO.OverrideRaise(this.ToString(), new string[]{"There is no Test Player.", "Please attach a Test Player prefab to this script."}, Color.red, DebugChannelSO.Severity.Error);
        }
    }
}
