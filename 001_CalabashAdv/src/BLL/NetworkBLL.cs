/*
 * Network and shell helpers for the ad code. HttpGetConnectToServer is the one GET path:
 * AdvBLL.RequestAdvXML, RequestPositionShowURL and both RequestTrackingURL overloads call it, and
 * on any failure they get string.Empty instead of an exception. The tracking overloads repeat the
 * GET a fixed number of times until the body matches the success text, and one of them also writes
 * each attempt into the MainWindow progress log. User info is sent as a form POST through
 * Network.PostWebRequest, the default browser is located through the registry, and errors are
 * shown in message boxes.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using CalabashTools;
using System.Net;
using System.Text;
using System.IO.Compression;
using CalabashAdv.Model;

namespace CalabashAdv.BLL
{
    public class NetworkBLL
    {
        #region 快捷窗口提示工具

        /// <summary>
        /// 打开默认浏览器浏览网页
        /// </summary>
        /// <param name="url">欲打开的链接</param>
        public static void openSiteByDefaultBrowser(string url)
        {
            // The default value of HKEY_CLASSES_ROOT\http\shell\open\command is the command line
            // registered for opening http links: an exe path, often quoted, followed by arguments.
            RegistryKey browserRegisterKey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\");
            string defaultBrowserFilePath = browserRegisterKey.GetValue("").ToString();
            browserRegisterKey.Close();
            // Cuts the command just after ".exe", and for a quoted path the next assignment keeps
            // the closing quote too. In the example, IndexOf gives 7, so the quoted result is the
            // first 12 characters. The existence check below uses that path without quotes.
            string defaultBrowserExe = defaultBrowserFilePath.Substring(0, Encrypt.TEXT(".exe").Length + defaultBrowserFilePath.ToLower().IndexOf(Encrypt.TEXT(".exe")));
            if (defaultBrowserFilePath.StartsWith("\""))
            {
                defaultBrowserExe = defaultBrowserFilePath.Substring(0, 1 + Encrypt.TEXT(".exe").Length + defaultBrowserFilePath.ToLower().IndexOf(Encrypt.TEXT(".exe")));
            }
            if (File.Exists(defaultBrowserExe.Trim('"')))
            {
                // Process.Start gets the cut path as the file name and url as the whole argument
                // string, so any arguments registered after the exe are dropped.
                System.Diagnostics.Process.Start(defaultBrowserExe, url);
            }
            else
            {
                // When the exe is not found, the URL is added to the message so it can be opened
                // by hand.
                showError(Encrypt.TEXT("打开默认浏览器失败, 请手动打开链接") + url);
            }
        }

        /// <summary>
        /// 请求追踪链接，失败时重试，并在窗口中显示进度
        /// </summary>
        /// <param name="window">显示进度的窗口</param>
        /// <param name="url">追踪链接</param>
        public static void RequestTrackingURL(MainWindow window, string url)
        {
            // Each step is appended to the window's progressMessageBuilder and then shown through
            // refreshProgressMessageView, so the log lists the attempts in order.
            window.progressMessageBuilder.Append(
                string.Format(Encrypt.TEXT("[{0}] : 正在访问URL：{1}{2}"),
                DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), url, Environment.NewLine));
            window.refreshProgressMessageView();

            string response = HttpGetConnectToServer(url);
            // The loop test decrements times after comparing it, so the body runs with times at 3,
            // 2, 1 and 0: at most four success checks and five GETs in all, with a 10 ms pause
            // after each retry.
            int times = 3;
            do
            {
                // HttpGetConnectToServer returns string.Empty rather than null on failure, so
                // response is never null here; only a body equal to the success text, ignoring
                // case, ends the loop.
                if (response.ToLower().Equals(Encrypt.TEXT("success")))
                {
                    window.progressMessageBuilder.Append(
                        string.Format(Encrypt.TEXT("[{0}] : URL请求成功.{1}"), DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine)
                    );
                    window.refreshProgressMessageView();
                    return;
                }
                // With times at 3 the log reports attempt 1 failing and attempt 2 starting; with
                // times at 0 it reports attempt 4 and attempt 5.
                window.progressMessageBuilder.Append(
                    string.Format(Encrypt.TEXT("[{0}] : URL第{1}次请求失败尝试请求第{2}次...{3}"), DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), 3 - times + 1, 3 - times + 2, Environment.NewLine)
                    );
                window.refreshProgressMessageView();
                response = HttpGetConnectToServer(url);
                System.Threading.Thread.Sleep(10);
            }
            while (times-- > 0);
        }

        /// <summary>
        /// 请求追踪链接，失败时重试
        /// </summary>
        /// <param name="url">追踪链接</param>
        public static void RequestTrackingURL(string url)
        {
            string response = HttpGetConnectToServer(url);
            // Same retry count as the window overload, without the progress log: up to five GETs.
            int times = 3;
            do
            {
                if (response.ToLower().Equals(Encrypt.TEXT("success")))
                {
                    return;
                }
                response = HttpGetConnectToServer(url);
                System.Threading.Thread.Sleep(10);
            }
            while (times-- > 0);
        }

        /// <summary>
        /// 请求obsplay信息数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string RequestPositionShowURL(string url)
        {
            // Never returns null: an empty response becomes "".
            string response = HttpGetConnectToServer(url);
            if (string.IsNullOrEmpty(response))
            {
                return "";
            }
            return response;
        }

        /// <summary>
        /// 请求用户信息通过登录数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string RequestUserInfoByLoginData(LoginResultModel model, string host, int devIndex, string client_ver, string clientId)
        {
            // Returns "" without sending a request when model is null or host is empty. host is
            // joined directly to a path that starts with '/', so a trailing slash on host would
            // produce a double slash.
            if (model == null || string.IsNullOrEmpty(host))
            {
                return "";
            }
            string path = Encrypt.TEXT("/v1/api/userInfo");
            string url = host + path;
            // The body is a form-encoded string built from the token, client id, device index and
            // client version, and it is sent as ASCII bytes.
            string postData = string.Format(Encrypt.TEXT("access_token={0}&client_id={1}&dev={2}&client_ver={3}"), model.access_token, clientId, devIndex, client_ver);
            return Network.PostWebRequest(url, postData, Encoding.ASCII);
        }

        public static string HttpGetConnectToServer(string serverUrl)
        {
            // Declared outside the try so the catch can close a response that was already
            // received.
            HttpWebResponse resp = null;
            try
            {
                HttpWebRequest req = WebRequest.Create(serverUrl) as HttpWebRequest;
                req.ContentType = Encrypt.TEXT("application/json");
                req.Method = Encrypt.TEXT("GET");
                // The request times out after 15000 ms and caching is disabled, so each call goes
                // to the server. ServicePoint is shared by all requests to the same host, so
                // turning off Expect100Continue affects those requests too.
                req.Timeout = 15000;
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.ServicePoint.Expect100Continue = false;
                resp = req.GetResponse() as HttpWebResponse;
                Stream stream = resp.GetResponseStream();
                // A gzip Content-Encoding is decompressed here by wrapping the stream, because
                // this request does not set AutomaticDecompression.
                if (resp.ContentEncoding.ToLower().Contains(Encrypt.TEXT("gzip")))
                {
                    stream = new GZipStream(stream, CompressionMode.Decompress);
                }
                // The body is always decoded as UTF-8, whatever charset the response declares.
                StreamReader respsr = new StreamReader(stream, Encoding.UTF8);
                string responseStr = respsr.ReadToEnd();
                resp.Close();
                respsr.Close();
                return responseStr;
            }
            catch (Exception)
            {
                // Any exception, including the WebException that GetResponse throws for error
                // status codes, ends up here and yields string.Empty.
                if (resp != null)
                    resp.Close();
                return string.Empty;
            }
        }

        /// <summary>
        /// 快捷显示错误说明
        /// </summary>
        /// <param name="ex">欲显示的异常对象</param>
        public static void showError(Exception ex)
        {
            // Prefixes a fixed error caption to the exception message.
            MessageBox.Show(Encrypt.TEXT("发生错误：") + ex.Message);
        }

        /// <summary>
        /// 快捷显示错误说明
        /// </summary>
        /// <param name="s">欲显示的错误说明</param>
        public static void showError(string s)
        {
            MessageBox.Show(Encrypt.TEXT("发生错误：") + s);
        }

        #endregion
    }
}
