namespace CalabashWpfSocketAdv
{
    /// <summary>
    /// 节点类型
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Node type value used to identify the ad plugin.
        /// </summary>
        Ads_Plugin = 0x1,
    }
    //头文件结构
    public struct CmdHeader
    {
        /// <summary>
        /// Fixed header sent ahead of each packet.
        /// </summary>
        public int len;    //数据长度
        public int cmd;    //消息包状态码
    }
}
