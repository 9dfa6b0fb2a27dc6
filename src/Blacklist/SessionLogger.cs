/*
 * Tracks who is in the current Photon room and writes each session event to the BepInEx console
 * and, when it can be reached, to SummitWatch's evidence log. Install creates one persistent
 * GameObject carrying the component, after which Photon delivers room callbacks to it. Joins fill
 * the _players table keyed by actor number. Leaves read the stored join time back to work out how
 * long the player stayed, and entering or leaving a room clears the table. The static Log and
 * LogPlayerAction helpers work without an installed instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Logging;
using Photon.Pun;
using Photon.Realtime;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 控制台会话记录器：把谁进房 / 离房 / 换主机 / 每个玩家停留多久，写进控制台和取证日志。
    /// </summary>
    internal sealed class SessionLogger : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Null until Install runs; Install uses it as its guard against creating a second logger.
        /// </summary>
        public static SessionLogger Instance { get; private set; }

        /// <summary>
        /// A second call does nothing, so only one logger object exists. DontDestroyOnLoad keeps
        /// that object alive across scene loads so Photon callbacks keep arriving after a level
        /// change.
        /// </summary>
        public static void Install()
        {
            if (Instance != null) return;
            var go = new UnityEngine.GameObject("CyvaLix.SessionLogger");
            UnityEngine.Object.DontDestroyOnLoad(go);
            Instance = go.AddComponent<SessionLogger>();
        }

        /// <summary>
        /// Per-actor snapshot taken at join time. JoinTime is kept as the formatted Now() string
        /// and parsed back when the player leaves.
        /// </summary>
        private sealed class RoomRecord
        {
            public string JoinTime;
            public string Platform;
            public string CanonicalId;
            public string Name;
            public bool IsLocal;
            public bool IsMaster;
        }

        /// <summary>
        /// Keyed by Photon ActorNumber, so a later join under the same actor number overwrites the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<int, RoomRecord> _players = new Dictionary<int, RoomRecord>();

        /// <summary>
        /// Local time to the millisecond. OnPlayerLeftRoom parses this exact format back, so the
        /// two format strings must change together.
        /// </summary>
        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each sink has its own try, so a failure in the console logger still lets the line reach
        /// the evidence log, and neither failure can escape into a Photon callback.
        /// </summary>
        public static void Log(string msg)
        {
            var line = "[会话] " + Now() + " " + msg;
            try
            {
                Plugin.Log.LogInfo(line);
            }
            catch
            {
            }

            try
            {
                SwAccess.EvidenceLine(line);
            }
            catch
            {
            }
        }

        /// <summary>玩家操作日志：玩家身份 + 所做的操作。</summary>
        public static void LogPlayerAction(Player p, string action)
        {
            // A null player still produces a line, marked as unknown, instead of throwing.
            if (p == null)
            {
                Log("(未知玩家) " + action);
                return;
            }

            var canonicalId = PlayerIdentity.CanonicalId(p.UserId);
            // Empty user IDs and nicknames get placeholders so every line keeps the same shape.
            var uid = string.IsNullOrEmpty(p.UserId) ? "(无)" : p.UserId;
            var nick = string.IsNullOrEmpty(p.NickName) ? "(无名)" : p.NickName;

            var line = "[行为] " + Now() + " " + nick +
                       " <" + canonicalId + "> (游戏ID=" + uid + ", actor=" +
                       p.ActorNumber + ") " + action;
            try
            {
                Plugin.Log.LogInfo(line);
            }
            catch
            {
            }

            try
            {
                SwAccess.EvidenceLine(line);
            }
            catch
            {
            }
        }

        public override void OnJoinedRoom()
        {
            var roomName = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "?";
            Log("===== 进房成功 room=" + roomName + " =====");
            // The table is rebuilt from PlayerList, which includes the local player. Everyone
            // already present is recorded with the time of this callback and tagged as already in
            // the room, rather than as joining.
            _players.Clear();
            foreach (var pl in PhotonNetwork.PlayerList)
                RecordJoin(pl, true);
            var me = PhotonNetwork.LocalPlayer;
            if (me != null)
                Log("本机身份: " + PlayerIdentity.Describe(me) + " actor=" + me.ActorNumber + " 平台=" +
                    PlayerIdentity.PlatformOf(me.UserId));
        }

        public override void OnLeftRoom()
        {
            Log("----- 离开房间 -----");
            _players.Clear();
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            RecordJoin(newPlayer, false);
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            // Both values stay "?" when the actor has no record, for example when the player
            // entered before this logger was installed.
            var joinTime = "?";
            var stay = "?";
            RoomRecord rec;
            if (_players.TryGetValue(otherPlayer.ActorNumber, out rec))
            {
                joinTime = rec.JoinTime;
                DateTime jt;
                // The stay is now minus the parsed join time. The hh field is the Hours component
                // of the TimeSpan, so a stay of 1 day 2 hours 5 minutes prints as 02:05:00.
                if (DateTime.TryParseExact(joinTime, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out jt))
                    stay = (DateTime.Now - jt).ToString("hh\\:mm\\:ss");
            }

            // Remove does nothing when the actor was never recorded.
            _players.Remove(otherPlayer.ActorNumber);

            var canonicalId = PlayerIdentity.CanonicalId(otherPlayer.UserId);
            var uid = string.IsNullOrEmpty(otherPlayer.UserId) ? "(无)" : otherPlayer.UserId;
            var nick = string.IsNullOrEmpty(otherPlayer.NickName) ? "(无名)" : otherPlayer.NickName;
            Log("玩家离开: " + nick + " <" + canonicalId + "> (游戏ID=" + uid +
                ", actor=" + otherPlayer.ActorNumber + ") 加入于 " + joinTime + " 停留 " + stay);
        }

        public override void OnMasterClientSwitched(Player newMaster)
        {
            if (newMaster == null)
                return;
            Log("主机切换 → " + PlayerIdentity.Describe(newMaster));
        }

        private void RecordJoin(Player p, bool initial)
        {
            var t = Now();
            var platform = PlayerIdentity.PlatformOf(p.UserId);
            var canonicalId = PlayerIdentity.CanonicalId(p.UserId);
            var name = string.IsNullOrEmpty(p.NickName) ? "(无名)" : p.NickName;
            _players[p.ActorNumber] = new RoomRecord
            {
                JoinTime = t,
                Platform = platform,
                CanonicalId = canonicalId,
                Name = name,
                IsLocal = p.IsLocal,
                IsMaster = p.IsMasterClient
            };
            var tag = initial ? "已在房间" : "玩家加入";
            // The local tag takes precedence over the host tag, so a local player who is also
            // master client is shown only as local.
            var role = p.IsLocal ? "（本机）" : (p.IsMasterClient ? "（主机）" : "");
            var uid = string.IsNullOrEmpty(p.UserId) ? "(无)" : p.UserId;
            Log(tag + ": " + name + " <" + canonicalId + "> (游戏ID=" + uid +
                ", actor=" + p.ActorNumber + ")" + role);
        }
    }
}
