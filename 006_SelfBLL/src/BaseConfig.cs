/*
 * Holds the title strings of the tool's windows and the numbers of its custom window messages.
 */
using System;
using OBSToolsLibs;

namespace SelfBLL
{
    public class BaseConfig
    {
        public static String MainWindowName = Common.TEXT("OBS管家");
        public static String FindOBSWindowName = Common.TEXT("定位OBS");
        public static String InstallOBSWindowName = Common.TEXT("一键安装OBS");
        public static String RateDetectionWindowName = Common.TEXT("测速器");
        
        public class Message
        {
            /// <summary>
            /// 0x0400 is WM_USER, the first value Windows leaves to applications, so the messages
            /// below run from 0x0401 to 0x0405.
            /// </summary>
            public const int WM_MYMESSAGE= 0X0400;
            public const int WM_OPEN_HOW_TO_FETCH_RTMP = WM_MYMESSAGE + 1;
            public const int WM_RUN_OBSTOOLS = WM_MYMESSAGE + 2;
            public const int WM_INSTALL_SUCCESS = WM_MYMESSAGE + 3;
            public const int WM_RUN_INSTALLOBS = WM_MYMESSAGE + 4;
            public const int WM_RUN_RATEDETECTION = WM_MYMESSAGE + 5;
        }

    }
}
