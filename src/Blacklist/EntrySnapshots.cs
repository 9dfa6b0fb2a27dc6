/*
 * Two readonly structs hold the same four strings: id, name, reason and added time. One is for
 * network entries and one is for local entries, and the constructor stores its arguments without
 * null checks.
 */
namespace CyvaLix.Blacklist
{
    // ---- 网络黑名单快照 ----
    public readonly struct NetEntrySnapshot
    {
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
}
