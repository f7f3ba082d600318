using CalabashIni;
using System;
using System.IO;
using System.Net.Mail;

namespace CalabashAdv
{
    /// <summary>
    /// Static members hold the built-in defaults; instance fields hold the values for one session
    /// and start empty or false.
    /// </summary>
    public class Setting
    {
        public static int VersionCode = 1;
        public static string VersionName = CalabashTools.Encrypt.TEXT("1.0");
        public static string ProductName = CalabashTools.Encrypt.TEXT("小葫芦广告插件");
        public static string folderName = CalabashTools.Encrypt.TEXT("CalabashAdv");
        public static readonly String DefaultAccessHost = CalabashTools.Encrypt.TEXT("https://passport.example");
        public static readonly String DefaultRequestListHost = CalabashTools.Encrypt.TEXT("https://adex.example");
        public static readonly String DefaultLoginAccount = "";
        public static readonly String DefaultLoginPassword = "";
        public static readonly String DefaultLoginRegisterUrl = CalabashTools.Encrypt.TEXT("https://passport.example/register");
        public static readonly String DefaultLoginResetPasswdUrl = CalabashTools.Encrypt.TEXT("https://passport.example/resetpassword");
        public const Boolean DefaultLoginAutoFlag = false;
        public const Boolean DefaultRememberPasswordFlag = false;

        public static string GetProductInfo()
        {
            // Joins name and version with a single space between them.
            return ProductName + CalabashTools.Encrypt.TEXT(" ") + VersionName;
        }

        public Boolean loginAutoFlag;
        public Boolean rememberPasswordFlag;
        public String accessHost = "";
        public String requestListHost = "";
        public String loginAccount = "";
        public String loginPassword = "";
        public String loginRegisterUrl = "";
        public String loginResetPasswdUrl = "";
        public IniFile ini;

        public Setting()
        {
            this.ResetIni();
        }

        /// <summary>
        /// Replaces the ini field with a fresh IniFile for the same fixed path.
        /// </summary>
        public void ResetIni()
        {
            // The settings file lives under the user's documents folder as Calabash, then
            // folderName, then setting.ini, so changing folderName moves where settings are read
            // and written.
            this.ini = new IniFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CalabashTools.Encrypt.TEXT("Calabash"), folderName, CalabashTools.Encrypt.TEXT("setting.ini")));
        }
    }
}
