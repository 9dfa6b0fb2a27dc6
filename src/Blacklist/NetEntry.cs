/*
 * A synced network blacklist entry.
 */
namespace CyvaLix.Blacklist
{
    // ================= 网络黑名单条目 =================

    public sealed class NetEntry
    {
        public string id = "";      // 玩家唯一ID（steam/epic:/xbox:/playstation:）
        public string name = "";    // 玩家名称（辅助匹配）
        public string reason = "";
        public string added = "";
        public string platform = "";
        /// <summary>
        /// Uses the stored platform, or if that is empty, the platform PlayerIdentity derives from
        /// the id. Known keys map to display names, unknown values are shown unchanged, and an
        /// empty value shows "?". For example, "playstation" gives "PSN" and "switch" gives
        /// "switch".
        /// </summary>
        public string DisplayPlatform
        {
            get
            {
                string p = string.IsNullOrEmpty(platform) ? PlayerIdentity.PlatformOf(id) : platform;
                switch (p)
                {
                    case "steam": return "Steam";
                    case "epic": return "Epic";
                    case "xbox": return "Xbox";
                    case "playstation": return "PSN";
                    default: return string.IsNullOrEmpty(p) ? "?" : p;
                }
            }
        }
    }
}
