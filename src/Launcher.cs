/*
 * Matchmaking on Photon runs on a version string that separates players by class code or
 * quickplay. The client joins a random room whose slot-availability properties admit its chosen
 * role, or creates one. On joining, the master client seeds the island through GameGenerator;
 * players spawn a networked avatar, while spectators wait for one to follow. As people arrive and
 * leave, the master keeps the slot properties in step with the player and spectator counts. Match
 * start is a Photon time sent by buffered RPC, with -1 meaning no countdown, and StartMatch moves
 * everyone to the island scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

/// <summary>
/// Launcher allows to quickly connect to the configured Photon Cloud Region and join a random or a new room.
/// </summary>
public class Launcher : MonoBehaviourPunCallbacks
{
    #region Enums

    public enum CloudRegion
    {
        USEast,
        USWest,
        Europe,
        CanadaEast
    }

    #endregion
    
    #region Private Serializable Fields

    /// <summary>
    /// Chooses which entry of cloudRegionTokens is pinned as the fixed region in Awake.
    /// </summary>
    public CloudRegion cloudRegion;

    [SerializeField] public GameObject rotCamera;
    
    #endregion

    #region Private Fields


    /// <summary>
    /// This client's version number. Users are separated from each other by gameVersion (which allows you to make breaking changes).
    /// </summary>
    private string _gameVersion = "2022_06_18";
    
    // For quick testing: 
    public GameObject testPlayer;

    public bool testPlay;
    
    /// <summary>
    /// Together with maxSpectatorsPerRoom, this sets the room size: 9 + 1 gives 10 places in total.
    /// </summary>
    public int maxPlayersPerRoom = 9;

    public int maxSpectatorsPerRoom = 1;

    public bool joinAsSpectator;

    /// <summary>
    /// Recounted from the room's IsSpectator properties by CountPeopleInRoom.
    /// </summary>
    int totalPlayers;
    int totalSpectators;

    public TMP_InputField classIDField;

    public TMP_Text joinErrorMessage;

    public LobbyPanelHandler handler;

    public LobbyUI lobbyUI;

    /// <summary>
    /// -1 means no start is scheduled; otherwise it is a PhotonNetwork.Time value.
    /// </summary>
    public float matchStartTime = -1;
    
    #endregion


    #region Public Methods

    public GameGenerator gameGenerator;

    private void Awake()
    {
        totalPlayers = 0;
        totalSpectators = 0;
        joinAsSpectator = false;
        
        // Lets other clients follow the master's PhotonNetwork.LoadLevel in StartMatch.
        PhotonNetwork.AutomaticallySyncScene = true;

        // Chest numbering restarts whenever a launcher loads.
        LootRandomizer.CurrentChestIndex = 0;

        var regionTokenString = "us";
        // TryGetValue overwrites the "us" default. On a hit, the region is written into the loaded
        // PhotonServerSettings asset before any connection is made.
        if (cloudRegionTokens.TryGetValue(cloudRegion, out regionTokenString))
        {
            var photonServerSettings = (ServerSettings)Resources.Load("PhotonServerSettings", typeof(ServerSettings));
            photonServerSettings.AppSettings.FixedRegion = regionTokenString; // hard on the code...
        }
    }

    /// <summary>
    /// Start the connection process.
    /// - If already connected, we attempt joining a random room
    /// - if not yet connected, Connect this application instance to Photon Cloud Network
    /// </summary>
    public void Connect()
    {
        if (PhotonNetwork.IsConnected)
        {
            // The player's role and display name go on the local player, so CountPeopleInRoom can
            // sort players from spectators.
            Hashtable isSpectatorCustomProp = new Hashtable()
            {
                {"IsSpectator", joinAsSpectator},
                {"DisplayName", PersistentData.localPlayerData.username}
            };

            PhotonNetwork.LocalPlayer.SetCustomProperties(isSpectatorCustomProp);
            
            Hashtable roomSlotAvailableCustomProps = new Hashtable()
            {
                {(joinAsSpectator ? "spectator_slots_availabile" : "player_slots_availabile"), true}
            };

            // Matches only rooms whose slot property for this role is true and whose size equals
            // players plus spectators. If none matches, OnJoinRandomFailed creates one.
            PhotonNetwork.JoinRandomRoom(roomSlotAvailableCustomProps, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
        }
        else
        {
            var photonServerSettings = (ServerSettings)Resources.Load("PhotonServerSettings", typeof(ServerSettings));
            // Clients whose AppVersion differs do not see each other's rooms.
            photonServerSettings.AppSettings.AppVersion = _gameVersion;

            PhotonNetwork.ConnectUsingSettings();
        }
    }

    /// <summary>
    /// Called after the connection to the master is established and authenticated.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster() was called by PUN");

        // Same join as the connected branch of Connect; it runs once a fresh connection is ready.
        Hashtable isSpectatorCustomProp = new Hashtable()
        {
            {"IsSpectator", joinAsSpectator},
            {"DisplayName", PersistentData.localPlayerData.username}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(isSpectatorCustomProp);
        
        Hashtable roomSlotAvailableCustomProps = new Hashtable()
        {
            {(joinAsSpectator ? "spectator_slots_availabile" : "player_slots_availabile"), true}
        };
        
        PhotonNetwork.JoinRandomRoom(roomSlotAvailableCustomProps, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
    }

    /// <summary>
    /// Called after disconnecting from the Photon Cloud..No automatic reconnect by PUN
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogWarningFormat("OnDisconnected() was called by PUN with reason {0}", cause);
    }

    /// <summary>
    /// Called after a JoinRandom() request failed. The parameter provides ErrorCode and message.
    /// Most likely because no rooms are currently open (or all are full). This overrides the default behaviour of creating a new room.
    /// </summary>
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log(
            "OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");

        // Both slot properties start true and are listed for the lobby, which is what lets
        // JoinRandomRoom filter on them.
        var roomOptions = new RoomOptions()
        {
            CustomRoomPropertiesForLobby = new[] { "player_slots_availabile", "spectator_slots_availabile" },
            CustomRoomProperties = new Hashtable()
            {
                {"player_slots_availabile", true},
                {"spectator_slots_availabile", true}
            },
            MaxPlayers = (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom),

        };
        // A null name lets the server assign one.
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    /// <summary>
    /// Called when this client has joined a room.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Region: " + PhotonNetwork.CloudRegion);
        Debug.Log(
            "OnJoinedRoom() called by PUN. Now this client is in a room.");

        // Test play only stops the menu camera rotation: no seed is sent and no networked player
        // is spawned.
        if (testPlay && testPlayer != null)
        {
            if (rotCamera)
            {
                rotCamera.GetComponent<Rotate>().canRot = false;
            }
        }
        else
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client creates and shares the island seed; the others read it
                // through GameGenerator.
                var randomSeed = gameGenerator.GenerateSeed();
                gameGenerator.SendRandomSeed(randomSeed);
            }

            if (!joinAsSpectator)
            {
                // Spawns high above the island centre, using the "player" resource.
                PhotonNetwork.Instantiate("player", new Vector3(0f, 200f, 0f), Quaternion.identity, 0);
                // Default is 20
                PhotonNetwork.SendRate = 7;

                if (rotCamera)
                {
                    rotCamera.GetComponent<Rotate>().canRot = false;
                }
            }
            else
            {
                // Spectators send at 10 per second; players were set to 7 just above.
                StartCoroutine(SpectatePlayersAfterTheyLoad());
                PhotonNetwork.SendRate = 10;
            }
            
            CountPeopleInRoom();
        }
    }

    public override void OnPlayerEnteredRoom(Player other)
    {
        CountPeopleInRoom();
    }

    public override void OnPlayerLeftRoom(Player other)
    {
        CountPeopleInRoom();
    }

    void CountPeopleInRoom()
    {
        totalPlayers = 0;
        totalSpectators = 0;

        // Players without an IsSpectator property are counted in neither total.
        foreach (var playerInfo in PhotonNetwork.CurrentRoom.Players)
        {
            if (playerInfo.Value.CustomProperties.TryGetValue("IsSpectator", out var isSpectatorObject))
            {
                if ((bool) isSpectatorObject)
                {
                    totalSpectators++;
                }
                else
                {
                    totalPlayers++;
                }
            }
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master writes room properties. For example, 9 players out of 9 set
            // player_slots_availabile to false, so player joins stop matching this room while a
            // spectator can still find it.
            UpdateRoomSlotProperties();
        }
    }

    void UpdateRoomSlotProperties()
    {
        Hashtable roomSlotAvailableCustomProps = new Hashtable()
        {
            {"player_slots_availabile", totalPlayers < maxPlayersPerRoom},
            {"spectator_slots_availabile", totalSpectators < maxSpectatorsPerRoom}
        };

        PhotonNetwork.CurrentRoom.SetCustomProperties(roomSlotAvailableCustomProps);
    }

    public void Submit(bool joinAsSpectator)
    {
        ToggleJoinAsSpectator(joinAsSpectator);
        // The class code, in upper case, becomes the version, so only clients with the same code
        // share rooms. It is assigned before the length check, so a rejected code still replaces
        // the version.
        _gameVersion = "ESPORTS " + classIDField.text.ToUpper();

        // Codes shorter than 7 characters show the error and stop before connecting.
        if (classIDField.text.Length < 7)
        {
            joinErrorMessage.gameObject.SetActive(true);
            return;
        }
        else
        {
            joinErrorMessage.gameObject.SetActive(false);
        }

        var photonServerSettings = (ServerSettings) Resources.Load("PhotonServerSettings", typeof(ServerSettings));
        photonServerSettings.AppSettings.AppVersion = _gameVersion;

        Connect();
        
        // The panel changes straight away, without waiting for the join to finish.
        if (joinAsSpectator)
        {
            handler.SetSpectatorPanelActive();
        }
        else
        {
            handler.SetInLobbyPanelActive();
        }
    }

    public void QuickplaySubmit()
    {
        // Every quickplay client uses this same version, so they all meet in one pool of rooms.
        _gameVersion = "ESPORTS Random Match";
        joinErrorMessage.gameObject.SetActive(false);

        var photonServerSettings = (ServerSettings) Resources.Load("PhotonServerSettings", typeof(ServerSettings));
        photonServerSettings.AppSettings.AppVersion = _gameVersion;

        Connect();
        handler.SetInLobbyPanelActive();
    }
    
    public float GetMatchStartTime()
    {
        return matchStartTime;
    }

    public void StartMatch()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master loads the scene; with AutomaticallySyncScene the others follow.
            PhotonNetwork.LoadLevel("GameIsland");
        }
    }

    public void ResetMatchStartTime()
    {
        matchStartTime = -1;
        PhotonDebugger.IncrementNumberOfMessages("match start time");
        // Sets -1 locally and sends -1 to the others; buffered, so later joiners get it too.
        photonView.RPC("SetMatchStartTime", RpcTarget.OthersBuffered, -1f);
    }

    [PunRPC]
    public void SetMatchStartTime(float startTime)
    {
        // Each time the start changes, chest numbering restarts.
        LootRandomizer.CurrentChestIndex = 0;
        matchStartTime = startTime;
        
        if (startTime == -1)
        {
            lobbyUI.cancelCountdown = true;
        }
        else
        {
            // Both clocks use Photon's shared server time. A client that gets a buffered start
            // after it has passed starts no countdown.
            if (PhotonNetwork.Time < startTime)
            {
                StartCoroutine(lobbyUI.CountdownToStart());
            }
        }
    }

    public void ToggleJoinAsSpectator(bool _joinAsSpectator)
    {
        joinAsSpectator = _joinAsSpectator;
    }

    public int GetTotalPlayers()
    {
        return totalPlayers;
    }

    public int GetTotalSpectators()
    {
        return totalSpectators;
    }

    IEnumerator SpectatePlayersAfterTheyLoad()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");

        // Checks again every frame until any object tagged Player exists.
        while (players.Length == 0)
        {
            yield return null;

            players = GameObject.FindGameObjectsWithTag("Player");
        }

        // Needs a SpectatorController on this same object.
        GetComponent<SpectatorController>().SpectateAnyPlayer();
    }

    public void ReturnToLobby()
    {
        StartCoroutine(TotalDisconnect());
    }

    IEnumerator TotalDisconnect()
    {
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        // Disconnects straight after LeaveRoom, without waiting for the room callback.
        PhotonNetwork.Disconnect();

        while (PhotonNetwork.IsConnected)
        {
            Debug.Log("waiting");
            yield return null;
        }
        
        // Loads build index 0 only once Photon reports it is disconnected.
        SceneManager.LoadScene(0);
    }
    
    #endregion

    /// <summary>
    /// Region codes used by Photon. Unity does not serialise Dictionary fields, so this initializer
    /// is the table in use.
    /// </summary>
    public Dictionary<CloudRegion, string> cloudRegionTokens = new Dictionary<CloudRegion, string>()
    {
        {CloudRegion.USEast, "us"},
        {CloudRegion.USWest, "usw"},
        {CloudRegion.Europe, "eu"},
        {CloudRegion.CanadaEast, "cae"}
    };
}
