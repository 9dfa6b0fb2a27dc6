/*
 * Watches Photon network events for three things: calls whose names are on a watchlist of harmful
 * actions, a blacklist marker that the master client sets as a player property, and a custom event
 * 220 in which the master client sends a blacklist entry. Apply hooks OnEvent into the networking
 * client and registers a callback object that tags the local player as modded after each room
 * join. A watchlisted call from a sender that is neither local nor the master passes a cooldown
 * per actor and then reaches HandleCheater. On the master client, HandleCheater also kicks the
 * sender and sets the marker, which other clients read in HandleKickProperty.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    // =================== 恶意 RPC 检测（独立模块）===================

    internal static class AntiGriefDetector
    {
        /// <summary>
        /// Keys are call names compared without regard to case, so a call name in different case
        /// still matches. Values are the reason text stored in the blacklist and shown in the
        /// toast.
        /// </summary>
        private static readonly Dictionary<string, string> Watchlist = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            // 炸房：强制结束本局
            { "RPCEndGame_ForceWin", "恶意炸房：强制结束本局（删除所有人存档）" },
            // 强制击杀 / 石化 / 昏迷
            { "RPCA_Die",            "恶意击杀：强制他人死亡" },
            { "RPCA_SetDead",        "恶意击杀：强制他人死亡" },
            { "RPCA_PassOut",        "恶意击杀：强制他人昏迷" },
            { "RPC_PetrifyInstantly","恶意石化：立即石化他人" },
            { "RPCA_Zombify",        "恶意击杀：僵尸化他人" }
        };
        /// <summary>
        /// Minimum gap between two handled hits from the same sender. A hit at 100.0 s is handled,
        /// one at 110.0 s is dropped, and one at 116.0 s is handled again, because a dropped hit
        /// doesn't move the stored time.
        /// </summary>
        private const double CooldownSeconds = 15.0;
        /// <summary>
        /// Time of the last handled hit per actor number, taken from Unity's realtime clock.
        /// Nothing here removes entries, so an actor number that is used again keeps its old time.
        /// </summary>
        private static readonly Dictionary<int, double> _lastHit = new Dictionary<int, double>();
        /// <summary>
        /// Counts exceptions in OnEvent so that only the first ten are logged.
        /// </summary>
        private static int _errCount;

        /// <summary>
        /// Installs the hooks only when the named assembly isn't loaded; otherwise it logs and
        /// returns without subscribing. A failure while hooking is logged as a warning and not
        /// thrown.
        /// </summary>
        public static void Apply()
        {
            try
            {
                if (HasPeakSentinel()) { Plugin.Log.LogInfo("[AntiGrief] 检测到 PeakSentinel，反炸房检测交由 PeakSentinel 处理，本模组不再重复拦截。"); return; }
                PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
                PhotonNetwork.AddCallbackTarget(new CallbackTarget());
                // Tagging here only has an effect if the client is already in a room. Later joins
                // are tagged by CallbackTarget.OnJoinedRoom.
                try { MarkSelfAsModded(); } catch { }
                Plugin.Log.LogInfo("恶意 RPC 检测器已挂载。");
            }
            catch (Exception e) { Plugin.Log.LogWarning($"AntiGriefDetector 挂载失败: {e}"); }
        }

        /// <summary>
        /// Compares the simple name of each loaded assembly exactly, case included, and an
        /// exception while listing them counts as not found. Apply calls it once, so an assembly
        /// loaded afterwards is not seen.
        /// </summary>
        public static bool HasPeakSentinel()
        {
            try
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    if (asm.GetName().Name == "PeakSentinel") return true;
            }
            catch { }
            return false;
        }

        public static void MarkSelfAsModded()
        {
            try
            {
                // Outside a room this does nothing, and the join callback calls it again once a
                // room is joined.
                if (PhotonNetwork.InRoom && PhotonNetwork.LocalPlayer != null)
                {
                    var ht = new Hashtable { ["swcn_mod"] = "1" };
                    PhotonNetwork.LocalPlayer.SetCustomProperties(ht);
                }
            }
            catch { }
        }

        // ---- 主机广播拉黑（属性通道）----
        public static void BroadcastBlacklistAdd(string userId, string name, string reason)
        {
            try
            {
                // Only the master client may broadcast; the marker is set on the first player
                // whose UserId matches, and whose name matches too when there is no UserId.
                if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient) return;
                foreach (var p in PhotonNetwork.PlayerList)
                    if ((p.UserId ?? "") == userId && (userId != "" || SwAccess.SanitizeName(p.NickName) == name))
                    {
                        // The marker goes on the target player's own properties. Other clients
                        // therefore receive it as a property change sent by this master client,
                        // which HandleKickProperty requires.
                        var ht = new Hashtable { ["swcn_kick"] = reason };
                        p.SetCustomProperties(ht);
                        Plugin.Log.LogWarning("[拉黑广播] 已设置拉黑属性给 " + name);
                        break;
                    }
            }
            catch (Exception e) { Plugin.Log.LogWarning("[拉黑广播] 失败: " + e.Message); }
        }

        /// <summary>
        /// Only removes the event handler. The callback target registered in Apply stays
        /// registered.
        /// </summary>
        public static void Unapply()
        {
            try { PhotonNetwork.NetworkingClient.EventReceived -= OnEvent; } catch { }
        }

        // ---- 拉黑属性监听器 ----
        private class CallbackTarget : MonoBehaviour, IInRoomCallbacks, IMatchmakingCallbacks
        {
            public void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) { }
            public void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) { }
            public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
            public void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient) { }
            /// <summary>
            /// The only callback that does any work. It tags the player again after each join,
            /// because MarkSelfAsModded does nothing while outside a room.
            /// </summary>
            public void OnJoinedRoom() { try { AntiGriefDetector.MarkSelfAsModded(); } catch { } }
            public void OnCreateRoomFailed(short returnCode, string message) { }
            public void OnJoinRoomFailed(short returnCode, string message) { }
            public void OnJoinRandomFailed(short returnCode, string message) { }
            public void OnCreatedRoom() { }
            public void OnLeftRoom() { }
            public void OnFriendListUpdate(List<FriendInfo> friendList) { }
            // 拉黑属性在 OnEvent 中处理（需要知道属性由谁设置）
            public void OnPlayerPropertiesUpdate(Photon.Realtime.Player target, Hashtable changedProps) { }
        }

        /// <summary>
        /// Acts only when the changed properties contain the kick marker and the event was sent by
        /// the current master client. It then adds the target player to the local blacklist. If the
        /// marker value isn't a string, a default reason text is used.
        /// </summary>
        private static void HandleKickProperty(EventData ev) {
            try {
                var changedProps = ev[ParameterCode.Properties] as Hashtable;
                if (changedProps == null || !changedProps.ContainsKey("swcn_kick")) return;
                // 仅接受主机设置的拉黑标记
                if (PhotonNetwork.MasterClient == null || ev.Sender != PhotonNetwork.MasterClient.ActorNumber) return;
                // A missing or non-positive target actor number names no single player, so the
                // event is ignored.
                if (!(ev[ParameterCode.TargetActorNr] is int targetNr) || targetNr <= 0) return;
                var target = PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.GetPlayer(targetNr);
                if (target == null) return;
                // The raw nickname is stored here, whereas HandleCheater sanitizes the nickname
                // before storing it.
                string name = target.NickName ?? "";
                string uid = target.UserId ?? "";
                string reason = changedProps["swcn_kick"] as string ?? "主机自动拉黑";
                // 形成本地拉黑
                BlacklistStore.Add(uid, name, reason, out _);
                Plugin.Log.LogWarning("[拉黑同步] 收到主机拉黑标记: " + name + " / " + reason);
                if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("主机已拉黑 " + name);
            }
            catch (Exception e) { Plugin.Log.LogWarning("[拉黑同步] 异常: " + e.Message); }
        }

        private static int _diagCount;
        /// <summary>
        /// Shared by both debug logs. The general log stops once the count reaches 20, but the code
        /// 200 log keeps going until 30, so when both run the last ten lines are code 200 only.
        /// </summary>
        private static int _diagRpcCount;

        /// <summary>
        /// Single entry point for every received event, and the order of checks matters. Property
        /// changes and event 220 return early, so they never reach the call check. Debug logging
        /// runs before the auto-kick switch, so it works even when auto-kick is off.
        /// </summary>
        private static void OnEvent(EventData ev) {
            try {
                // 诊断：记录收到的每个事件码
                if (BlacklistConfig.RpcDebugLog.Value && _diagRpcCount < 20) { _diagRpcCount++; Plugin.Log.LogInfo("[事件] code=" + ev.Code + " sender=" + ev.Sender); }
                // ===== 拉黑同步（属性通道）=====
                if (ev.Code == EventCode.PropertiesChanged && PhotonNetwork.InRoom) {
                    HandleKickProperty(ev);
                    return;
                }
                // ===== 拉黑同步（事件通道）=====
                // 事件码 220：主机通知本局拉黑
                if (ev.Code == 220 && PhotonNetwork.InRoom) {
                    Plugin.Log.LogWarning("[拉黑同步] 收到事件220 from sender=" + ev.Sender);
                    var ht = ev.CustomData as Hashtable;
                    // An entry from any sender other than the current master client is dropped
                    // after the log line above.
                    if (ht != null && PhotonNetwork.MasterClient != null && ev.Sender == PhotonNetwork.MasterClient.ActorNumber) {
                        // Fields are read from byte keys 0, 1 and 2. A missing or non-string value
                        // becomes an empty string, so an entry can be stored with an empty id.
                        string id = ht[(byte)0] as string ?? "";
                        string name = ht[(byte)1] as string ?? "";
                        string note = ht[(byte)2] as string ?? "";
                        BlacklistStore.Add(id, name, note, out _);
                        Plugin.Log.LogWarning("[拉黑同步] 已从主机接收拉黑: " + name);
                        if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("主机已拉黑 " + name);
                    }
                    return;
                }
                // Logs the call name that a code 200 event carries, reading the same two payload
                // shapes as the detection below.
                if (BlacklistConfig.RpcDebugLog.Value && ev.Code == 200 && _diagRpcCount < 30) {
                    _diagRpcCount++;
                    string t = ev.CustomData == null ? "null" : ev.CustomData.GetType().Name;
                    string extra = "";
                    var ht = ev.CustomData as Hashtable;
                    if (ht != null) {
                        if (ht.ContainsKey((byte)3)) extra = " rpc=[" + (ht[(byte)3] == null ? "null" : ht[(byte)3].ToString()) + "]";
                    } else {
                        var arr = ev.CustomData as object[];
                        if (arr != null && arr.Length > 1) extra = " arr1=[" + (arr[1] == null ? "null" : arr[1].ToString()) + "]";
                    }
                    Plugin.Log.LogInfo("[AntiGrief][rpc-dbg] sender=" + ev.Sender + " type=" + t + extra + (PhotonNetwork.IsMasterClient ? " (host)" : " (guest)"));
                }

                // With auto-kick off there is no detection at all, not just no kick: the blacklist
                // entry and the toast are skipped too.
                if (!BlacklistConfig.MaliciousRpcAutoKick.Value) return;
                if (ev.Code != 200) return;
                if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null) return;
                int src = ev.Sender;
                var sender = PhotonNetwork.CurrentRoom.GetPlayer(src);
                if (sender == null) return;
                if (sender.IsLocal) return;                       // 不惩罚自己
                // When no master client is known, -1 is used, so the comparison below excludes no
                // sender.
                int master = PhotonNetwork.MasterClient == null ? -1 : PhotonNetwork.MasterClient.ActorNumber;
                if (src == master) return;                        // 不标记主机自己的游戏事件
                string rpc = null;
                var h = ev.CustomData as Hashtable;
                // The call name comes from key 3 when the payload is a hashtable, or from element
                // 1 when it is an object array of at least two items. Any other shape, or a value
                // that isn't a string, leaves it null and the event is ignored.
                if (h != null) { if (h.ContainsKey((byte)3)) rpc = h[(byte)3] as string; }
                else { var arr = ev.CustomData as object[]; if (arr != null && arr.Length > 1) rpc = arr[1] as string; }
                if (string.IsNullOrEmpty(rpc)) return;
                if (!Watchlist.TryGetValue(rpc, out var reason)) return;
                double now = Time.realtimeSinceStartupAsDouble;
                // The time is recorded only when a hit is handled.
                if (_lastHit.TryGetValue(src, out var last) && now - last < CooldownSeconds) return;
                _lastHit[src] = now;
                HandleCheater(sender, reason, rpc);
            } catch (Exception e) { if (_errCount++ < 10) Plugin.Log.LogWarning("AntiGriefDetector.OnEvent: " + e.Message); }
        }

        /// <summary>
        /// Every client that sees the call stores the entry, writes an evidence line and shows a
        /// toast; only the master client also kicks and broadcasts. The evidence write and the kick
        /// each have their own catch. An exception from BlacklistStore.Add is not caught here, so
        /// it ends the handling in the catch of OnEvent.
        /// </summary>
        private static void HandleCheater(Photon.Realtime.Player sender, string reason, string rpcName) {
            string nick = SwAccess.SanitizeName(sender.NickName);
            string uid = sender.UserId ?? "";
            Plugin.Log.LogWarning("[恶意RPC] 检测到 " + nick + " (actor " + sender.ActorNumber + ") 发送 " + rpcName + " —— " + reason);
            BlacklistStore.Add(uid, nick, reason, out _);
            try { SwAccess.EvidenceLine("[" + rpcName + "] " + reason + " — " + nick); } catch { }
            if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("检测到恶意玩家 " + nick + "（" + reason + "），已自动拉黑");
            if (PhotonNetwork.IsMasterClient) {
                try { GameKick.HostKick(sender); } catch (Exception e) { Plugin.Log.LogWarning("自动踢出失败: " + e.Message); }
                // Runs even when the kick threw, because the kick's catch only logs the error.
                BroadcastBlacklistAdd(uid, nick, reason);   // 广播拉黑标记
            }
        }
    }
}
