// Stand-in for Photon PUN (Photon.Realtime and ExitGames.Client.Photon), written here: players, rooms,
// room options and the app settings of one local client's in-process server.
using System;
using System.Collections.Generic;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        // Merges other into this; a null value removes its key.
        internal void Merge(Hashtable other)
        {
            if (other == null) return;
            foreach (var pair in other)
            {
                if (pair.Value == null) Remove(pair.Key);
                else base[pair.Key] = pair.Value;
            }
        }
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public class Player
    {
        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public string UserId { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsLocal { get { return this == PhotonNetwork.LocalPlayer; } }

        /// <summary>Merges the given properties into this player's (a null value removes the key).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            CustomProperties.Merge(propertiesToSet);
            return true;
        }
    }

    public class Room
    {
        internal string[] lobbyProperties; // keys JoinRandomRoom may match on (null: all)
        internal string appVersion;        // rooms are separated by AppVersion (null: any)
        internal int masterActorNumber;
        internal int nextActorNumber = 1;

        internal Room(string name, int maxPlayers)
        {
            Name = name;
            MaxPlayers = maxPlayers;
        }

        public string Name { get; }
        public int MaxPlayers { get; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Hashtable CustomProperties { get; } = new Hashtable();
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int PlayerCount { get { return Players.Count; } }

        /// <summary>Merges the given properties into the room's (a null value removes the key).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            CustomProperties.Merge(propertiesToSet);
            return true;
        }

        internal void Seat(Player player)
        {
            if (player.ActorNumber <= 0) player.ActorNumber = nextActorNumber;
            nextActorNumber = Math.Max(nextActorNumber, player.ActorNumber + 1);
            Players[player.ActorNumber] = player;
            if (!Players.ContainsKey(masterActorNumber)) masterActorNumber = player.ActorNumber;
        }

        // Takes the player out; the master role passes to the lowest actor number left.
        internal void Unseat(Player player)
        {
            Players.Remove(player.ActorNumber);
            if (player.ActorNumber != masterActorNumber) return;
            masterActorNumber = 0;
            foreach (var actor in Players.Keys)
                if (masterActorNumber == 0 || actor < masterActorNumber) masterActorNumber = actor;
        }
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
        public bool IsOpen = true;
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class TypedLobby
    {
    }

    public enum DisconnectCause
    {
        DisconnectByClientLogic
    }

    [Serializable]
    public class AppSettings
    {
        public string AppIdChat;
        public string AppVersion;
        public string FixedRegion;
    }
}
