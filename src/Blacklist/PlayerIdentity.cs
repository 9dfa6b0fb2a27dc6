using System;
using System.Text.RegularExpressions;

namespace CyvaLix.Blacklist
{
    /// <summary>
    /// 统一跨平台玩家身份。
    ///
    /// userId 约定：
    ///   Steam 账号：纯 17 位 Steam ID
    ///   其它平台："平台名:原始ID"，例如 "eos:&lt;ID&gt;"
    /// </summary>
    internal static class PlayerIdentity
    {
        /// <summary>由 userId 推断平台标准名。</summary>
        public static string PlatformOf(string userId)
        {
            if (string.IsNullOrEmpty(userId))
                return "unknown";

            int colon = userId.IndexOf(':');
            // The colon must come after at least one character, so a leading ':' is not treated as
            // a prefix.
            if (colon > 0)
            {
                string prefix = userId.Substring(0, colon).ToLowerInvariant();
                // Known aliases fold to one name. Any other prefix is returned lowercased as the
                // platform.
                switch (prefix)
                {
                    case "steam":                              return "steam";
                    case "epic": case "eos": case "epicgames": return "epic";
                    case "xbox": case "microsoft": case "ms":  return "xbox";
                    case "psn": case "ps":                     return "playstation";
                    default:                                   return prefix;
                }
            }

            // 裸 ID：按格式判断平台。
            if (userId.Length >= 17 && Regex.IsMatch(userId, "^[0-9]+$"))
                return "steam"; // 纯数字 Steam ID
            return "unknown";
        }

        /// <summary>
        /// 云端命中键。带前缀的 ID 原样返回；
        /// 裸 ID 补上推断出的平台前缀，例如裸 Steam ID 映射到 "steam:&lt;ID&gt;"。
        /// </summary>
        public static string CanonicalId(string userId)
        {
            // Null or empty maps to "unknown" with no ID part.
            if (string.IsNullOrEmpty(userId)) return "unknown";
            // A prefixed ID is returned exactly as given, so "eos:x" and "epic:x" are different
            // keys.
            if (userId.IndexOf(':') > 0) return userId;
            string platform = PlatformOf(userId);
            return platform + ":" + userId;
        }

        /// <summary>展示用的身份字符串（昵称 + 平台 + ID）。</summary>
        public static string Describe(string name, string userId)
        {
            string platform = PlatformOf(userId);
            // The canonical id already starts with its platform.
            string cid = string.IsNullOrEmpty(userId) ? platform + ":未知" : CanonicalId(userId);
            string display = string.IsNullOrEmpty(name) ? "(无名)" : name;
            return display + " [" + cid + "]";
        }

        /// <summary>Photon 玩家对象 → 身份字符串，自动带上 UserId。</summary>
        public static string Describe(Photon.Realtime.Player p)
        {
            if (p == null) return "(null)";
            return Describe(p.NickName, p.UserId);
        }
    }
}
