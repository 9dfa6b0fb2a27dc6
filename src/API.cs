/*
 * Gives other plugins a static query surface over the blacklists: every member forwards straight
 * to NetworkBlacklist, BlacklistStore or AntiGriefDetector, so each read reflects their state at
 * the moment of the call. The two list getters enumerate the live entries once and return a new
 * list of snapshot objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaLix.Blacklist;

namespace CyvaLix
{
    /// <summary>
    /// SummitWatch API。
    ///
    /// 用法 / Usage:
    ///   if (API.IsLocalBanned(steamId) || API.IsNetworkBanned(steamId)) { ... }
    /// </summary>
    public static class API
    {
        /// <summary>API 版本。</summary>
        public static string Version { get { return Plugin.VersionValue; } }

        /// <summary>网络黑名单是否已完成首次同步。</summary>
        public static bool IsReady { get { return NetworkBlacklist.Ready; } }

        /// <summary>网络黑名单是否在线。</summary>
        public static bool IsOnline { get { return NetworkBlacklist.Offline == false; } }

        /// <summary>最近一次同步结果。</summary>
        public static string LastSyncResult { get { return NetworkBlacklist.LastResult; } }

        /// <summary>最近一次成功同步时间。</summary>
        public static DateTime LastSyncTime { get { return NetworkBlacklist.LastRefresh; } }

        /// <summary>判断 SteamID 是否在网络黑名单中。</summary>
        public static bool IsNetworkBanned(string steamId)
        {
            return NetworkBlacklist.IsNetworkBanned(steamId);
        }

        /// <summary>判断 SteamID 是否已被豁免。</summary>
        public static bool IsPardoned(string steamId)
        {
            // Pardon status is a separate query, and IsBannedAnywhere does not consult it, so
            // callers must combine the two themselves.
            return NetworkBlacklist.IsPardoned(steamId);
        }

        /// <summary>判断 SteamID 是否在本地黑名单中。</summary>
        public static bool IsLocalBanned(string steamId, string name = null)
        {
            // The out value from the store is discarded; the name argument, which may be null, is
            // passed through unchanged.
            return BlacklistStore.IsListed(steamId, name, out _);
        }

        /// <summary>判断 SteamID 是否在网络或本地黑名单中。</summary>
        public static bool IsBannedAnywhere(string steamId, string name = null)
        {
            // Short-circuits, so the local store is queried only when the network check returns
            // false.
            return IsNetworkBanned(steamId) || IsLocalBanned(steamId, name);
        }

        /// <summary>网络黑名单快照。</summary>
        public static IReadOnlyList<NetEntrySnapshot> GetNetworkEntries()
        {
            // ToList builds the list at call time, so later syncs change neither this list's
            // length nor its order.
            return NetworkBlacklist.Entries.Select(e => new NetEntrySnapshot(e.id, e.name, e.reason, e.added)).ToList();
        }

        /// <summary>本地黑名单快照。</summary>
        public static IReadOnlyList<LocalEntrySnapshot> GetLocalEntries()
        {
            return BlacklistStore.Entries.Select(e => new LocalEntrySnapshot(e.id, e.name, e.note, e.added)).ToList();
        }

        /// <summary>手动刷新网络黑名单。</summary>
        public static void RefreshNetworkNow()
        {
            // What RefreshAsync returns is neither awaited nor inspected; to learn the outcome,
            // read LastSyncResult and LastSyncTime afterwards.
            NetworkBlacklist.RefreshAsync();
        }

        /// <summary>检测到 PeakSentinel 时为 true。</summary>
        public static bool HasPeakSentinel { get { return AntiGriefDetector.HasPeakSentinel(); } }
    }
}
