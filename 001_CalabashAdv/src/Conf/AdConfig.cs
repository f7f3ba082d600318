/*
 * Shared integer constants: tracking progress codes, window message ids based on WM_USER, and a
 * yes/no flag pair.
 */
namespace CalabashAdv.Conf
{
    public class AdConfig
    {
        #region // Values 参数值

        #region 追踪状态

        /// <summary>
        /// Codes passed as message to AdvBLL.GetRequestURLByMessage; 0 to 4 step through the
        /// quartiles and -1 means stop.
        /// </summary>
        public const int TRACKING_START = 0;
        public const int TRACKING_1Q = 1;
        public const int TRACKING_2Q = 2;
        public const int TRACKING_3Q = 3;
        public const int TRACKING_4Q = 4;
        public const int TRACKING_STOP = -1;

        #endregion

        #region 消息标识

        public const int WM_USER = 1024;
        /// <summary>
        /// These evaluate to 1045, 1055, 1056 and 1057.
        /// </summary>
        public const int WM_WAKE_EXE = WM_USER + 21;
        public const int WM_GIFT_END = WM_USER + 31;
        public const int WM_TRACKING = WM_USER + 32;
        public const int WM_OBSPLAY = WM_USER + 33;

        #endregion

        #region obsplay标识

        public const int OBSPLAY_NO = 0;
        public const int OBSPLAY_YES = 1;

        #endregion

        #endregion
    }
}
