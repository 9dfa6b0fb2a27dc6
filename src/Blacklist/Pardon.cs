/*
 * Holds one player's pardon state: strikes, an id and an until string.
 */
namespace CyvaLix.Blacklist
{
    /// <summary>单个玩家的赦免（限时观察）状态。</summary>
    public sealed class Pardon
    {
        public int strikes;
        public string id = "";
        public string until = "";
    }
}
