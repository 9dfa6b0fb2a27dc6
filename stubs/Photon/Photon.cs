// Stand-in for Photon PUN2, Photon Realtime and ExitGames.Client.Photon: one in-process room with
// the local client and the remote players that the host adds. Events reach the local client
// through NetworkingClient.EventReceived, PUN's own OnEvent first, which runs RPCs; callbacks
// reach every registered target. PhotonServer is the network's side, driven by the host. Not
// Photon's code; written from what the plugin, the game stand-in and the host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }

    public class EventData
    {
        public byte Code;
        public readonly Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
        public int Sender { get; set; }
        public object CustomData { get; set; }

        public object this[byte key]
        {
            get { object v; return Parameters.TryGetValue(key, out v) ? v : null; }
            set { Parameters[key] = value; }
        }
    }
}

namespace Photon.Realtime
{
    public static class EventCode
    {
        public const byte PropertiesChanged = 253;
    }

    public static class ParameterCode
    {
        public const byte Properties = 251;
        public const byte TargetActorNr = 253;
    }

    public class FriendInfo
    {
        public string UserId { get; set; }
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public class Player
    {
        internal Room RoomReference;

        internal Player(int actorNumber, string userId, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            UserId = userId;
            NickName = nickName;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public string UserId { get; internal set; }
        public bool IsLocal { get; }
        public bool IsInactive { get; internal set; }
        public bool IsMasterClient { get { return RoomReference != null && RoomReference.MasterClientId == ActorNumber; } }
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Set by the local client: the room sends everyone a PropertiesChanged event from it.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            Photon.Pun.PhotonServer.SetProperties(Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber, this, propertiesToSet);
            return true;
        }
    }

    public class Room
    {
        internal readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();

        internal Room(string name) { Name = name; }

        public string Name { get; }
        public int MasterClientId { get; internal set; }

        /// <summary>With findMaster, actor number 0 stands for the master client.</summary>
        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0) id = MasterClientId;
            Player p;
            return Players.TryGetValue(id, out p) ? p : null;
        }
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void Dispatch(EventData ev)
        {
            Action<EventData> handlers = EventReceived;
            if (handlers != null) handlers(ev);
        }

        internal void ClearHandlers() { EventReceived = null; }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal static readonly List<object> CallbackTargets = new List<object>();

        static PhotonNetwork()
        {
            NetworkingClient = new LoadBalancingClient();
            Subscribe();
        }

        // PUN subscribes its own handler first, so RPCs run before other listeners see the event.
        internal static void Subscribe()
        {
            NetworkingClient.ClearHandlers();
            NetworkingClient.EventReceived += OnEvent;
        }

        public static LoadBalancingClient NetworkingClient { get; }
        public static Room CurrentRoom { get; internal set; }
        public static Player LocalPlayer { get; internal set; } = new Player(-1, "", "", true);
        public static bool InRoom { get { return CurrentRoom != null; } }
        public static Player MasterClient { get { return CurrentRoom != null ? CurrentRoom.GetPlayer(CurrentRoom.MasterClientId) : null; } }
        public static bool IsMasterClient { get { return InRoom && LocalPlayer.IsMasterClient; } }

        public static Player[] PlayerList
        {
            get { return CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray(); }
        }

        public static Player[] PlayerListOthers
        {
            get { return PlayerList.Where(p => !p.IsLocal).ToArray(); }
        }

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !CallbackTargets.Contains(target)) CallbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) { CallbackTargets.Remove(target); }

        /// <summary>Only the master client may; the player is dropped on the next network tick.</summary>
        public static bool CloseConnection(Player kickPlayer)
        {
            // In PUN the master sends the target a close request that its client obeys. This stub
            // only queues the kick for PhotonServer.Tick, which skips actors marked deaf.
            if (!IsMasterClient || kickPlayer == null || kickPlayer.IsLocal) return false;
            PhotonServer.RequestDisconnect(kickPlayer.ActorNumber);
            return true;
        }

        /// <summary>The local client leaves on the next network tick.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            // This stub ignores becomeInactive, which in PUN decides whether the player stays in
            // the room as inactive.
            if (!InRoom) return false;
            PhotonServer.LeaveRequested = true;
            return true;
        }

        // Runs an incoming RPC (event 200): key 0 of its Hashtable is the view id, key 3 the
        // method, invoked on every component of that view's object that has it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != 200) return;
            Hashtable rpc = photonEvent.CustomData as Hashtable;
            if (rpc == null || !(rpc[(byte)0] is int viewId) || !(rpc[(byte)3] is string method)) return;
            PhotonView view = UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)).Cast<PhotonView>().FirstOrDefault(v => v.ViewID == viewId);
            if (view == null)
            {
                Console.WriteLine("[Photon] RPC " + method + ": no view " + viewId);
                return;
            }
            foreach (Component c in view.GetComponents(typeof(MonoBehaviour)))
            {
                // Unlike PUN, which runs only methods marked [PunRPC] and passes the RPC's
                // arguments, this stub runs any parameterless method of that name, public or not,
                // on every MonoBehaviour of the view.
                MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { Console.WriteLine("[Photon] RPC " + method + " failed: " + e.InnerException); }
            }
        }
    }

    /// <summary>Registers itself for callbacks while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour, IInRoomCallbacks, IMatchmakingCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnFriendListUpdate(List<FriendInfo> friendList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        /// <summary>Null for a room object, which the master client controls.</summary>
        public Player Owner { get; set; }
        public bool IsMine { get { return Owner == null ? PhotonNetwork.IsMasterClient : Owner.IsLocal; } }

        public static PhotonView Get(Component component) { return component != null ? component.GetComponent<PhotonView>() : null; }
    }

    /// <summary>
    /// The network's side of the room, driven by the host: players join and leave, master
    /// switches, remote clients send RPCs, properties and events, and kicks take effect on the
    /// next Tick unless the kicked client ignores them.
    /// </summary>
    public static class PhotonServer
    {
        private static readonly HashSet<int> Deaf = new HashSet<int>();
        private static readonly List<int> PendingKicks = new List<int>();
        internal static bool LeaveRequested;

        public static void Reset()
        {
            CurrentRoomClear();
            PhotonNetwork.LocalPlayer = new Player(-1, "76561198000000001", "Player", true);
            PhotonNetwork.CallbackTargets.Clear();
            PhotonNetwork.Subscribe();
        }

        private static void CurrentRoomClear()
        {
            PhotonNetwork.CurrentRoom = null;
            Deaf.Clear();
            PendingKicks.Clear();
            LeaveRequested = false;
        }

        public static void SetLocal(string userId, string nickName)
        {
            PhotonNetwork.LocalPlayer.UserId = userId;
            PhotonNetwork.LocalPlayer.NickName = nickName;
        }

        /// <summary>As host the local client is actor 1 and master; as guest a remote master "Host" is actor 1.</summary>
        public static void JoinRoom(string name, bool asHost)
        {
            if (PhotonNetwork.InRoom) LeaveLocal();
            Room room = new Room(name);
            Player local = PhotonNetwork.LocalPlayer;
            if (!asHost) Add(room, new Player(1, "76561190000000001", "Host", false));
            local.ActorNumber = asHost ? 1 : 2;
            Add(room, local);
            room.MasterClientId = 1;
            PhotonNetwork.CurrentRoom = room;
            Console.WriteLine("[Photon] joined room " + name + " as actor " + local.ActorNumber + (asHost ? " (master)" : ""));
            if (asHost) Each<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Each<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        public static Player Join(int actor, string userId, string nickName)
        {
            Room room = RequireRoom();
            if (room.Players.ContainsKey(actor)) throw new InvalidOperationException("actor " + actor + " is already in the room");
            Player p = new Player(actor, userId, nickName, false);
            Add(room, p);
            Each<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(p));
            return p;
        }

        public static void Leave(int actor)
        {
            Room room = RequireRoom();
            Player p = room.GetPlayer(actor);
            if (p == null || p.IsLocal) throw new InvalidOperationException("no remote actor " + actor);
            bool wasMaster = p.IsMasterClient;
            room.Players.Remove(actor);
            p.RoomReference = null;
            Deaf.Remove(actor);
            Each<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(p));
            if (wasMaster && room.Players.Count > 0) SetMaster(room.Players.Keys.Min());
        }

        /// <summary>The local client leaves the room.</summary>
        public static void LeaveLocal()
        {
            if (!PhotonNetwork.InRoom) return;
            string name = PhotonNetwork.CurrentRoom.Name;
            PhotonNetwork.LocalPlayer.RoomReference = null;
            CurrentRoomClear();
            Console.WriteLine("[Photon] left room " + name);
            Each<IMatchmakingCallbacks>(t => t.OnLeftRoom());
        }

        public static void SetMaster(int actor)
        {
            Room room = RequireRoom();
            Player p = room.GetPlayer(actor);
            if (p == null) throw new InvalidOperationException("no actor " + actor);
            room.MasterClientId = actor;
            Each<IInRoomCallbacks>(t => t.OnMasterClientSwitched(p));
        }

        /// <summary>That client ignores kicks and disconnects from now on.</summary>
        public static void SetDeaf(int actor) { Deaf.Add(actor); }

        public static void SendRpc(int from, int viewId, string method)
        {
            Hashtable rpc = new Hashtable { [(byte)0] = viewId, [(byte)3] = method };
            RaiseEvent(from, 200, rpc);
        }

        public static void RaiseEvent(int from, byte code, object data)
        {
            RequireRoom();
            PhotonNetwork.NetworkingClient.Dispatch(new EventData { Code = code, Sender = from, CustomData = data });
        }

        /// <summary>Properties set by actor "from" on target; a null value removes the key.</summary>
        public static void SetProperties(int from, Player target, Hashtable props)
        {
            foreach (KeyValuePair<object, object> kv in props)
            {
                if (kv.Value == null) target.CustomProperties.Remove(kv.Key);
                else target.CustomProperties[kv.Key] = kv.Value;
            }
            if (!PhotonNetwork.InRoom || target.RoomReference == null) return;
            Each<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(target, props));
            EventData ev = new EventData { Code = EventCode.PropertiesChanged, Sender = from };
            ev[ParameterCode.Properties] = props;
            ev[ParameterCode.TargetActorNr] = target.ActorNumber;
            PhotonNetwork.NetworkingClient.Dispatch(ev);
        }

        internal static void RequestDisconnect(int actor)
        {
            if (!PendingKicks.Contains(actor)) PendingKicks.Add(actor);
        }

        /// <summary>One network tick: kicked clients leave (unless they ignore it), then a requested local leave.</summary>
        public static void Tick()
        {
            int[] kicks = PendingKicks.ToArray();
            PendingKicks.Clear();
            foreach (int actor in kicks)
            {
                if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.GetPlayer(actor) == null) continue;
                if (Deaf.Contains(actor))
                {
                    Console.WriteLine("[Photon] actor " + actor + " ignored the kick");
                    continue;
                }
                Console.WriteLine("[Photon] actor " + actor + " was disconnected");
                Leave(actor);
            }
            if (LeaveRequested) LeaveLocal();
        }

        private static Room RequireRoom()
        {
            if (PhotonNetwork.CurrentRoom == null) throw new InvalidOperationException("not in a room");
            return PhotonNetwork.CurrentRoom;
        }

        private static void Add(Room room, Player p)
        {
            p.RoomReference = room;
            room.Players[p.ActorNumber] = p;
        }

        private static void Each<T>(Action<T> call) where T : class
        {
            foreach (object target in PhotonNetwork.CallbackTargets.ToArray())
            {
                T t = target as T;
                if (t == null) continue;
                try { call(t); }
                catch (Exception e) { Console.WriteLine("[Photon] callback failed: " + e); }
            }
        }
    }
}
