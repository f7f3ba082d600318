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

    /// <summary>
    /// 消息包状态码: the cmd of each frame exchanged with the companion app.
    /// </summary>
    public class CmdService
    {
        public const int REGISTER = 0x1;    //注册节点，内容为节点类型
        public const int HEARTBEAT = 0x2;   //心跳
        public const int ADVERT = 0x3;      //推送广告，内容为AdvJsonModel
    }
}
