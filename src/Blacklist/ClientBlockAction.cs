namespace CyvaLix.Blacklist
{
    /// <summary>对被屏蔽玩家采取的动作。</summary>
    public enum ClientBlockAction
    {
        /// <summary>在本机屏蔽。</summary>
        LocalBlock,

        /// <summary>离开房间。</summary>
        LeaveRoom,

        /// <summary>请求主机处理。</summary>
        AskHost,

        /// <summary>只写取证日志。</summary>
        LogOnly
    }
}
