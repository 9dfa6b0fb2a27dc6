using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyvaLix.Blacklist
{
    // ---- 网络黑名单快照 ----
    public readonly struct NetEntrySnapshot
    {
        /// <summary>
        /// An immutable copy, so a caller can read it while the list it came from changes.
        /// </summary>
        public readonly string Id, Name, Reason, Added;
        public NetEntrySnapshot(string id, string name, string reason, string added)
        { Id = id; Name = name; Reason = reason; Added = added; }
    }
    // ---- 本地黑名单快照（队列处理用） ----
    public readonly struct LocalEntrySnapshot
    {
        public readonly string Id, Name, Reason, Added;
        public LocalEntrySnapshot(string id, string name, string reason, string added)
        { Id = id; Name = name; Reason = reason; Added = added; }
    }

    internal static class BlacklistConfig
    {
        public static ConfigEntry<bool>    LocalizationEnabled;
        public static ConfigEntry<KeyCode> PanelKey;
        public static ConfigEntry<bool>    Enabled, ToastsEnabled, HostAutoKick, MatchByName;
        public static ConfigEntry<ClientBlockAction> ClientAction;
        public static ConfigEntry<float>   KickRetrySeconds;
        public static ConfigEntry<int>     KickMaxRetries;
        public static ConfigEntry<bool>    FallbackLocalBlock, LocalMute, LocalHide;
        public static ConfigEntry<bool>    EnableNetwork;
        public static ConfigEntry<string>  NetworkUrl;
        public static ConfigEntry<int>     NetworkRefreshMinutes;
        public static ConfigEntry<bool>    AutoBlacklistOnHostKick;
        public static ConfigEntry<int>     DefaultPardonDays;
        public static ConfigEntry<bool>    MaliciousRpcAutoKick;
        public static ConfigEntry<bool>    RpcDebugLog;

        public static void Init(ConfigFile cfg)
        {
            LocalizationEnabled = cfg.Bind("General", "LocalizationEnabled", true, "汉化 Summit Watch 的面板、玩家资料、按钮、提示和弹窗（不影响举报文本和证据日志）。");
            PanelKey = cfg.Bind("General", "BlacklistPanelKey", KeyCode.F8, "打开/关闭黑名单管理窗口的按键（默认 F8；若与其他模组冲突可自行修改）。");
            Enabled          = cfg.Bind("Blacklist", "Enabled", true, "启用黑名单自动处理：发现黑名单玩家时按下面的规则自动处理。");
            ToastsEnabled    = cfg.Bind("Blacklist", "ToastsEnabled", true, "发现并处理黑名单玩家时在屏幕右上角弹出中文提示。");
            HostAutoKick     = cfg.Bind("Blacklist", "HostAutoKick", true,
                "你是主机时：黑名单玩家进房立即踢出（游戏踢出 RPC + 断开 Photon 连接），被无视时持续重试。");
            MatchByName      = cfg.Bind("Blacklist", "MatchByName", true,
                "黑名单条目没有平台ID（SteamID）时，是否按玩家名称匹配（不区分大小写）。");
            ClientAction     = cfg.Bind("Blacklist", "ClientAction", ClientBlockAction.LocalBlock,
                "你不是主机时遇到黑名单玩家的处理方式：" +
                "LocalBlock=本地屏蔽（静音并在本地隐藏其角色）；" +
                "LeaveRoom=自己离开大厅；" +
                "AskHost=请求主机踢出（主机需装 Summit Watch，否则退回本地屏蔽）；" +
                "LogOnly=仅提示记录。");
            KickRetrySeconds = cfg.Bind("Blacklist", "KickRetrySeconds", 3f,   "主机踢出后对方若没离开（作弊菜单拦截），每隔多少秒重试一次。");
            KickMaxRetries   = cfg.Bind("Blacklist", "KickMaxRetries", 5,       "主机踢出最多重试多少次，超过后按 FallbackLocalBlock 处理。");
            FallbackLocalBlock = cfg.Bind("Blacklist", "FallbackLocalBlock", true, "主机踢出被对方无视、重试耗尽后，是否在本地将其屏蔽（静音 + 隐藏角色）。");
            LocalMute        = cfg.Bind("Blacklist", "LocalMute", true, "本地屏蔽时是否同时静音该玩家（游戏自带的按人静音）。");
            LocalHide        = cfg.Bind("Blacklist", "LocalHide", true, "本地屏蔽时是否在你的屏幕上隐藏其角色（仅本地生效，不影响其他玩家）。");

            EnableNetwork        = cfg.Bind("Network", "EnableNetwork", true,
                "启用网络黑名单：自动从网络名单同步封禁列表（下载），与本地名单合并生效。");
            NetworkUrl           = cfg.Bind("Network", "NetworkUrl", "https://raw.githubusercontent.com/drariLor/CyvaLix/main/blacklist.json",
                "网络黑名单 JSON 的地址（raw 链接）。");
            NetworkRefreshMinutes= cfg.Bind("Network", "RefreshMinutes", 10,
                "每隔多少分钟自动重新同步一次网络黑名单。");
            AutoBlacklistOnHostKick = cfg.Bind("Blacklist", "AutoBlacklistOnHostKick", true,
                "你作为主机踢出任何玩家时，自动把对方加入本地黑名单。");
            DefaultPardonDays  = cfg.Bind("Network", "DefaultPardonDays", 7,
                "限时赦免默认天数（管理员可随时修改、对单个玩家重新设置）。");

            MaliciousRpcAutoKick= cfg.Bind("AntiGrief", "MaliciousRpcAutoKick", true,
                "独立检测恶意 RPC：非主机发送“强制结束本局 / 击杀 / 石化他人”时立即拉黑，" +
                "主机直接踢出。不依赖 SummitWatch，与其不冲突。");
            RpcDebugLog          = cfg.Bind("AntiGrief", "RpcDebugLog", false,
                "调试用：输出每个 Photon 事件/RPC 的码与结构到日志。多人局默认关闭，避免同步写日志造成卡顿。");
        }

        /// <summary>
        /// Any value not listed, LogOnly included, falls through to the log-only label.
        /// </summary>
        public static string Label(ClientBlockAction a) {
            switch (a) {
                case ClientBlockAction.LocalBlock: return "本地屏蔽";
                case ClientBlockAction.LeaveRoom:  return "离开大厅";
                case ClientBlockAction.AskHost:    return "请求主机踢出";
                default:                           return "仅提示记录";
            }
        }
    }

    // =================== 恶意 RPC 检测（独立模块）===================

    internal static class AntiGriefDetector
    {
        /// <summary>
        /// Keys match without regard to case; several RPCs share one reason text.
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
        private const double CooldownSeconds = 15.0;
        /// <summary>
        /// Keyed by actor number, so a player who rejoins under a new actor number is not under
        /// cooldown.
        /// </summary>
        private static readonly Dictionary<int, double> _lastHit = new Dictionary<int, double>();
        private static int _errCount;

        public static void Apply()
        {
            try
            {
                // When an assembly with that name is loaded, nothing is registered at all, so
                // neither kicks nor synced blacklists are handled by this class.
                if (HasPeakSentinel()) { Plugin.Log.LogInfo("[AntiGrief] 检测到 PeakSentinel，反炸房检测交由 PeakSentinel 处理，本模组不再重复拦截。"); return; }
                PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
                PhotonNetwork.AddCallbackTarget(new CallbackTarget());
                // This only takes effect when already in a room; OnJoinedRoom sets the same
                // property again on each join.
                try { MarkSelfAsModded(); } catch { }
                Plugin.Log.LogInfo("恶意 RPC 检测器已挂载。");
            }
            catch (Exception e) { Plugin.Log.LogWarning($"AntiGriefDetector 挂载失败: {e}"); }
        }

        public static bool HasPeakSentinel()
        {
            try
            {
                // Any failure while listing assemblies is swallowed and counts as not found.
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in assemblies)
                    if (asm.GetName().Name == "PeakSentinel") return true;
            }
            catch { }
            return false;
        }

        public static void MarkSelfAsModded()
        {
            try
            {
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
                        var ht = new Hashtable { ["swcn_kick"] = reason };
                        p.SetCustomProperties(ht);
                        Plugin.Log.LogWarning("[拉黑广播] 已设置拉黑属性给 " + name);
                        break;
                    }
            }
            catch (Exception e) { Plugin.Log.LogWarning("[拉黑广播] 失败: " + e.Message); }
        }

        /// <summary>
        /// Only the event handler is removed here.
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
            public void OnJoinedRoom() { try { AntiGriefDetector.MarkSelfAsModded(); } catch { } }
            public  void OnCreateRoomFailed(short returnCode, string message) { }
            public  void OnJoinRoomFailed(short returnCode, string message) { }
            public  void OnJoinRandomFailed(short returnCode, string message) { }
            public  void OnCreatedRoom() { }
            public  void OnLeftRoom() { }
            public  void OnFriendListUpdate(System.Collections.Generic.List<FriendInfo> friendList) { }
            // 拉黑属性在 OnEvent 中处理（需要知道属性由谁设置）
            public void OnPlayerPropertiesUpdate(Photon.Realtime.Player target, Hashtable changedProps) { }
        }

        private static void HandleKickProperty(EventData ev) {
            try {
                // Property changes are read from the raw event rather than
                // OnPlayerPropertiesUpdate, because only the event carries the sender, and only a
                // marker set by the current master client is accepted.
                var changedProps = ev[ParameterCode.Properties] as Hashtable;
                if (changedProps == null || !changedProps.ContainsKey("swcn_kick")) return;
                // 仅接受主机设置的拉黑标记
                if (PhotonNetwork.MasterClient == null || ev.Sender != PhotonNetwork.MasterClient.ActorNumber) return;
                // A missing or non-positive target actor means a room property change, not a
                // player one.
                if (!(ev[ParameterCode.TargetActorNr] is int targetNr) || targetNr <= 0) return;
                var target = PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.GetPlayer(targetNr);
                if (target == null) return;
                string name = target.NickName ?? "";
                string uid = target.UserId ?? "";
                // A reason that is not a string falls back to a fixed text.
                string reason = changedProps["swcn_kick"] as string ?? "主机自动拉黑";
                // 形成本地拉黑
                BlacklistStore.Add(uid, name, reason, out _);
                Plugin.Log.LogWarning("[拉黑同步] 收到主机拉黑标记: " + name + " / " + reason);
                if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("主机已拉黑 " + name);
            }
            catch (Exception e) { Plugin.Log.LogWarning("[拉黑同步] 异常: " + e.Message); }
        }

        private static int _diagCount;
        private static int _diagRpcCount;

        private static void OnEvent(EventData ev) {
            try {
                // 诊断：记录收到的每个事件码
                if (BlacklistConfig.RpcDebugLog.Value && _diagRpcCount < 20) { _diagRpcCount++; Plugin.Log.LogInfo("[事件] code=" + ev.Code + " sender=" + ev.Sender); }
                // ===== 拉黑同步（属性通道）=====
                if (ev.Code == EventCode.PropertiesChanged && PhotonNetwork.InRoom) {
                    HandleKickProperty(ev);
                    // Returning here keeps property events out of the RPC checks below.
                    return;
                }
                // ===== 拉黑同步（事件通道）=====
                // 事件码 220：主机通知本局拉黑
                if (ev.Code == 220 && PhotonNetwork.InRoom) {
                    Plugin.Log.LogWarning("[拉黑同步] 收到事件220 from sender=" + ev.Sender);
                    var ht = ev.CustomData as Hashtable;
                    if (ht != null && PhotonNetwork.MasterClient != null && ev.Sender == PhotonNetwork.MasterClient.ActorNumber) {
                        string id = ht[(byte)0] as string ?? "";
                        string name = ht[(byte)1] as string ?? "";
                        string note = ht[(byte)2] as string ?? "";
                        BlacklistStore.Add(id, name, note, out _);
                        Plugin.Log.LogWarning("[拉黑同步] 已从主机接收拉黑: " + name);
                        if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("主机已拉黑 " + name);
                    }
                    return;
                }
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

                if (!BlacklistConfig.MaliciousRpcAutoKick.Value) return;
                if (ev.Code != 200) return;
                if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null) return;
                int src = ev.Sender;
                var sender = PhotonNetwork.CurrentRoom.GetPlayer(src);
                if (sender == null) return;
                if (sender.IsLocal) return;                       // 不惩罚自己
                // With no master client this is -1, which matches no actor, so every non-local
                // sender is checked.
                int master = PhotonNetwork.MasterClient == null ? -1 : PhotonNetwork.MasterClient.ActorNumber;
                if (src == master) return;                        // 不标记主机自己的游戏事件
                string rpc = null;
                var h = ev.CustomData as Hashtable;
                // The RPC name sits under key 3 of a Hashtable or at index 1 of an object array;
                // anything that is not a string, such as a numeric shortcut, leaves rpc null and
                // is ignored.
                if (h != null) { if (h.ContainsKey((byte)3)) rpc = h[(byte)3] as string; }
                else { var arr = ev.CustomData as object[]; if (arr != null && arr.Length > 1) rpc = arr[1] as string; }
                if (string.IsNullOrEmpty(rpc)) return;
                if (!Watchlist.TryGetValue(rpc, out var reason)) return;
                double now = Time.realtimeSinceStartupAsDouble;
                // Cooldown is per actor number: a hit at 100.0 s makes repeats before 115.0 s
                // return here, so one burst of RPCs is acted on once rather than once per packet.
                if (_lastHit.TryGetValue(src, out var last) && now - last < CooldownSeconds) return;
                _lastHit[src] = now;
                HandleCheater(sender, reason, rpc);
            } catch (Exception e) { if (_errCount++ < 10) Plugin.Log.LogWarning("AntiGriefDetector.OnEvent: " + e.Message); }
        }

        private static void HandleCheater(Photon.Realtime.Player sender, string reason, string rpcName) {
            string fn = SwAccess.SanitizeName(sender.NickName);
            string uid = sender.UserId ?? "";
            Plugin.Log.LogWarning($"[恶意RPC] 检测到 " + fn + " (actor " + sender.ActorNumber + ") 发送 " + rpcName + " —— " + reason);
            // The entry is stored before the kick is tried, so it is kept even if the kick throws.
            BlacklistStore.Add(uid, fn, reason, out _);
            try { SwAccess.EvidenceLine("[" + rpcName + "] " + reason + " — " + fn); } catch { }
            if (BlacklistManager.Instance != null) BlacklistManager.Instance.ShowToast("检测到恶意玩家 " + fn + "（" + reason + "），已自动拉黑");
            // As a guest the sender is only blacklisted locally; kicking and broadcasting need
            // master rights.
            if (PhotonNetwork.IsMasterClient) {
                try { GameKick.HostKick(sender); } catch (Exception e) { Plugin.Log.LogWarning("自动踢出失败: " + e.Message); }
                BroadcastBlacklistAdd(uid, fn, reason);   // 广播拉黑标记
            }
        }
    }

    // =================== 黑名单数据 ===================

    [Serializable]
    public sealed class BlacklistEntry
    {
        public string id = "";
        public string name = "";        public string platform = "";    public string note = "";
        public string added = "";
        public BlacklistEntry() { }
        public BlacklistEntry(string id, string name, string note)
        {
            // Id and name are trimmed, and the platform is derived from the trimmed id; added uses
            // local time in a sortable format.
            this.id = (id ?? "").Trim();
            this.name = (name ?? "").Trim();
            this.note = note ?? "";
            this.platform = PlayerIdentity.PlatformOf(this.id);
            this.added = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string DisplayName => string.IsNullOrEmpty(name) ? "(未记录名称)" : name;
        /// <summary>
        /// An empty id means the entry can only match by name.
        /// </summary>
        public string DisplayId   => string.IsNullOrEmpty(id) ? "(仅按名称匹配)" : id;
        public string DisplayPlatform {
            get {
                // Entries with an empty platform field derive it from the id on every read.
                string p = string.IsNullOrEmpty(platform) ? PlayerIdentity.PlatformOf(id) : platform;
                switch (p) {
                    case "steam": return "Steam";
                    case "epic": return "Epic";
                    case "xbox": return "Xbox";
                    case "playstation": return "PSN";
                    default: return string.IsNullOrEmpty(p) ? "?" : p;
                }
            }
        }
    }

    /// <summary>
    /// Per-player progress of blacklist handling, kept so a player is not handled twice and host
    /// kicks can be retried.
    /// </summary>
    internal sealed class TargetState
    {
        public string Name = "", UserId = "";
        public bool Handled;                 // 已处理
        public BlacklistEntry Entry;         // 匹配到的黑名单条目
        public bool Kicking;                 // 正在踢出（主机）
        public int Kicks;
        public float LastKickAt;
        public bool Blocking;                // 已在本地屏蔽
        public bool AskedHost;
    }
}
