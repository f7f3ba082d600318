// Replacement for the maker's OBSToolsLibs library, which is not in the repo: only the members the
// parts call, written from their callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using CalabashIni;

namespace OBSToolsLibs
{
    public class Common
    {
        public static string qqNumber = "";
        public static string qqLink = "";
        public static IniFile ini;

        /// <summary>
        /// Every caller passes plain text: the text is returned unchanged.
        /// </summary>
        public static string TEXT(string text)
        {
            return text;
        }

        public static void showError(Exception ex)
        {
            MessageBox.Show(TEXT("发生错误：") + ex.Message);
        }

        public static void showError(string s)
        {
            MessageBox.Show(TEXT("发生错误：") + s);
        }

        public static bool is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool isProcessRunning(string name)
        {
            return Process.GetProcessesByName(name).Length > 0;
        }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public static long GetTimeStamp()
        {
            return CalabashTools.DateTimeBLL.CurrentTimeInt();
        }

        /// <summary>
        /// GET; the trimmed UTF-8 body, or "" on any failure.
        /// </summary>
        public static string HttpGetConnectToServer(string url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 15000;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return sr.ReadToEnd().Trim();
            }
            catch
            {
                return "";
            }
        }

        public static string HttpGetConnectToServerForQQ(string url)
        {
            return HttpGetConnectToServer(url);
        }

        /// <summary>
        /// Creates dir and points ini at dir\file.
        /// </summary>
        public static void initIni(string dir, string file)
        {
            Directory.CreateDirectory(dir);
            ini = new IniFile(Path.Combine(dir, file));
        }
    }
}
