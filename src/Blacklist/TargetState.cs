/*
 * Mutable per-player state for a blacklist match: the handled flag, the matched entry, kick
 * attempts with the last kick time, and the block and host-request flags.
 */
namespace CyvaLix.Blacklist
{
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
