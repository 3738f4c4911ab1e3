// Stand-in for Photon PUN (Photon.Pun), written here: PhotonView, MonoBehaviourPun and
// MonoBehaviourPunCallbacks of one local client.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

        [NonSerialized] int viewId;
        [NonSerialized] Player owner; // null: a room (scene) object, controlled by the master

        public int ViewID { get { Ensure(); return viewId; } }
        public Player Owner { get { Ensure(); return owner; } }
        public int OwnerActorNr { get { return Owner != null ? Owner.ActorNumber : 0; } }

        /// <summary>Out of a room everything is this client's; in one, its own objects and, on the master, the room's.</summary>
        public bool IsMine
        {
            get
            {
                Ensure();
                return !PhotonNetwork.InRoom || (owner == null ? PhotonNetwork.IsMasterClient : owner.IsLocal);
            }
        }

        public static PhotonView Find(int viewID)
        {
            return views.TryGetValue(viewID, out var view) && view != null ? view : null;
        }

        void Awake()
        {
            Ensure();
        }

        void OnDestroy()
        {
            if (viewId != 0 && views.TryGetValue(viewId, out var view) && ReferenceEquals(view, this)) views.Remove(viewId);
        }

        // A view gets its id when first needed: in Awake, or earlier if asked; inside PhotonNetwork's
        // instantiation it takes that owner.
        internal void Ensure()
        {
            if (viewId != 0) return;
            viewId = PhotonNetwork.nextViewId++;
            if (PhotonNetwork.instantiating) owner = PhotonNetwork.instantiatingOwner;
            views[viewId] = this;
        }

        /// <summary>Calls the [PunRPC] method on this object's scripts when the target reaches this client
        /// (the All targets; MasterClient on the master); Others reach no one here.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonStandIn.SentRpcs.Add((this, methodName, target, parameters));
            bool reachesMe = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer
                || target == RpcTarget.AllBufferedViaServer
                || (target == RpcTarget.MasterClient && (PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom));
            if (reachesMe) Execute(methodName, parameters);
        }

        // Runs every [PunRPC] method of that name and argument count (private ones too) on the scripts here.
        internal void Execute(string methodName, object[] args)
        {
            args = args ?? new object[0];
            bool found = false;
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)
                            || method.GetParameters().Length != args.Length
                            || method.GetBaseDefinition().DeclaringType != method.DeclaringType) continue;
                        found = true;
                        try
                        {
                            method.Invoke(script, args);
                        }
                        catch (TargetInvocationException e)
                        {
                            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + ViewID + " has no [PunRPC] method \"" + methodName + "\" taking " + args.Length + " argument(s).");
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        [NonSerialized] PhotonView cachedView;

        public PhotonView photonView
        {
            get
            {
                if (cachedView == null) cachedView = GetComponent<PhotonView>();
                return cachedView;
            }
        }
    }

    /// <summary>Receives PhotonNetwork's callbacks while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() { PhotonNetwork.AddTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveTarget(this); }

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }
}
