/*
 * Loads an ad description from an XML address, downloads the ad's image, and writes the image with
 * its pixel rectangle and play length into a shared-memory block named after the scene GUID. It
 * also answers tracking window messages by requesting each ad's tracking URLs and logging
 * progress. Show_ADV_Button_Click runs downloadXMLFile, then parserXML (which calls getXmlDocument
 * and parserAdmodels), on a BackgroundWorker and ends with ShowImage, while RequestAdvDetailModel
 * runs the same two steps synchronously for a given URL. These steps hand work on through the
 * xmlURL, xmlPath and imagePath fields, so each step reads the path the step before it wrote.
 * Progress text builds up in progressMessageBuilder from any thread and reaches the text box only
 * through refreshProgressMessageView on the dispatcher. WndProc finds ads in adModelList, which
 * parserXML fills, and keeps each ad's last stage in lastStateDict.
 */
using CalabashAdv.BLL;
using CalabashAdv.Conf;
using CalabashAdv.Model;
using CalabashAdv.Utils;
using CalabashDialog;
using CalabashShare;
using CalabashTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace CalabashAdv
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 图片在共享内存中的位置
        /// </summary>
        private ShareMemory bitmapShareMemory;

        /// <summary>
        /// 用于判断对应的OBS进程是否存在
        /// </summary>
        private int obsPid;

        /// <summary>
        /// 场景的GUID
        /// </summary>
        private string sceneGuid;

        /// <summary>
        /// url与广告模型的对应关系
        /// </summary>
        public Dictionary<string, AdvCoupleModel> coupleModels;

        /// <summary>
        /// XML下载地址
        /// </summary>
        private string xmlURL = "";

        /// <summary>
        /// XML在本机的地址
        /// </summary>
        private string xmlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CDBurning), CalabashTools.Encrypt.TEXT("Calabash"));

        /// <summary>
        /// 图片在本机的地址
        /// </summary>
        private string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CalabashTools.Encrypt.TEXT("20161226094403.jpg"));

        /// <summary>
        /// 已解析的广告模型
        /// </summary>
        private List<AdvModel> adModelList = new List<AdvModel>();

        /// <summary>
        /// 进度信息
        /// </summary>
        public StringBuilder progressMessageBuilder = new StringBuilder();

        /// <summary>
        /// 图片模型缓存
        /// </summary>
        private List<ImageModel> cacheList = new List<ImageModel>();

        /// <summary>
        /// 每个广告最后一次的播放状态
        /// </summary>
        private Dictionary<int, int> lastStateDict = new Dictionary<int, int>();

        /// <summary>
        /// Without arguments sceneGuid stays null, so the shared-memory name built later is only
        /// the prefix, since concatenating null adds nothing.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Starts a background write of the placeholder image, so the shared block gets content
            // before any ad is shown.
            ChangeEmptyImage2ShareMemory();
        }

        /// <summary>
        /// args[1] becomes sceneGuid and both arguments are optional, but a present args[0] must be
        /// an integer: a non-numeric value makes int.Parse throw FormatException out of the
        /// constructor.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();
            if (args.Count() > 0 && args[0] != null && !string.IsNullOrEmpty(args[0]))
            {
                obsPid = int.Parse(args[0]);
            }
            if (args.Count() > 1 && args[1] != null && !string.IsNullOrEmpty(args[1]))
            {
                sceneGuid = args[1];
            }
            // Must come after sceneGuid is assigned, because whichever call first creates
            // bitmapShareMemory builds sceneGuid into the block's name, and every later write
            // reuses that block.
            ChangeEmptyImage2ShareMemory();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Download_XML_Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Show_Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Show_GIF_Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs the whole chain off the UI thread. The progress bar moves through 10 when no
        /// address is entered, 20 while downloading, 30 after the download, 40 and 50 around
        /// parsing, 60 once the image address is known, 70 after the image check, 85 when ShowImage
        /// hands the image over and 100 at completion; failed steps set 0.
        /// </summary>
        private void Show_ADV_Button_Click(object sender, RoutedEventArgs e)
        {
            // Both lambdas capture this local: parserXML fills it through ref inside DoWork, and
            // RunWorkerCompleted, which runs only after DoWork ends, reads it.
            AdvModel adModel = null;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (o, workArgs) =>
            {
                // The text box belongs to the UI thread, so it is read through a synchronous
                // Invoke, and the worker waits here until xmlURL has been set.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    xmlURL = XmlUrl_TextBox.Text.Trim();
                    if (string.IsNullOrEmpty(xmlURL))
                    {
                        progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 尚未输入XML的地址，请输入地址后重试{1}"),
                            CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                        refreshProgressMessageView();

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            Progress_Message_ProgressBar.Value = 10;
                        }));

                        // This return leaves only the dispatcher lambda, not DoWork, which is why
                        // the empty check is repeated after Invoke.
                        return;
                    }
                }));

                if (string.IsNullOrEmpty(xmlURL))
                {
                    return;
                }

                //下载XML
                bool downloadResult = downloadXMLFile();

                // Early returns leave workArgs.Result null, and the completion handler treats that
                // the same as a false parse result.
                if (!downloadResult)
                {
                    return;
                }

                //解析XML（主要是获取图片地址）
                bool parserResult = parserXML(ref adModel);
                // True only when an ad was parsed and its image file was found; an exception
                // thrown anywhere in DoWork ends up in completedArgs.Error instead.
                workArgs.Result = parserResult;
            };

            //完成后的事件
            bw.RunWorkerCompleted += (o, completedArgs) =>
            {
                // A missing address, a failed download or a failed parse was already reported, and
                // an exception is reported here: none of them shows the image or reaches 100%.
                if (completedArgs.Error != null)
                {
                    progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : XML 文件解析出错.请查检后重试.{1}"),
                        CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                    refreshProgressMessageView();
                    CalabashTools.Log.Write(completedArgs.Error, CalabashTools.Log.LogType.Error);
                }
                // true.Equals compares against the boxed Result, so both a null Result and a false
                // one stop here.
                if (completedArgs.Error != null || !true.Equals(completedArgs.Result))
                {
                    return;
                }

                //展示图片
                ShowImage(adModel);

                // The completion handler runs on the thread that started the worker, here the UI
                // thread, so this BeginInvoke queues behind ShowImage's own 85% update at the same
                // priority and the bar ends at 100.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Progress_Message_ProgressBar.Value = 100;
                }));
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 下载XML文件
        /// </summary>
        /// <returns></returns>
        private bool downloadXMLFile()
        {
            // Downloads into a new GUID-named file in the temp folder and stores that path in
            // xmlPath, which getXmlDocument reads later, so this must run before parserXML for the
            // same URL.
            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 正在下载 XML 文件...{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress_Message_ProgressBar.Value = 20;
            }));

            // A new GUID on each call gives every download its own file, so a later download never
            // overwrites an earlier one.
            xmlPath = Path.Combine(Path.GetTempPath(), string.Format(CalabashTools.Encrypt.TEXT("{0}.xml"), Guid.NewGuid()));
            // AdvBLL.RequestAdvXML reports success as a bool, which this method turns into a log
            // line and a progress value of either 0 or 30.
            bool downloadResult = AdvBLL.RequestAdvXML(xmlURL, xmlPath);

            if (!downloadResult)
            {
                progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : XML 文件下载失败{1}"),
                    CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                refreshProgressMessageView();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Progress_Message_ProgressBar.Value = 0;
                }));

                return false;
            }
            else
            {
                progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : XML 文件已下载完成，等待解析{1}"),
                    CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                refreshProgressMessageView();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Progress_Message_ProgressBar.Value = 30;
                }));

                return true;
            }
        }

        /// <summary>
        /// 解析XML
        /// </summary>
        /// <returns></returns>
        private bool parserXML(ref AdvModel adModel)
        {
            // Parses the downloaded file, keeps only the first ad, records it in the adModelList
            // field for tracking lookups, then downloads that ad's first media file next to the
            // executable. It returns false when no ad is found or no image file exists afterwards;
            // malformed XML or missing nodes throw instead.
            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 正在解析 XML 文件...{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress_Message_ProgressBar.Value = 40;
            }));

            //解析XML数据
            List<AdvModel> adModelList = parserAdmodels();
            // The local adModelList hides the field of the same name, and only the chosen ad is
            // copied into the field.
            if (adModelList == null || adModelList.Count == 0)
            {
                progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : XML 文件解析出错.请查检后重试.{1}"),
                    CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                refreshProgressMessageView();
                return false;
            }
            // Only the first ad in the document is used; any others are parsed and then dropped.
            adModel = adModelList[0];
            // WndProc looks ads up in this field by id, so only ads added here can receive
            // tracking messages. Each successful parse appends again, even for a URL that was
            // parsed before.
            this.adModelList.Add(adModel);

            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : XML 文件解析完成.{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress_Message_ProgressBar.Value = 50;
            }));
            if (adModelList == null)
            {
                return false;
            }

            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 正在解析图片地址...{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();

            //获取图片下载地址
            string imageURL = adModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;
            // The image address comes from the first creative's first media file, so an ad with no
            // creatives, no linear part or no media files throws at the line above, and the
            // exception reaches the caller.
            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片地址：{1}{2}"), CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now),
                imageURL, Environment.NewLine));
            refreshProgressMessageView();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress_Message_ProgressBar.Value = 60;
            }));

            //下载图片
            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 正在下载图片...{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();

            // The local file name is derived from the URL by AdvBLL.ParserImageNameByURL, which
            // lets ShowImage rebuild the same path from the same URL later.
            imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AdvBLL.ParserImageNameByURL(imageURL));
            ImageUtils.DownloadImageAsync(imageURL, imagePath);

            //判断图片是否下载下来，不然后面的就没有任何意义了
            if (!AdvBLL.ImageExists(imagePath))
            {
                progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片下载失败.{1}"),
                    CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                refreshProgressMessageView();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Progress_Message_ProgressBar.Value = 0;
                }));

                return false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Progress_Message_ProgressBar.Value = 70;
                }));

                progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片下载完成.{1}"),
                    CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                refreshProgressMessageView();

                return true;
            }
        }

        /// <summary>
        /// 显示图片
        /// </summary>
        /// <param name="adModel"></param>
        public void ShowImage(AdvModel adModel)
        {
            // Turns the ad's first media file into an ImageModel, reusing a cached model for the
            // same image path, and writes it to shared memory.
            if (adModel == null)
            {
                return;
            }

            //开始后，进度条显示85%
            int duration = 0;
            // This guard only affects the duration shown in the log message.
            if (adModel.InLineModel != null
                && adModel.InLineModel.creatives.Count > 0
                && adModel.InLineModel.creatives[0].linear != null)
            {
                duration = adModel.InLineModel.creatives[0].linear.Duration;
            }

            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片即将播放(总时长：{1}秒)...{2}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), duration, Environment.NewLine));
            refreshProgressMessageView();

            string imageURL = adModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;
            imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AdvBLL.ParserImageNameByURL(imageURL));

            //变更图片
            ImageModel imageModel = AdvBLL.GetImageModelByCacheList(cacheList, imagePath);
            // The cache is keyed by image path. The pixel rectangle is computed only the first
            // time a path is seen, while seconds and modelFlag below are refreshed on every call.
            if (imageModel == null)
            {
                imageModel = new ImageModel();
                imageModel.guid = sceneGuid;
                imageModel.path = imagePath;
                // Positions arrive as percentages of the screen and are scaled to a 1920×1080
                // frame, and values of 0 or less are kept as they are. Example: the position
                // 41.04,36.11;80.5,67.59 is truncated to 41, 36, 80 and 67, which gives a left of
                // about 787, a top of about 388, a left2 of 1536 and a top2 of about 723.
                imageModel.left = adModel.InLineModel.creatives[0].linear.mediaFiles[0].LeftX;
                if (imageModel.left > 0)
                {
                    imageModel.left = imageModel.left * 1920 / 100;

                }
                imageModel.top = adModel.InLineModel.creatives[0].linear.mediaFiles[0].LeftY;
                if (imageModel.top > 0)
                {
                    imageModel.top = imageModel.top * 1080 / 100;

                }
                imageModel.left2 = adModel.InLineModel.creatives[0].linear.mediaFiles[0].RightX;
                if (imageModel.left2 > 0)
                {
                    imageModel.left2 = imageModel.left2 * 1920 / 100;
                }
                imageModel.top2 = adModel.InLineModel.creatives[0].linear.mediaFiles[0].RightY;
                if (imageModel.top2 > 0)
                {
                    imageModel.top2 = imageModel.top2 * 1080 / 100;
                }

                // The cached entry is the same object as imageModel, so the seconds and modelFlag
                // set below also change what the cache holds.
                cacheList.Add(imageModel);
            }

            imageModel.seconds = adModel.InLineModel.creatives[0].linear.Duration;
            imageModel.modelFlag = adModel.obsPlayId;

            // Returns without writing if the image file is missing, yet the log line below still
            // reports that playback started.
            ChangeImage2ShareMemory(imageModel);

            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片开始播放...{1}"),
                CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
            refreshProgressMessageView();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Progress_Message_ProgressBar.Value = 85;
            }));
        }

        /// <summary>
        /// 通过图片模型显示图片
        /// </summary>
        /// <param name="imageModel"></param>
        public void ShowImage(ImageModel imageModel)
        {
            // Skips the cache and the coordinate conversion, so the model is sent exactly as
            // given.
            if (imageModel == null)
            {
                return;
            }

            ChangeImage2ShareMemory(imageModel);
        }

        /// <summary>
        /// 图片背景为空（必须设置一个透明图片）
        /// </summary>
        public void ChangeEmptyImage2ShareMemory()
        {
            // Runs on a worker thread, so callers such as the constructors and WndProc return
            // before the placeholder has been written.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (o, workArgs) =>
            {
                // Created on first use, both here and in ChangeImage2ShareMemory, with the same
                // name and a size argument of 1024 * 8 = 8192, so whichever call runs first
                // creates the block.
                if (bitmapShareMemory == null)
                {
                    bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.ADV, CalabashTools.Encrypt.TEXT("ADV") + sceneGuid, 1024 * 8);
                }

                ShareBitmapFileModel shareBitmapFileModel = new ShareBitmapFileModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CalabashTools.Encrypt.TEXT("default.png")));
                // The placeholder carries -1 in para1 and para2, where a real image carries its
                // seconds and play id, and it sets no position or size.
                shareBitmapFileModel.para1 = -1;
                shareBitmapFileModel.para2 = -1;

                ShareBLL.SendBitmapFile(bitmapShareMemory, shareBitmapFileModel, true);
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 更换图片至共享内存中
        /// </summary>
        private void ChangeImage2ShareMemory(ImageModel imageModel)
        {
            // An empty path or a path with no file ends the call without sending anything.
            if (string.IsNullOrEmpty(imageModel.path))
            {
                return;
            }
            if (!File.Exists(imageModel.path))
            {
                return;
            }

            if (bitmapShareMemory == null)
            {
                bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.ADV, CalabashTools.Encrypt.TEXT("ADV") + sceneGuid, 1024 * 8);
            }

            ShareBitmapFileModel shareBitmapFileModel = new ShareBitmapFileModel(imageModel.path);
            // para1 holds the display length in seconds, para2 the ad's play id, and para3 and
            // para4 the top-left corner in pixels.
            shareBitmapFileModel.para1 = imageModel.seconds;
            shareBitmapFileModel.para2 = imageModel.modelFlag;
            //图片位置
            shareBitmapFileModel.para3 = imageModel.left;
            shareBitmapFileModel.para4 = imageModel.top;

            //图片尺寸
            shareBitmapFileModel.width = (imageModel.left2 - imageModel.left);
            // Width and height are the differences between the corners. With the example from
            // ShowImage, that is 1536 − 787 = 749 wide and 723 − 388 = 335 high.
            shareBitmapFileModel.height = (imageModel.top2 - imageModel.top);
            ShareBLL.SendBitmapFile(bitmapShareMemory, shareBitmapFileModel, true);
        }

        /// <summary>
        /// 读取XML文档
        /// </summary>
        /// <returns></returns>
        private XmlDocument getXmlDocument()
        {
            // Rewrites the downloaded file on disk, replacing every ampersand with a placeholder
            // token before loading it, and parserAdmodels turns the token back into an ampersand
            // in each text it reads. Without this, a bare ampersand inside a URL would make the
            // XML reader throw.
            XmlDocument xmlDocument = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true; //忽略文档里面的注释
            //读取XmlReaderSettings对象
            FileUtils.ReplaceFileContent(xmlPath, CalabashTools.Encrypt.TEXT("&"), CalabashTools.Encrypt.TEXT("#And#"));
            // The finally block closes the reader even when Load throws on malformed XML.
            XmlReader reader = XmlReader.Create(xmlPath, settings);
            try
            {
                xmlDocument.Load(reader);
            }
            finally
            {
                reader.Close(); //加载后要关闭.不关闭删除会报异常
            }

            return xmlDocument;
        }

        /// <summary>
        /// 解析广告模型
        /// </summary>
        /// <returns></returns>
        private List<AdvModel> parserAdmodels()
        {
            // Treats each child of the root node as an ad and takes each ad's first child as its
            // inline node. The AdSystem, AdTitle, Description, Impression and Creatives children
            // of that node are all required, because a missing one throws NullReferenceException.
            XmlDocument document = getXmlDocument();
            XmlNode root = document.SelectSingleNode(CalabashTools.Encrypt.TEXT("VAST"));
            // If the root node is not found, root is null and this line throws.
            XmlNodeList vastNodeList = root.ChildNodes;
            List<AdvModel> adModelList = new List<AdvModel>();
            foreach (XmlNode adNode in vastNodeList)
            {
                AdvModel adModel = new AdvModel();
                // The reader settings drop comments, but any other child that is not an element,
                // such as text, makes this cast throw.
                XmlElement adElement = (XmlElement)adNode;
                adModel.AdId = Regex.Replace(adElement.GetAttribute(CalabashTools.Encrypt.TEXT("id")), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));//添加节点属性值
                XmlNodeList nodeList = adElement.ChildNodes;//获取其所有的子“节点”
                if (adModel.InLineModel == null)
                {
                    adModel.InLineModel = new AdvModel.InLine();
                }
                XmlNode inlineNode = nodeList.Item(0);
                XmlNode adSystemNode = inlineNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("AdSystem"));
                adModel.InLineModel.AdSystem = Regex.Replace(adSystemNode.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));
                XmlNode adTitleNode = inlineNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("AdTitle"));
                adModel.InLineModel.AdTitle = Regex.Replace(adTitleNode.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));

                XmlNode descriptionNode = inlineNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("Description"));
                adModel.InLineModel.Description = Regex.Replace(descriptionNode.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));

                XmlNode impressionNode = inlineNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("Impression"));
                adModel.InLineModel.Impression = Regex.Replace(impressionNode.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));

                XmlNodeList creativesNodeList = inlineNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("Creatives")).ChildNodes;
                // Creatives without a Linear child are never added, so creatives[0] is the first
                // creative that has one.
                foreach (XmlNode creativeNode in creativesNodeList)
                {
                    AdvModel.InLine.Creative creative = new AdvModel.InLine.Creative();
                    XmlNode linearNode = creativeNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("Linear"));
                    if (linearNode != null)
                    {
                        creative.linear = new AdvModel.InLine.Creative.Linear();

                        //解析视频时长
                        string durationString = linearNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("Duration")).InnerText.Trim();
                        // Duration must exist inside Linear, and AdvBLL.ParserDurationSecond turns
                        // its text into the seconds count later used as the display length.
                        creative.linear.Duration = AdvBLL.ParserDurationSecond(durationString);

                        //解析VideoClicks
                        XmlNode videoClicksNode = linearNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("VideoClicks"));
                        if (videoClicksNode != null)
                        {
                            // A VideoClicks node without a ClickThrough child throws when its
                            // InnerText is read below.
                            XmlNode clickThroughNode = videoClicksNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("ClickThrough"));

                            if (creative.linear.videoClicks == null)
                            {
                                creative.linear.videoClicks = new AdvModel.InLine.Creative.Linear.VideoClicks();
                            }
                            if (creative.linear.videoClicks.clickThrough == null)
                            {
                                creative.linear.videoClicks.clickThrough = new AdvModel.InLine.Creative.Linear.VideoClicks.ClickThrough();
                            }
                            creative.linear.videoClicks.clickThrough.Value = Regex.Replace(clickThroughNode.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));


                        }

                        //解析MediaFiles
                        XmlNode mediaFilesNode = linearNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("MediaFiles"));
                        if (mediaFilesNode != null)
                        {
                            XmlNodeList mediaFilesListNode = mediaFilesNode.ChildNodes;
                            foreach (XmlNode mediaFileNode in mediaFilesListNode)
                            {
                                if (mediaFileNode != null)
                                {
                                    AdvModel.InLine.Creative.Linear.MediaFile mediaFile = new AdvModel.InLine.Creative.Linear.MediaFile();
                                    int width = 0, height = 0;
                                    XmlElement mediaFileElement = mediaFileNode as XmlElement;
                                    // A width or height that is absent or cannot be parsed ends up
                                    // as 0, because TryParse writes 0 when it fails.
                                    int.TryParse(mediaFileElement.GetAttribute(CalabashTools.Encrypt.TEXT("width")), out width);
                                    int.TryParse(mediaFileElement.GetAttribute(CalabashTools.Encrypt.TEXT("height")), out height);
                                    mediaFile.Width = width;
                                    mediaFile.Height = height;
                                    mediaFile.Type = mediaFileElement.GetAttribute(CalabashTools.Encrypt.TEXT("type"));
                                    mediaFile.Value = Regex.Replace(mediaFileElement.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));
                                    //position="41.041666666666671,36.111111111111114;80.5,67.592592592592595"
                                    string position = mediaFileElement.GetAttribute(CalabashTools.Encrypt.TEXT("position"));
                                    // Splitting on both separators turns "x1,y1;x2,y2" into four
                                    // parts, and any other count leaves the coordinates unset.
                                    string[] positions = position.Split(new Char[] { ',', ';' });
                                    //position left-x and left-y;right-x and right-y
                                    if (positions.Length == 4)
                                    {
                                        double lx = 0;
                                        // Invariant culture keeps '.' as the decimal point
                                        // whatever the machine's locale. The int cast then
                                        // truncates toward zero, so 41.04 becomes 41 and 80.5
                                        // becomes 80, and a failed parse gives 0.
                                        double.TryParse(positions[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lx);
                                        mediaFile.LeftX = (int)lx;
                                        double ly = 0;
                                        double.TryParse(positions[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ly);
                                        mediaFile.LeftY = (int)ly;
                                        double rx = 0;
                                        double.TryParse(positions[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rx);
                                        mediaFile.RightX = (int)rx;
                                        double ry = 0;
                                        double.TryParse(positions[3], NumberStyles.Float, CultureInfo.InvariantCulture, out ry);
                                        mediaFile.RightY = (int)ry;
                                    }
                                    creative.linear.mediaFiles.Add(mediaFile);
                                }
                            }
                        }

                        //解析TrackingEvents
                        XmlNode trackingEventsNode = linearNode.SelectSingleNode(CalabashTools.Encrypt.TEXT("TrackingEvents"));
                        if (trackingEventsNode != null)
                        {
                            XmlNodeList trackingListNode = trackingEventsNode.ChildNodes;
                            foreach (XmlNode trackingNode in trackingListNode)
                            {
                                AdvModel.InLine.Creative.Linear.Tracking tracking = new AdvModel.InLine.Creative.Linear.Tracking();
                                XmlElement trackingElement = trackingNode as XmlElement;
                                tracking.EventFlag = trackingElement.GetAttribute(CalabashTools.Encrypt.TEXT("event"));
                                tracking.Value = Regex.Replace(trackingElement.InnerText.Trim(), CalabashTools.Encrypt.TEXT("#And#"), CalabashTools.Encrypt.TEXT("&"));
                                creative.linear.trackings.Add(tracking);
                            }
                        }

                        adModel.InLineModel.creatives.Add(creative);
                    }
                }
                adModelList.Add(adModel);

            }
            return adModelList;
        }

        /// <summary> 
        /// 刷新进度信息的View值 
        /// </summary> 
        public void refreshProgressMessageView()
        {
            //异步实现
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Copies the whole accumulated log each time, so the box shows the full history.
                // It can be called from any thread, because the update is queued on the
                // dispatcher.
                Progress_Message_TextBox.Text = progressMessageBuilder.ToString();
                Progress_Message_TextBox.ScrollToEnd();
            }));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left mouse button is down,
                // so any failure is logged instead of escaping the handler.
                this.DragMove();
            }
            catch (Exception exception)
            {
                CalabashTools.Log.Write(exception, CalabashTools.Log.LogType.Error);
            }
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets up the contact button with the given label through CalabashTools.Contact.
            CalabashTools.Contact.UpdateQQNumber(QQButton, CalabashTools.Encrypt.TEXT("交流群: "));
        }

        private void QQButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When no link is known yet, the button is refreshed once and the link is read
                // again before it is opened in the default browser.
                string contactQQ = CalabashTools.Contact.qqLink;
                if (string.IsNullOrEmpty(contactQQ))
                {
                    CalabashTools.Contact.UpdateQQNumber(QQButton, CalabashTools.Encrypt.TEXT("交流群: "));
                }
                contactQQ = CalabashTools.Contact.qqLink;
                NetworkBLL.openSiteByDefaultBrowser(contactQQ);
            }
            catch (Exception exception)
            {
                CalabashTools.Log.Write(exception, CalabashTools.Log.LogType.Error);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from this point, so the hook that lets WndProc see raw
            // window messages is attached here.
            System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (source != null)
            {
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
        }

        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            try
            {
                // Only WM_TRACKING is handled, with wParam carrying the ad id and lParam the
                // playback stage. handled is never set, so every message also goes on to normal
                // processing.
                if (msg == AdConfig.WM_TRACKING)
                {
                    int id = (int)wParam;
                    int progressMessage = (int)lParam;

                    // Ads are looked up in adModelList, so only ads that went through parserXML
                    // are tracked; an unknown id, or an ad with no tracking entries, is ignored.
                    AdvModel adModel = AdvBLL.GetAdModelById(adModelList, id);
                    if (adModel == null)
                    {
                        return IntPtr.Zero;
                    }
                    if (adModel == null
                        || adModel.InLineModel == null
                        || adModel.InLineModel.creatives.Count == 0
                        || adModel.InLineModel.creatives[0].linear == null
                        || adModel.InLineModel.creatives[0].linear.trackings.Count == 0)
                    {
                        return IntPtr.Zero;
                    }

                    //0：显示；1：25%；2：50%；3：75%；4：100%；-1：隐藏

                    if (progressMessage == AdConfig.TRACKING_STOP)
                    {
                        // For the stop stage, a request goes out only if the id was seen before
                        // and its last stage was not 4Q, and the first message seen for an id is
                        // only recorded. Example: stages 0, 1, 2 and then stop send a stop
                        // request, while 0 through 4Q and then stop do not.
                        if (lastStateDict.ContainsKey(id))
                        {
                            if (lastStateDict[id] != AdConfig.TRACKING_4Q) //最后一个状态是4的时候，表示已经发送过了，就不再发送了
                            {
                                NetworkBLL.RequestTrackingURL(this, AdvBLL.GetRequestURLByMessage(adModel, progressMessage));
                                lastStateDict[id] = progressMessage;
                            }
                        }
                        else
                        {
                            lastStateDict.Add(id, progressMessage);
                        }

                        // A separator line closes each play in the log whether or not a request
                        // was sent.
                        progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("------------------------------------------------------------------{0}"), Environment.NewLine));
                        refreshProgressMessageView();
                    }
                    else
                    {
                        // Stage 0 (shown) writes no log line, but like every stage other than stop
                        // it still sends its tracking request and is recorded as the last stage.
                        if (progressMessage == AdConfig.TRACKING_1Q)
                        {
                            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片播放进度：25%{1}"), CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                        }
                        else if (progressMessage == AdConfig.TRACKING_2Q)
                        {
                            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片播放进度：50%{1}"), CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                        }
                        else if (progressMessage == AdConfig.TRACKING_3Q)
                        {
                            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片播放进度：75%{1}"), CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                        }
                        else if (progressMessage == AdConfig.TRACKING_4Q)
                        {
                            progressMessageBuilder.Append(string.Format(CalabashTools.Encrypt.TEXT("[{0}] : 图片播放进度：100%{1}"), CalabashTools.DateTimeBLL.GetTimeHHMMSSByDateTime2(DateTime.Now), Environment.NewLine));
                        }
                        refreshProgressMessageView();

                        // AdvBLL.GetRequestURLByMessage picks the URL for this stage from the ad's
                        // tracking entries, and NetworkBLL.RequestTrackingURL sends it.
                        NetworkBLL.RequestTrackingURL(this, AdvBLL.GetRequestURLByMessage(adModel, progressMessage));

                        if (lastStateDict.ContainsKey(id))
                        {
                            lastStateDict[id] = progressMessage;
                        }
                        else
                        {
                            lastStateDict.Add(id, progressMessage);
                        }
                    }

                    //100%之后，恢复空图片
                    if (progressMessage == AdConfig.TRACKING_4Q)
                    {
                        // Reaching 100% puts the placeholder image back into shared memory, after
                        // the request for this stage has been issued.
                        ChangeEmptyImage2ShareMemory();
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception here is shown in an error dialog with a fixed code and then
                // logged, so it never leaves the message hook.
                new SelfBLL.DialogError(21001001, CalabashTools.Encrypt.TEXT("其他异常"), err).Show();
                CalabashTools.Log.Write(err, CalabashTools.Log.LogType.Error);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 添加一个“url对模型”到对应的类中
        /// </summary>
        /// <param name="url"></param>
        /// <param name="model"></param>
        public void AddCoupleModel(string url, AdvCoupleModel model)
        {
            // Ignores empty URLs and null models and creates the map on first use. The first model
            // registered for a URL is kept, and later ones for the same URL are dropped.
            if (string.IsNullOrEmpty(url) || model == null)
            {
                return;
            }
            if (coupleModels == null)
            {
                coupleModels = new Dictionary<string, AdvCoupleModel>();
            }
            if (coupleModels.ContainsKey(url))
            {
                return;
            }
            coupleModels.Add(url, model);
        }

        /// <summary>
        /// 基于url请求广告的信息模型
        /// </summary>
        /// <param name="url"></param>
        public AdvModel RequestAdvDetailModel(string url)
        {
            // Answers from coupleModels when the URL was registered through AddCoupleModel;
            // otherwise it downloads and parses synchronously on the calling thread. This path
            // does not add its result to coupleModels.
            if (coupleModels != null && coupleModels.ContainsKey(url))
            {
                return coupleModels[url].advModel;
            }

            AdvModel advModel = null;
            // Overwrites the xmlURL field, and the steps below overwrite xmlPath and imagePath,
            // the same fields the button path uses.
            xmlURL = url;
            if (string.IsNullOrEmpty(xmlURL))
            {
                return null;
            }

            //下载XML
            bool downloadResult = downloadXMLFile();

            if (!downloadResult)
            {
                return null;
            }

            //解析XML（主要是获取图片地址）
            bool parserResult = parserXML(ref advModel);

            // Null covers an empty URL, a failed download, no ads and a missing image file.
            // Exceptions thrown while parsing are not caught here and reach the caller.
            if (!parserResult)
            {
                return null;
            }

            // The returned ad is also in adModelList, so WndProc can track it, but nothing here
            // writes it to shared memory.
            return advModel;
        }
    }

}
