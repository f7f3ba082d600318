/*
 * Holds the installer's version number, display names, update and contact values as static fields,
 * each passed through Common.TEXT, plus one instance flag, isUpdated. GetProductInfo joins one of
 * the two display names with the version name for window titles.
 */
using OBSToolsLibs;

namespace InstallOBS
{
    class Setting
    {
        //是否需要更新，如果不需要更新则为false
        public bool isUpdated = false;
        public static int VersionCode = 12;
        public static string VersionName = Common.TEXT("2.2");
        public static string ProductName = Common.TEXT("云雀直播管家 - 一键安装OBS");
        public static string ProductNameFixed = Common.TEXT("云雀直播管家 - 一键修复OBS");
        public static string UpdateUrl = Common.TEXT("http://www.vendor.example/app/check_update_obsdanmu_assist.php");
        public static string Adv = Common.TEXT("全宇宙NO.1弹幕显示、全屏弹幕、自动答谢、礼物统计、弹幕保存，轻松搞定");
        public static string UpdateDate = Common.TEXT("2016-12-19");
        public static string AuthSite = Common.TEXT("http://www.vendor.example");
        public static string DownloadSite = Common.TEXT("http://www.vendor.example/#obsdanmu");
        public static string ContactMail = Common.TEXT("contact@vendor.example");
        /// <summary>
        /// Picks the repair name when isFixed is true and the install name otherwise, then appends
        /// a space and VersionName. For example, with isFixed false the result is ProductName, " ",
        /// then "2.2".
        /// </summary>
        public static string GetProductInfo(bool isFixed)
        {
            return (isFixed ? ProductNameFixed : ProductName) + Common.TEXT(" ") + VersionName;
        }
    }
}
