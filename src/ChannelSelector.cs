/*
 * Holds a chat channel name and shows it in the child Text. On click it asks the scene's ChatGui
 * to show that channel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
    public string Channel;

    public void SetChannel(string channel)
    {
        Channel = channel;
        this.GetComponentInChildren<Text>().text = this.Channel;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameObject.FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
    }
}
