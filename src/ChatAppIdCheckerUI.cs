/*
 * Each frame, in edit mode too, shows a red warning in Description while the PhotonServerSettings
 * Chat AppId is null or empty, and clears it otherwise.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour
{
    public Text Description;

    public void Update()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
        {
            this.Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
        }
        else
        {
            this.Description.text = string.Empty;
        }
    }
}
