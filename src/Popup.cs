using UnityEngine;
using TMPro;

// Popup logic
public class Popup : MonoBehaviour
{
    public bool canReturn = true;
    public bool activePlayTest = false;
    public TextMeshProUGUI messageMesh;

    // sets the message text
    public void SetMessageText(string text)
    {
        // A popup with no message text ignores the call instead of throwing.
        if (!messageMesh)
        {
            return;
        }

        messageMesh.SetText(text);
    }

    // hides the popup
    public void HidePopup()
    {
        this.gameObject.SetActive(false);
    }
}
