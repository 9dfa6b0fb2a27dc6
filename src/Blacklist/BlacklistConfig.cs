/*
 * Holds the plugin's settings as static ConfigEntry fields, binding each one in Init to a section
 * and key of the given ConfigFile with a default and a description. The fields are null until Init
 * runs, so Init must be called before any other code reads them. Label turns a ClientBlockAction
 * into its display text.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CyvaLix.Blacklist
{
    internal static class BlacklistConfig
    {
        /// <summary>
        /// Several file keys differ from the field names. PanelKey is stored as
        /// General/BlacklistPanelKey and NetworkRefreshMinutes as Network/RefreshMinutes. Renaming
        /// a key or a section leaves a user's stored value unclaimed, so the default applies.
        /// </summary>
        public static ConfigEntry<bool>    LocalizationEnabled;
        public static ConfigEntry<KeyCode> PanelKey;
        public static ConfigEntry<bool>    Enabled, ToastsEnabled, HostAutoKick, MatchByName;
        /// <summary>
        /// The enum is stored by member name. Bind hands the entry to the ConfigFile, whose
        /// SetSerializedValue in the BepInEx stub parses it without regard to case.
        /// </summary>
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
            // The setting's type is KeyCode, so the file holds a key name such as F8.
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
            // This one is a float, so fractions of a second are allowed; KickMaxRetries below is a
            // whole count.
            KickRetrySeconds = cfg.Bind("Blacklist", "KickRetrySeconds", 3f,   "主机踢出后对方若没离开（作弊菜单拦截），每隔多少秒重试一次。");
            KickMaxRetries   = cfg.Bind("Blacklist", "KickMaxRetries", 5,       "主机踢出最多重试多少次，超过后按 FallbackLocalBlock 处理。");
            FallbackLocalBlock = cfg.Bind("Blacklist", "FallbackLocalBlock", true, "主机踢出被对方无视、重试耗尽后，是否在本地将其屏蔽（静音 + 隐藏角色）。");
            LocalMute        = cfg.Bind("Blacklist", "LocalMute", true, "本地屏蔽时是否同时静音该玩家（游戏自带的按人静音）。");
            LocalHide        = cfg.Bind("Blacklist", "LocalHide", true, "本地屏蔽时是否在你的屏幕上隐藏其角色（仅本地生效，不影响其他玩家）。");

            EnableNetwork        = cfg.Bind("Network", "EnableNetwork", true,
                "启用网络黑名单：自动从网络名单同步封禁列表（下载），与本地名单合并生效。");
            // The example host writes its own NetworkUrl into a new game folder's file before the
            // plugin starts, so there this default is replaced.
            NetworkUrl           = cfg.Bind("Network", "NetworkUrl", "https://raw.githubusercontent.com/drariLor/CyvaLix/main/blacklist.json",
                "网络黑名单 JSON 的地址（raw 链接）。");
            NetworkRefreshMinutes= cfg.Bind("Network", "RefreshMinutes", 10,
                "每隔多少分钟自动重新同步一次网络黑名单。");
            // This entry is grouped with the network settings here but is bound in the Blacklist
            // section. DefaultPardonDays, which follows it, is in Network.
            AutoBlacklistOnHostKick = cfg.Bind("Blacklist", "AutoBlacklistOnHostKick", true,
                "你作为主机踢出任何玩家时，自动把对方加入本地黑名单。");
            DefaultPardonDays  = cfg.Bind("Network", "DefaultPardonDays", 7,
                "限时赦免默认天数（管理员可随时修改、对单个玩家重新设置）。");

            // The AntiGrief section holds two switches: MaliciousRpcAutoKick is on by default and
            // RpcDebugLog is off.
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
            // An enum value outside the named members also takes the default label.
            switch (a) {
                case ClientBlockAction.LocalBlock: return "本地屏蔽";
                case ClientBlockAction.LeaveRoom:  return "离开大厅";
                case ClientBlockAction.AskHost:    return "请求主机踢出";
                default:                           return "仅提示记录";
            }
        }
    }
}
