/*
 * Holds the plug-in's fixed defaults and version details as static members, and one user's login
 * settings as instance fields. The instance fields start empty or false. The constructor's call to
 * ResetIni is the only thing here that sets up their ini file, and nothing shown copies the static
 * defaults or any ini values into them.
 */
using CalabashIni;
using System;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace CalabashAdv
{
    public class Setting
    {
        public static int VersionCode = 1;
        public static string VersionName = CalabashTools.Encrypt.TEXT("1.0");
        public static string ProductName = CalabashTools.Encrypt.TEXT("小葫芦广告插件");
        /// <summary>
        /// Unlike the host defaults, this is not readonly. ResetIni reads it each time it runs, so
        /// a changed value takes effect only after ResetIni is called again.
        /// </summary>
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
            // Joins the product name and the version name with a single separator, which also goes
            // through Encrypt.TEXT.
            return ProductName + CalabashTools.Encrypt.TEXT(" ") + VersionName;
        }

        /// <summary>
        /// The remembered password is written to the ini file encrypted for the current Windows
        /// user; an empty password stays empty.
        /// </summary>
        public static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return "";
            // The password's UTF-8 bytes are protected with Windows DPAPI in current-user scope
            // with no extra entropy. They are then Base64-encoded so the result fits in a text
            // value, and only the same Windows user can decrypt it.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A value that does not decrypt, such as one saved in plain text before, is returned as it
        /// is.
        /// </summary>
        public static string UnprotectPassword(string saved)
        {
            try
            {
                // Reverses ProtectPassword: Base64-decode, unprotect with the same scope and null
                // entropy, then UTF-8-decode. Invalid Base64, a null value or data protected by
                // another user all throw and end up in the catch.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return saved;
            }
        }

        /// <summary>
        /// These start empty or false; the Default statics above are not copied in here.
        /// </summary>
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

        public void ResetIni()
        {
            // The path is the user's Personal (Documents) folder, then a fixed parent folder, then
            // folderName, then the ini file name.
            this.ini = new IniFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CalabashTools.Encrypt.TEXT("Calabash"), folderName, CalabashTools.Encrypt.TEXT("setting.ini")));
        }
    }
}
