/*
 * The login screen is gated on a version check. A client already logged in to PlayFab skips the
 * check and fetches stats. Otherwise a JSON file holding the server's version is downloaded and
 * compared with the client's, field by field. A current or newer client gets the login canvas and
 * an older one the out-of-date canvas. A failed request still shows login, with an error raised on
 * the debug channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using UnityEngine.Networking;

public class LoginLoader : MonoBehaviour
{
    [Header("Canvases")]
    public GameObject loadingCanvas;
    public GameObject loginCanvas;
    public GameObject oldVersionCanvas;

    [Header("Retrieved Stats")]
    public PlayerStats playerStats;

    [Header("Debug")]
    [SerializeField] private DebugChannelSO m_debugChannel; 
    
    private string _clientVersion = "2022_06_18";

    private void Awake()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            // The canvases are not switched on this path.
            playerStats.GetPlayerStats();
        }
        else
        {
            StartCoroutine(CheckGameVersion());
        }
    }

    IEnumerator CheckGameVersion()
    {
        UnityWebRequest www = UnityWebRequest.Get("https://game-studio.example/files/battle-royale-version.json");
        
        www.SendWebRequest();

        // The request is polled once a frame until it finishes.
        while (!www.isDone)
        {
            yield return null;
        }

        // A failed request or a body that is not JSON leaves no server version.
        GameVersion serverGameVersion = null;
        if (www.error == null)
        {
            try { serverGameVersion = JsonUtility.FromJson<GameVersion>(www.downloadHandler.text); }
            catch (ArgumentException) { }
        }
        www.Dispose();

        if (serverGameVersion == null)
        {
            if(m_debugChannel)m_debugChannel.Raise(this, new string[]{"Web request failed!", "Unable to verify server version. Client may be out of date.", "Please download the most recent build from https://files.game-studio.example/builds/latest"}, DebugChannelSO.Severity.Error);
            SetActiveCanvas(loginCanvas);
            yield break;
        }
        else if (serverGameVersion.version.Contains("."))
        {
            if(m_debugChannel)m_debugChannel.Raise(this, new string[]{"Client version validated!", "Server version still using old naming conventions."}, DebugChannelSO.Severity.Log);
            SetActiveCanvas(loginCanvas);
            yield break;
        }
        else
        {
            string s = serverGameVersion.version;
            string[] seasonVersion = s.Split('_');
            string[] clientGameVersion = _clientVersion.Split('_');

            if (clientGameVersion.Length != 3 || seasonVersion.Length != 3)
            {
                if(m_debugChannel)m_debugChannel.Raise(this, new string[]{"Client version failed to validate!", "Client and Server versions do not use the same naming conventions."}, DebugChannelSO.Severity.Log);
                SetActiveCanvas(oldVersionCanvas);
                yield break;
            }
            
            // Compares numbers from the left, and the first part that differs decides. For
            // example, server 3_1_0 against client 3_0_9: the first parts are equal and then 1 >
            // 0, so the client is out of date. Server 2_9_9 against client 3_0_0 stops at 2 < 3
            // and is accepted.
            for (int i = 0; i < 3; i++)
            {
                if (int.Parse(seasonVersion[i]) > int.Parse(clientGameVersion[i]))
                {
                    if(m_debugChannel)m_debugChannel.Raise(this, new string[]{"Client version failed to validate!", "Please update to the latest version."}, DebugChannelSO.Severity.Error);
                    SetActiveCanvas(oldVersionCanvas);
                    yield break;
                }

                if (int.Parse(seasonVersion[i]) < int.Parse(clientGameVersion[i]))
                {
                    break;
                }
            }
            
            if (m_debugChannel) m_debugChannel.Raise(this, new string[]{"Client version validated!", "Server version: " + s + " | Client version: " + _clientVersion}, DebugChannelSO.Severity.Log);
            SetActiveCanvas(loginCanvas);
        }
    }

    void SetActiveCanvas(GameObject canvas)
    {
        // Shows only the canvas passed in; passing any other object hides all three.
        loadingCanvas.SetActive(canvas == loadingCanvas);
        loginCanvas.SetActive(canvas == loginCanvas);
        oldVersionCanvas.SetActive(canvas == oldVersionCanvas);
    }

    public void GoToDownloadPage()
    {
        Application.OpenURL("https://www.game-studio.example/esports");
    }
}

/// <summary>
/// Shape of the downloaded JSON: JsonUtility fills version from a field of the same name.
/// </summary>
[Serializable]
public class GameVersion
{
    public string version;
}
