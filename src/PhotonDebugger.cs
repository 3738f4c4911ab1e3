using System.Collections.Generic;
using UnityEngine;

// Keeps count of the Photon messages this client sends, per category, to see what floods the network
public class PhotonDebugger : MonoBehaviour
{
    public static Dictionary<string, int> numberOfMessages = new Dictionary<string, int>();

    public static void IncrementNumberOfMessages(string category)
    {
        numberOfMessages.TryGetValue(category, out int count);
        numberOfMessages[category] = count + 1;
    }
}
