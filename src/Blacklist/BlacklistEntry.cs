/*
 * Holds one serializable blacklist record. The three-argument constructor trims the id and name,
 * derives the platform from the id and stamps the local time. The Display properties turn empty
 * fields into placeholder texts.
 */
using System;

namespace CyvaLix.Blacklist
{
    // =================== 黑名单数据 ===================

    [Serializable]
    public sealed class BlacklistEntry
    {
        public string id = "";
        public string name = "";
        public string platform = "";
        public string note = "";
        public string added = "";
        /// <summary>
        /// Leaves every field at its empty-string initializer.
        /// </summary>
        public BlacklistEntry() { }
        public BlacklistEntry(string id, string name, string note)
        {
            this.id = (id ?? "").Trim();
            this.name = (name ?? "").Trim();
            // The note is kept untrimmed, unlike the id and name.
            this.note = note ?? "";
            this.platform = PlayerIdentity.PlatformOf(this.id);
            this.added = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string DisplayName => string.IsNullOrEmpty(name) ? "(未记录名称)" : name;
        public string DisplayId   => string.IsNullOrEmpty(id) ? "(仅按名称匹配)" : id;
        public string DisplayPlatform {
            get {
                // An empty stored platform is derived again from the id. A platform outside the
                // four known ones is shown as stored, and an empty one is shown as "?".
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
}
