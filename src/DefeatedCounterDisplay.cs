using TMPro;
using UnityEngine;

// Shows how many players this client has defeated during the match
public class DefeatedCounterDisplay : MonoBehaviour
{
    public int defeatedPlayersCount = 0;

    public TMP_Text defeatedCounterText;

    public int GetDefeatedPlayersCount()
    {
        return defeatedPlayersCount;
    }

    public void SetDefeatedPlayersCount(int count)
    {
        defeatedPlayersCount = count;
        defeatedCounterText.SetText(defeatedPlayersCount.ToString());
    }
}
