/*
 * Static helpers for the ad client: they download a VAST-rooted XML ad list into a local file,
 * parse it into AdvModel objects, and then look up tracking URLs, local image paths and models by
 * id in the parsed data. RequestAdvXML saves the downloaded text. ParseXmlDocument passes the
 * saved file through FileUtils.ReplaceFileContent with "&" and "#And#" before loading it, and
 * ParseAdvmodels turns "#And#" back into "&" in every text value it copies. Local ad files sit
 * under the Personal folder in Calabash\CalabashAdv, which CreateBasePath creates and
 * ParseImagePath points into. The screen DPI is read through Win32 calls, cached, and used by the
 * pixel conversions.
 */
using CalabashAdv.Conf;
using CalabashAdv.Utils;
using CalabashAdv.Model;
using CalabashTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace CalabashAdv.BLL
{
    /// <summary>
    /// Holds no instance data: every member except EncryptToSHA1 is static, and the only shared
    /// field is the cached DPI.
    /// </summary>
    class AdvBLL
    {
        #region Windows系统相关

        /// <summary>
        /// Zero means not read yet; DPI fills it on first access and reuses it afterwards.
        /// </summary>
        private static int _dpi;

        /// <summary>
        /// screen dpi
        /// </summary>
        public static int DPI
        {
            get
            {
                // If GetDeviceCaps returns 0, the cache stays empty and the next access queries
                // the device again.
                if (_dpi == 0)
                {
                    // A null window handle makes GetDC return the device context of the whole
                    // screen.
                    HandleRef desktopHWND = new HandleRef(null, IntPtr.Zero);
                    HandleRef hDC = new HandleRef(null, GetDC(desktopHWND));
                    _dpi = GetDeviceCaps(hDC, 88);
                    // The screen DC is released right after the query so it is not held between
                    // calls.
                    ReleaseDC(desktopHWND, hDC);
                }
                return _dpi;
            }
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetDC(HandleRef hWnd);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);

        [DllImport("GDI32.dll", CharSet = CharSet.Auto)]
        private static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        #endregion

        #region 数据解析工具

        /// <summary>
        /// 请求广告xml文件
        /// </summary>
        /// <param name="xmlUrl"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool RequestAdvXML(string xmlUrl, string path)
        {
            // An empty response returns false before the old file is touched; any exception, from
            // the download or from the file write, is logged and also returns false.
            try
            {
                string xmlStr = NetworkBLL.HttpGetConnectToServer(xmlUrl);
                if (string.IsNullOrEmpty(xmlStr))
                {
                    return false;
                }
                // The old file is deleted before writing, so a later read of path sees only the
                // new response.
                FileIO.DeleteFile(path);
                FileIO.Write2File(path, xmlStr, false);
            }
            catch (Exception e)
            {
                Log.Write(e, Log.LogType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 通过url解析图片名字
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string ParserImageNameByURL(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }
            // The query is not part of the file name.
            string[] segments = url.Split('?')[0].Split('/');
            // Example: "a/b/c.png?x=1" becomes "c.png"; a URL ending in '/' gives "".
            return segments[segments.Length - 1];
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static bool ImageExists(string imagePath)
        {
            FileInfo file = new FileInfo(imagePath);
            if (file.Exists == false)
            {
                return false;
            }
            // A file that exists but is empty also counts as missing.
            if (file.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// duration convert second
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public static int ParserDurationSecond(string label)
        {
            // Returns -1 for a null or empty label; otherwise the label must hold at least three
            // colon-separated parts, as in "HH:MM:SS", and parts after the third are ignored.
            if (string.IsNullOrEmpty(label))
            {
                return -1;
            }
            string[] sp = label.Split(':');
            int h = 0;
            int m = 0;
            int s = 0;
            // A part that is not an integer counts as 0. Example: "00:01:30" gives 0*3600 + 1*60 +
            // 30 = 90, "01:xx:05" gives 3605, and "00:00:30.5" gives 0 because "30.5" fails to
            // parse.
            int.TryParse(sp[0], out h);
            int.TryParse(sp[1], out m);
            int.TryParse(sp[2], out s);
            return h * 3600 + m * 60 + s;
        }

        /// <summary>
        /// get image by image cache list
        /// </summary>
        /// <param name="cacheList"></param>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static ImageModel GetImageModelByCacheList(List<ImageModel> cacheList, string imagePath)
        {
            // Returns the first model whose path equals imagePath exactly (ordinal,
            // case-sensitive), or null when the list is null, the path is empty, or nothing
            // matches.
            if (cacheList == null || string.IsNullOrEmpty(imagePath))
            {
                return null;
            }
            foreach (ImageModel model in cacheList)
            {
                if (model.path.Equals(imagePath))
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// get requestURL by message
        /// </summary>
        /// <param name="model"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string GetRequestURLByMessage(AdvModel model, int message)
        {
            // Only the first creative's linear part is searched; with no creatives, no linear part
            // or no tracking entries the result is "".
            if (model == null || model.InLineModel == null
                || model.InLineModel.creatives.Count == 0
                || model.InLineModel.creatives[0].linear == null
                || model.InLineModel.creatives[0].linear.trackings.Count == 0)
            {
                return "";
            }
            // The map is rebuilt on every call and pairs each AdConfig tracking code with an event
            // name, for example TRACKING_2Q (2) with "midpoint". message must be one of these six
            // codes; any other value makes maps[message] throw KeyNotFoundException.
            Dictionary<int, string> maps = new Dictionary<int, string>();
            maps.Add(AdConfig.TRACKING_START, Encrypt.TEXT("start"));
            maps.Add(AdConfig.TRACKING_1Q, Encrypt.TEXT("firstQuartile"));
            maps.Add(AdConfig.TRACKING_2Q, Encrypt.TEXT("midpoint"));
            maps.Add(AdConfig.TRACKING_3Q, Encrypt.TEXT("thirdQuartile"));
            maps.Add(AdConfig.TRACKING_4Q, Encrypt.TEXT("complete"));
            maps.Add(AdConfig.TRACKING_STOP, Encrypt.TEXT("stop"));
            foreach (AdvModel.InLine.Creative.Linear.Tracking trackObject in model.InLineModel.creatives[0].linear.trackings)
            {
                // The first tracking entry whose EventFlag equals the mapped name wins, and its
                // Value is returned as the URL.
                if (maps[message].Equals(trackObject.EventFlag))
                {
                    return trackObject.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// get advmodel by id
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static AdvModel GetAdModelById(List<AdvModel> list, int id)
        {
            // Linear scan that returns the first model whose obsPlayId equals id, or null if none
            // matches or the list is null.
            if (list == null)
            {
                return null;
            }
            foreach (AdvModel model in list)
            {
                if (model.obsPlayId == id)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// get position show by network
        /// </summary>
        /// <param name="positionShowModel"></param>
        /// <param name="requestURL"></param>
        /// <returns></returns>
        public static void InitPositionShowModelByNetwork(ref PositionShowModel positionShowModel, string requestURL)
        {
            // The model is filled in place by PositionShowModel.ParserPositionShowJson; when the
            // request fails, the text passed to it is "", because RequestPositionShowURL never
            // returns null.
            if (positionShowModel == null)
            {
                return;
            }
            string jsonStr = NetworkBLL.RequestPositionShowURL(requestURL);
            PositionShowModel.ParserPositionShowJson(jsonStr, ref positionShowModel);
            return;
        }

        /// <summary>
        /// parse image path
        /// </summary>
        /// <param name="advModel"></param>
        /// <returns></returns>
        public static string ParseImagePath(AdvModel advModel)
        {
            // Returns "" unless the first creative has a linear part with at least one media file;
            // each level is checked before it is indexed.
            if (advModel == null || advModel.InLineModel == null
                || advModel.InLineModel.creatives == null)
            {
                return "";
            }
            if (advModel.InLineModel.creatives.Count == 0)
            {
                return "";
            }
            if (advModel.InLineModel.creatives[0].linear == null
                || advModel.InLineModel.creatives[0].linear.mediaFiles == null)
            {
                return "";
            }
            if (advModel.InLineModel.creatives[0].linear.mediaFiles.Count == 0)
            {
                return "";
            }
            string path = advModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;

            // The returned path lies in the folder made by CreateBasePath and ends with
            // advModel.saveFilename.
            string loadpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Encrypt.TEXT("Calabash"), Encrypt.TEXT("CalabashAdv"), advModel.saveFilename);
            return loadpath;
        }

        #endregion

        /// <summary>
        /// Loads xmlPath into an XmlDocument. Before loading, the file on disk is passed to
        /// FileUtils.ReplaceFileContent with "&amp;" and "#And#", and ParseAdvmodels replaces
        /// "#And#" with "&amp;" again in each value it copies, so ampersands in the source text
        /// reach the models.
        /// </summary>
        public static XmlDocument ParseXmlDocument(string xmlPath)
        {
            XmlDocument xmlObject = new XmlDocument();
            XmlReaderSettings setting = new XmlReaderSettings();
            // Comments are skipped so comment nodes never appear among the child nodes that
            // ParseAdvmodels casts to XmlElement.
            setting.IgnoreComments = true;
            FileUtils.ReplaceFileContent(xmlPath, Encrypt.TEXT("&"), Encrypt.TEXT("#And#"));
            XmlReader reader = XmlReader.Create(xmlPath, setting);
            try
            {
                xmlObject.Load(reader);
            }
            finally
            {
                // The reader is closed after Load, even a failed one, so the file is not held open.
                reader.Close();
            }
            return xmlObject;
        }

        /// <summary>
        /// Builds one AdvModel per child of the root VAST element, in document order. The first
        /// child node of each ad is read as the InLine block, and its AdSystem, AdTitle,
        /// Description, Impression and Creatives elements are required here: if one is missing,
        /// SelectSingleNode returns null and the next member access throws.
        /// </summary>
        public static List<AdvModel> ParseAdvmodels(string xmlPath)
        {
            XmlDocument xmlObject = ParseXmlDocument(xmlPath);
            XmlNode listnode = xmlObject.SelectSingleNode(Encrypt.TEXT("VAST"));
            XmlNodeList nodes = listnode.ChildNodes;
            List<AdvModel> advmodels = new List<AdvModel>();

            foreach (XmlNode objectnode in nodes)
            {
                AdvModel advModel = new AdvModel();
                XmlElement objectel = (XmlElement)objectnode;
                // Each copied text value goes through this same Regex.Replace, which turns "#And#"
                // back into "&"; the pattern has no regex metacharacters, so it matches literally.
                advModel.AdId = Regex.Replace(objectel.GetAttribute(Encrypt.TEXT("id")), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));

                XmlNodeList children = objectel.ChildNodes;
                // Created only if the AdvModel constructor left InLineModel null.
                if (advModel.InLineModel == null)
                {
                    advModel.InLineModel = new AdvModel.InLine();
                }
                //InLine object
                XmlNode inline = children.Item(0);
                XmlNode adsystem = inline.SelectSingleNode(Encrypt.TEXT("AdSystem"));
                advModel.InLineModel.AdSystem = Regex.Replace(adsystem.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));

                XmlNode adtitle = inline.SelectSingleNode(Encrypt.TEXT("AdTitle"));
                advModel.InLineModel.AdTitle = Regex.Replace(adtitle.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));

                XmlNode advDescription = inline.SelectSingleNode(Encrypt.TEXT("Description"));
                advModel.InLineModel.Description = Regex.Replace(advDescription.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));

                XmlNode inlineImpression = inline.SelectSingleNode(Encrypt.TEXT("Impression"));
                advModel.InLineModel.Impression = Regex.Replace(inlineImpression.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));

                XmlNodeList creatives = inline.SelectSingleNode(Encrypt.TEXT("Creatives")).ChildNodes;
                // Creatives without a Linear child are skipped, so InLineModel.creatives can hold
                // fewer entries than the XML.
                foreach (XmlNode cre in creatives)
                {
                    AdvModel.InLine.Creative creative = new AdvModel.InLine.Creative();
                    //linear
                    XmlNode linear = cre.SelectSingleNode(Encrypt.TEXT("Linear"));
                    if (linear != null)
                    {
                        creative.linear = new AdvModel.InLine.Creative.Linear();
                        // Duration is required inside Linear and is converted to seconds by
                        // ParserDurationSecond, for example "00:00:15" to 15.
                        string duration = linear.SelectSingleNode(Encrypt.TEXT("Duration")).InnerText.Trim();
                        creative.linear.Duration = ParserDurationSecond(duration);
                        //clickthrough
                        XmlNode videoClicksNode = linear.SelectSingleNode(Encrypt.TEXT("VideoClicks"));
                        // VideoClicks is optional, but when it is present it must contain
                        // ClickThrough.
                        if (videoClicksNode != null)
                        {
                            XmlNode clickThrough = videoClicksNode.SelectSingleNode(Encrypt.TEXT("ClickThrough"));
                            if (creative.linear.videoClicks == null)
                            {
                                creative.linear.videoClicks = new AdvModel.InLine.Creative.Linear.VideoClicks();
                            }
                            if (creative.linear.videoClicks.clickThrough == null)
                            {
                                creative.linear.videoClicks.clickThrough = new AdvModel.InLine.Creative.Linear.VideoClicks.ClickThrough();
                            }
                            creative.linear.videoClicks.clickThrough.Value = Regex.Replace(clickThrough.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));
                        }
                        //MediaFiles
                        XmlNode mediaFiles = linear.SelectSingleNode(Encrypt.TEXT("MediaFiles"));
                        if (mediaFiles != null)
                        {
                            XmlNodeList mediaFileList = mediaFiles.ChildNodes;
                            foreach (XmlNode mediafile in mediaFileList)
                            {
                                if (mediafile != null)
                                {
                                    AdvModel.InLine.Creative.Linear.MediaFile mediafileModel = new AdvModel.InLine.Creative.Linear.MediaFile();

                                    int width = 0;
                                    int height = 0;
                                    XmlElement mediael = mediafile as XmlElement;
                                    // A missing or non-numeric width or height is stored as 0,
                                    // because TryParse sets its out value to 0 on failure.
                                    int.TryParse(mediael.GetAttribute(Encrypt.TEXT("width")), out width);
                                    int.TryParse(mediael.GetAttribute(Encrypt.TEXT("height")), out height);
                                    mediafileModel.Width = width;
                                    mediafileModel.Height = height;
                                    mediafileModel.Type = mediael.GetAttribute(Encrypt.TEXT("type"));
                                    mediafileModel.Value = Regex.Replace(mediael.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));
                                    string position = mediael.GetAttribute(Encrypt.TEXT("position"));
                                    // The position attribute holds four numbers split on ',' or
                                    // ';'. Example: "10,20;300,400" gives LeftX 10, LeftY 20,
                                    // RightX 300, RightY 400. Any other count, including a missing
                                    // attribute (which splits into one empty part), leaves the
                                    // four coordinates as the model created them.
                                    string[] positions = position.Split(new char[] { ',', ';' });
                                    if (positions.Length == 4)
                                    {
                                        int left_x = 0;
                                        int.TryParse(positions[0], out left_x);
                                        mediafileModel.LeftX = left_x;
                                        int left_y = 0;
                                        int.TryParse(positions[1], out left_y);
                                        mediafileModel.LeftY = left_y;
                                        int right_x = 0;
                                        int.TryParse(positions[2], out right_x);
                                        mediafileModel.RightX = right_x;
                                        int right_y = 0;
                                        int.TryParse(positions[3], out right_y);
                                        mediafileModel.RightY = right_y;
                                    }
                                    creative.linear.mediaFiles.Add(mediafileModel);
                                }
                            }
                        }

                        //tracking
                        XmlNode trackingEvents = linear.SelectSingleNode(Encrypt.TEXT("TrackingEvents"));
                        if (trackingEvents != null)
                        {
                            XmlNodeList trackingEventsList = trackingEvents.ChildNodes;
                            // Each child of TrackingEvents becomes one Tracking entry holding its
                            // event attribute and trimmed text; GetRequestURLByMessage later
                            // matches on that event value.
                            foreach (XmlNode trackingNode in trackingEventsList)
                            {
                                AdvModel.InLine.Creative.Linear.Tracking track = new AdvModel.InLine.Creative.Linear.Tracking();
                                XmlElement trackingElement = trackingNode as XmlElement;
                                track.EventFlag = trackingElement.GetAttribute(Encrypt.TEXT("event"));
                                track.Value = Regex.Replace(trackingElement.InnerText.Trim(), Encrypt.TEXT("#And#"), Encrypt.TEXT("&"));
                                creative.linear.trackings.Add(track);
                            }
                        }

                        advModel.InLineModel.creatives.Add(creative);
                    }
                }

                // Every child of VAST yields a model, even when none of its creatives were kept.
                advmodels.Add(advModel);
            }
            return advmodels;
        }

        #region //CalabashAdv Base => ~/CalabashAdv

        /// <summary>
        /// Creates Personal\Calabash\CalabashAdv; DirectoryInfo.Create also makes any missing
        /// parent folder, and an existing folder is left as it is.
        /// </summary>
        public static void CreateBasePath()
        {
            //创建数据文件夹
            string basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Encrypt.TEXT("Calabash"), Encrypt.TEXT("CalabashAdv"));
            DirectoryInfo baseDir = new DirectoryInfo(basePath);
            if (baseDir.Exists)
            {
                return;
            }
            baseDir.Create();
        }

        #endregion

        #region 【Mathematics】

        /// <summary>
        /// 转换像素密度为设备无关像素密度
        /// </summary>
        /// <param name="pixels">像素密度</param>
        /// <returns>设备无关像素密度</returns>
        /// <remarks>1 个设备无关的像素等于 1/96 英寸，而像素密度可能会因设备配置而异。</remarks>
        public static double ConvertPixelsToDIPixels(double pixels)
        {
            // Example: at 144 DPI, 150 pixels give 150 * 96 / 144 = 100 device-independent pixels.
            return pixels * 96 / DPI;
        }

        /// <summary>
        /// 转换设备无关像素密度为像素密度
        /// </summary>
        /// <param name="diPixels">设备无关像素密度</param>
        /// <returns>像素密度</returns>
        public static double ConvertDIPixelsToPixels(double diPixels)
        {
            // Inverse of ConvertPixelsToDIPixels: at 144 DPI, 100 device-independent pixels give
            // 100 * 144 / 96 = 150 pixels.
            return diPixels * DPI / 96;
        }

        #endregion

        #region 【Encryption】

        /// <summary>
        /// 计算字符串的SHA1值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string EncryptToSHA1(string str)
        {
            // An instance method, unlike the rest of the class, so it needs an AdvBLL object. The
            // 20-byte SHA-1 digest of the UTF-8 bytes is returned as a 28-character Base64 string;
            // a null str makes GetBytes throw ArgumentNullException.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            //将住转换成字节数组
            byte[] original = Encoding.UTF8.GetBytes(str);
            //计算哈希值
            byte[] hashBytes = sha1.ComputeHash(original);
            //释放资源
            sha1.Clear();
            sha1.Dispose();
            //返回Base64编码的哈希值
            return Convert.ToBase64String(hashBytes);
        }

        #endregion
    }
}
