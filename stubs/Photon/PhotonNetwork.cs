// Stand-in for Photon PUN (Photon.Pun), written here: one local client against an in-process room list.
// Operations act at once; callbacks raised while others are being delivered wait their turn, so every
// target sees one callback before the next. PhotonStandIn is the host's part (rooms, other players).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
    }

    public static class PhotonNetwork
    {
        internal static bool connected;
        internal static string appVersion, region;
        internal static Room room;
        internal static readonly List<Room> rooms = new List<Room>();
        internal static int nextViewId = 1;
        internal static bool instantiating;      // inside Instantiate: new views take instantiatingOwner
        internal static Player instantiatingOwner; // null: a room object
        static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        static readonly Queue<Action<MonoBehaviourPunCallbacks>> pending = new Queue<Action<MonoBehaviourPunCallbacks>>();
        static bool dispatching;

        public static Player LocalPlayer { get; private set; } = new Player(-1, "");
        public static bool AutomaticallySyncScene { get; set; }
        public static int SendRate { get; set; } = 20;
        public static bool IsConnected { get { return connected; } }
        public static bool InRoom { get { return room != null; } }
        public static Room CurrentRoom { get { return room; } }
        public static bool IsMasterClient { get { return room != null && room.masterActorNumber == LocalPlayer.ActorNumber; } }
        public static string CloudRegion { get { return connected ? region : null; } }
        /// <summary>
        /// Photon's PhotonNetwork.Time is the server's clock, shared by every client in the room.
        /// This stub returns the local unscaled Unity time.
        /// </summary>
        public static double Time { get { return UnityEngine.Time.unscaledTime; } }

        /// <summary>The "PhotonServerSettings" asset from Resources (made and registered there when missing).</summary>
        public static ServerSettings PhotonServerSettings
        {
            get
            {
                var settings = Resources.Load("PhotonServerSettings") as ServerSettings;
                if (settings != null) return settings;
                settings = ScriptableObject.CreateInstance<ServerSettings>();
                EngineHost.RegisterResource("PhotonServerSettings", settings);
                return settings;
            }
        }

        /// <summary>
        /// Photon connects asynchronously and raises OnConnectedToMaster later. This stub raises it
        /// before returning.
        /// </summary>
        public static bool ConnectUsingSettings()
        {
            if (connected) return false;
            var app = PhotonServerSettings.AppSettings;
            appVersion = app.AppVersion;
            region = app.FixedRegion;
            connected = true;
            if (LocalPlayer.UserId == null) LocalPlayer.UserId = Guid.NewGuid().ToString();
            Raise(t => t.OnConnectedToMaster());
            return true;
        }

        public static void Disconnect()
        {
            if (!connected) return;
            if (room != null) Leave();
            connected = false;
            Raise(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        /// <summary>Joins the first open, visible room with a free slot whose lobby-listed properties hold the
        /// expected values (and whose MaxPlayers is expectedMaxPlayers unless 0); else OnJoinRandomFailed.</summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            if (!connected || room != null) return false;
            foreach (var r in rooms)
            {
                if (!r.IsOpen || !r.IsVisible || (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers)) continue;
                if (expectedMaxPlayers != 0 && r.MaxPlayers != expectedMaxPlayers) continue;
                if (r.appVersion != null && r.appVersion != appVersion) continue;
                bool matches = true;
                if (expectedCustomRoomProperties != null)
                    foreach (var pair in expectedCustomRoomProperties)
                        matches &= (r.lobbyProperties == null || Array.IndexOf(r.lobbyProperties, pair.Key as string) >= 0)
                                    && Equals(r.CustomProperties[pair.Key], pair.Value);
                if (!matches) continue;
                Join(r);
                return true;
            }
            Raise(t => t.OnJoinRandomFailed(32760, "No match found"));
            return true;
        }

        /// <summary>Creates and joins a room (a null name gets a generated one); the local player is its master.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!connected || room != null) return false;
            roomName = roomName ?? Guid.NewGuid().ToString();
            // In Photon a taken name fails on the server, and the failure arrives later as
            // OnCreateRoomFailed. This stub logs an error and returns false, with no callback.
            if (rooms.Exists(r => r.Name == roomName))
            {
                Debug.LogError("CreateRoom failed: a room named " + roomName + " already exists.");
                return false;
            }
            roomOptions = roomOptions ?? new RoomOptions();
            var created = new Room(roomName, roomOptions.MaxPlayers)
            {
                IsOpen = roomOptions.IsOpen,
                IsVisible = roomOptions.IsVisible,
                lobbyProperties = roomOptions.CustomRoomPropertiesForLobby ?? new string[0],
                appVersion = appVersion
            };
            created.CustomProperties.Merge(roomOptions.CustomRoomProperties);
            rooms.Add(created);
            // Photon raises OnCreatedRoom for the creator before OnJoinedRoom. This stub raises
            // only OnJoinedRoom.
            Join(created);
            return true;
        }

        public static bool LeaveRoom()
        {
            if (room == null) return false;
            // Photon raises OnLeftRoom after leaving. This stub raises no callback.
            Leave();
            return true;
        }

        public static void LoadLevel(string levelName)
        {
            // Photon's LoadLevel also lets other clients follow when AutomaticallySyncScene is on.
            // This stub only loads the scene locally.
            SceneManager.LoadScene(levelName);
        }

        /// <summary>Instantiates the Resources prefab; its views get fresh ids and the local player as owner.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (room == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
                return null;
            }
            // group and data are ignored here. Photon hands data to the new views as
            // InstantiationData and creates the object on the other clients too.
            return Spawn(prefabName, position, rotation, LocalPlayer);
        }

        /// <summary>As Instantiate, for the master only; the views belong to the room.</summary>
        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
                return null;
            }
            return Spawn(prefabName, position, rotation, null);
        }

        public static void Destroy(PhotonView targetView) { Destroy(targetView.gameObject); }

        /// <summary>
        /// Photon checks ownership and removes the object on every client. This stub only destroys
        /// it locally.
        /// </summary>
        public static void Destroy(GameObject targetGo) { UnityEngine.Object.Destroy(targetGo); }

        internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Player owner)
        {
            var prefab = Resources.Load(prefabName) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            bool outerInstantiating = instantiating;
            Player outerOwner = instantiatingOwner;
            instantiating = true;
            instantiatingOwner = owner;
            try
            {
                var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
                foreach (var view in go.GetComponentsInChildren<PhotonView>(true)) view.Ensure();
                return go;
            }
            finally
            {
                instantiating = outerInstantiating;
                instantiatingOwner = outerOwner;
            }
        }

        static void Join(Room target)
        {
            LocalPlayer.ActorNumber = -1;
            target.Seat(LocalPlayer);
            room = target;
            Raise(t => t.OnJoinedRoom());
        }

        static void Leave()
        {
            room.Unseat(LocalPlayer);
            if (room.PlayerCount == 0) rooms.Remove(room);
            LocalPlayer.ActorNumber = -1;
            room = null;
        }

        internal static void AddTarget(MonoBehaviourPunCallbacks target) { if (!targets.Contains(target)) targets.Add(target); }

        internal static void RemoveTarget(MonoBehaviourPunCallbacks target) { targets.Remove(target); }

        // Delivers a callback to every registered target; one raised meanwhile follows once this one is done.
        internal static void Raise(Action<MonoBehaviourPunCallbacks> callback)
        {
            pending.Enqueue(callback);
            if (dispatching) return;
            dispatching = true;
            try
            {
                while (pending.Count > 0)
                {
                    var next = pending.Dequeue();
                    foreach (var target in targets.ToArray())
                        if (target != null && targets.Contains(target)) next(target);
                }
            }
            finally
            {
                dispatching = false;
                pending.Clear();
            }
        }

        internal static void Reset()
        {
            connected = false;
            appVersion = region = null;
            room = null;
            rooms.Clear();
            nextViewId = 1;
            instantiating = false;
            instantiatingOwner = null;
            targets.Clear();
            pending.Clear();
            dispatching = false;
            LocalPlayer = new Player(-1, "");
            AutomaticallySyncScene = false;
            SendRate = 20;
        }
    }

    /// <summary>The host's part: the in-process server's rooms and the other clients in them.</summary>
    public static class PhotonStandIn
    {
        /// <summary>Every RPC this client sent, whoever it reached.</summary>
        public static readonly List<(PhotonView View, string Method, RpcTarget Target, object[] Args)> SentRpcs =
            new List<(PhotonView, string, RpcTarget, object[])>();

        public static void Reset()
        {
            PhotonNetwork.Reset();
            PhotonView.views.Clear();
            SentRpcs.Clear();
        }

        /// <summary>An open room JoinRandomRoom may join; the first of the given players is its master.</summary>
        public static Room AddRoom(string name, int maxPlayers, Hashtable props, params Player[] players)
        {
            var added = new Room(name, maxPlayers);
            added.CustomProperties.Merge(props);
            foreach (var player in players) added.Seat(player);
            PhotonNetwork.rooms.Add(added);
            return added;
        }

        /// <summary>Another client joins the current room.</summary>
        public static void SeatPlayer(Player p)
        {
            CurrentRoomOrThrow().Seat(p);
            PhotonNetwork.Raise(t => t.OnPlayerEnteredRoom(p));
        }

        /// <summary>Another client leaves the current room; its networked objects go with it.</summary>
        public static void UnseatPlayer(Player p)
        {
            CurrentRoomOrThrow().Unseat(p);
            foreach (var view in new List<PhotonView>(PhotonView.views.Values))
                if (view != null && view.Owner == p) UnityEngine.Object.Destroy(view.gameObject);
            PhotonNetwork.Raise(t => t.OnPlayerLeftRoom(p));
        }

        /// <summary>What another client's PhotonNetwork.Instantiate makes here (owner null: a room object).</summary>
        public static GameObject InstantiateRemote(Player owner, string prefabName, Vector3 position, Quaternion rotation)
        {
            return PhotonNetwork.Spawn(prefabName, position, rotation, owner);
        }

        /// <summary>An RPC from another client arrives at the view.</summary>
        public static void Deliver(PhotonView view, string methodName, params object[] args)
        {
            view.Execute(methodName, args);
        }

        static Room CurrentRoomOrThrow()
        {
            if (PhotonNetwork.CurrentRoom == null) throw new InvalidOperationException("The local client is in no room.");
            return PhotonNetwork.CurrentRoom;
        }
    }
}
