// Stand-in for Photon Chat's demo ChatGui, written here: the chat panel that shows one channel at a time.
using UnityEngine;

public class ChatGui : MonoBehaviour
{
    public string selectedChannelName;

    /// <summary>Shows that channel and keeps it as the selected one.</summary>
    public void ShowChannel(string channelName)
    {
        if (string.IsNullOrEmpty(channelName)) return;
        selectedChannelName = channelName;
    }
}
