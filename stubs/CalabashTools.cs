// Replacement for the maker's CalabashTools library, which is not in the repo: only the members the
// parts call, written from their callers.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Controls;

namespace CalabashTools
{
    public class Encrypt
    {
        /// <summary>
        /// Every caller passes plain text: the text is returned unchanged.
        /// </summary>
        public static string TEXT(string text)
        {
            return text;
        }
    }

    public class Log
    {
        public enum LogType
        {
            Error,
            ERROR,
            err,
            Message
        }

        /// <summary>
        /// When set, each line is also written to the debug output.
        /// </summary>
        public static bool isDebug = false;

        public static void Write(Exception e)
        {
            Write(e, LogType.Error);
        }

        public static void Write(Exception e, LogType type)
        {
            Write(string.Format("[{0}] {1}{2}{3}", type, e.Message, Environment.NewLine, e.StackTrace));
        }

        /// <summary>
        /// Appends a timestamped line to Documents\Calabash\Log\{date}.log; never throws.
        /// </summary>
        public static void Write(string message)
        {
            try
            {
                string line = string.Format("[{0}] {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message);
                if (isDebug)
                    System.Diagnostics.Debug.WriteLine(line);
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Calabash", "Log", DateTimeBLL.Format2Date(DateTime.Now) + ".log");
                FileIO.Write2File(path, line + Environment.NewLine, true);
            }
            catch
            {
            }
        }
    }

    public class FileIO
    {
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Writes UTF-8 text, creating the folder first.
        /// </summary>
        public static void Write2File(string path, string text, bool append)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (append)
                File.AppendAllText(path, text, Encoding.UTF8);
            else
                File.WriteAllText(path, text, Encoding.UTF8);
        }

        public static bool ExistFile(string path)
        {
            return File.Exists(path);
        }
    }

    public class Network
    {
        /// <summary>
        /// Form POST; the reply body, or "" on any failure.
        /// </summary>
        public static string PostWebRequest(string url, string postData, Encoding encoding)
        {
            try
            {
                byte[] data = encoding.GetBytes(postData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = data.Length;
                req.Timeout = 15000;
                using (Stream s = req.GetRequestStream())
                    s.Write(data, 0, data.Length);
                using (WebResponse resp = req.GetResponse())
                using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return sr.ReadToEnd();
            }
            catch (Exception e)
            {
                Log.Write(e);
                return "";
            }
        }

        /// <summary>
        /// ICMP ping; false on any failure.
        /// </summary>
        public static bool NetworkPing(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                    return ping.Send(host, 3000).Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }
    }

    public class DateTimeBLL
    {
        public static string GetTimeHHMMSSByDateTime2(DateTime time)
        {
            return time.ToString("HH:mm:ss");
        }

        public static string Format2Date(DateTime time)
        {
            return time.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public static long CurrentTimeInt()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }

    public class Contact
    {
        private static string qqNumber = "";
        public static string qqLink = "";

        /// <summary>
        /// Fetches the group number and join link once in the background, then shows the number
        /// on the button after the prefix.
        /// </summary>
        public static void UpdateQQNumber(ContentControl button, string prefix)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (_, e) =>
            {
                if (string.IsNullOrEmpty(qqNumber))
                {
                    qqNumber = OBSToolsLibs.Common.HttpGetConnectToServerForQQ("http://www.dialogsite.example/qq.php?key=1");
                    qqLink = OBSToolsLibs.Common.HttpGetConnectToServerForQQ("http://www.dialogsite.example/qq.php?key=2");
                }
            };
            worker.RunWorkerCompleted += (_, e) =>
            {
                button.Content = prefix + qqNumber;
            };
            worker.RunWorkerAsync();
        }
    }

    public class ImageUtils
    {
        /// <summary>
        /// Downloads url to localPath, creating the folder; the file is complete when this returns.
        /// A failed download leaves no file behind.
        /// </summary>
        public static void DownloadImageAsync(string url, string localPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                using (WebClient wc = new WebClient())
                    wc.DownloadFile(url, localPath);
            }
            catch (Exception e)
            {
                Log.Write(e);
                try { FileIO.DeleteFile(localPath); } catch { }
            }
        }
    }

    /// <summary>
    /// Stand-in for the maker's start-up check against its own server, whose protocol no file
    /// shows: it logs the call, and lets nothing pass or stop.
    /// </summary>
    public class Check
    {
        public enum Type
        {
            ad
        }

        public void start(int index, Type type, int versionCode, string a, string unionid, string b, string c)
        {
            Log.Write(string.Format("check: {0} {1} {2} {3}", index, type, versionCode, unionid));
        }
    }

    public class MD5
    {
        /// <summary>
        /// Lower-case hex MD5 of a file's bytes.
        /// </summary>
        public static string Md5File(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return MD5String.ToHex(md5.ComputeHash(fs));
        }
    }

    public class MD5String
    {
        /// <summary>
        /// Lower-case hex MD5 of the string's UTF-8 bytes.
        /// </summary>
        public static string md5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        internal static string ToHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
