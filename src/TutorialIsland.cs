using UnityEngine;

// The tutorial island's prompt texts: one is shown at a time, the one for the prompt the player stands in
public class TutorialIsland : MonoBehaviour
{
    public GameObject[] texts;

    // shows the text at index; -1 shows none
    public void ActivateText(int index)
    {
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].SetActive(i == index);
        }
    }
}
