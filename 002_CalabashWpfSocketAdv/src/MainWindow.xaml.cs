/*
 * Bridges an external process and a local TCP peer on port 8081, and exposes advertising images to
 * other processes through a named shared-memory block. The constructor reads a process id and a
 * scene id from the arguments, loads settings, resets the shared image to a default picture, and
 * starts a thread that exits the program once that process is gone. It also starts a background
 * loop that opens a ClientHeartbeat whenever streaming is flagged on and no connection object
 * exists. Window messages caught by the hook added in OnSourceInitialized toggle isObsPlay and
 * report advert progress. At the final quarter of an advert, the image is reset and a callback URL
 * is requested.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CalabashAdv.Conf;
using CalabashShare;

namespace CalabashWpfSocketAdv
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int port = 8081;

        /// <summary>
        /// Set to this instance in the constructor, so code without a window reference can reach
        /// its state and methods through the static field.
        /// </summary>
        public static MainWindow mainWindow = null;

        //系统参数
        public Settings settings = null;

        //外部程序的进程ID
        private int obsPid = -1;
        /// <summary>
        /// Second command-line argument, left null when fewer than two are given; nothing else in
        /// this class reads it.
        /// </summary>
        public string sceneGuid = null;

        //图片ID和广告信息对应关系
        public Dictionary<int, CalabashAdv.Model.AdvJsonModel> historyDict = new Dictionary<int, CalabashAdv.Model.AdvJsonModel>();
        //广告管理进程记录的上次状态
        private Dictionary<int, int> lastStateDict = new Dictionary<int, int>();

        //广告管理进程是否播放广告
        private bool isObsPlay = false;

        //TCP封装
        public static ClientHeartbeat heartbeat = null;

        //监听Obs的线程
        private Thread obsMonitorThread = null;

        //日志文件路径
        public static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CalabashTools.Encrypt.TEXT("Calabash"), CalabashTools.Encrypt.TEXT("CalabashAdv"), CalabashTools.Encrypt.TEXT("Log"), string.Format(CalabashTools.Encrypt.TEXT("{0}.log"), CalabashTools.DateTimeBLL.Format2Date(DateTime.Now)));

        /// <summary>
        /// Both image writers create this lazily with the same category, name and 8192 size, so
        /// whichever runs first creates it and later calls reuse it.
        /// </summary>
        private CalabashShare.ShareMemory bitmapShareMemory = null;

        /// <summary>
        /// args[0] must parse as an int or int.Parse throws and the window is not built; with no
        /// arguments obsPid stays -1 and the monitor thread returns at once, so the program is not
        /// closed by that path.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();

            if (args.Count() >= 1)
            {
                obsPid = int.Parse(args[0]);
            }
            if (args.Count() >= 2)
            {
                sceneGuid = args[1];
            }

            mainWindow = this;

            CalabashTools.Log.isDebug = true;

            //读取设置参数文件
            this.settings = new Settings();
            // Settings must be loaded before any tracking message arrives, because the callback
            // URL is built from settings.host.
            this.settings.ReadSettings();

            //初始化共享内存控制变量
            ChangeEmptyImage2ShareMemory();
            //启动Obs的监听线程
            startObsMonitorThread();

            // Polls every 100 ms and never ends: while streaming is on and heartbeat is null it
            // calls execute synchronously. For example, a failed connect clears heartbeat, so with
            // isObsPlay still true another attempt follows about 100 ms later.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((o, workArgs) =>
            {
                //启动心跳
                while (true)
                {
                    if (heartbeat == null && isObsPlay)
                    {
                        execute();
                    }
                    Thread.Sleep(100);
                }
            });
            //调用线程
            worker.RunWorkerAsync();
        }

        #region TCP操作
        /// <summary>
        /// TCP操作
        /// </summary>
        private void execute()
        {
            GeneralUtils.WriteLog(LogPath, CalabashTools.Encrypt.TEXT(@"正在连接示例直播助手..."), "INFO");
            IPAddress ipAddress = IPAddress.Parse(CalabashTools.Encrypt.TEXT(@"127.0.0.1"));
            // heartbeat is assigned before Connect, so the field is non-null during the attempt
            // and the polling loop does not start a second one.
            heartbeat = new ClientHeartbeat(ipAddress, port);
            if (heartbeat.Connect())
            {
                GeneralUtils.WriteLog(LogPath, CalabashTools.Encrypt.TEXT(@"连接示例直播助手成功"), "INFO");
                //启动心跳
                heartbeat.StartHeartbeat();
            }
            else
            {
                // On failure the socket is closed and the field cleared, which lets the polling
                // loop retry.
                GeneralUtils.WriteLog(LogPath, CalabashTools.Encrypt.TEXT(@"连接示例直播助手失败"), "INFO");
                SetHeartbeatNull();
            }
        }

        /// <summary>
        /// Closes the underlying userClient when present and clears the static field; it is static
        /// so it can be called without the window instance, and it tolerates a null heartbeat or
        /// null client.
        /// </summary>
        public static void SetHeartbeatNull()
        {
            if (heartbeat != null)
            {
                if (heartbeat._ipcClient != null)
                {
                    if(heartbeat._ipcClient.userClient != null)
                        heartbeat._ipcClient.userClient.Close();
                }
            }
            heartbeat = null;
        }
        #endregion

        /// <summary>
        /// 输出广告打点log
        /// </summary>
        /// <param name="url"></param>
        private void displayRequest(string url)
        {
            // Treats the request as failed when the response is null or empty, is not a JSON
            // object, has no code property, or has a code whose text is not exactly 100; all four
            // cases write the same failure line, and only the fall-through writes success.
            string response = CalabashAdv.BLL.NetworkBLL.HttpGetConnectToServer(url);
            if (string.IsNullOrEmpty(response))
            {
                GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"请求失败：{0}"), url), "INFO");
                return;
            }
            else
            {
                JObject jsonObj = null;
                try
                {
                    // Valid JSON that is not an object, such as an array, yields null from the as
                    // cast and is handled like a parse error.
                    jsonObj = JsonConvert.DeserializeObject(response) as JObject;
                }
                catch (JsonException)
                {
                }
                if (jsonObj == null)
                {
                    GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"请求失败：{0}"), url), "INFO");
                    return;
                }
                else
                {
                    var codeObj = jsonObj[CalabashTools.Encrypt.TEXT(@"code")];
                    if (codeObj == null)
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"请求失败：{0}"), url), "INFO");
                        return;
                    }
                    // The check compares the token's text, so both the number 100 and the string
                    // "100" pass.
                    if (!codeObj.ToString().Equals("100"))
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"请求失败：{0}"), url), "INFO");
                        return;
                    }
                }
            }
            GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"请求成功：{0}"), url), "INFO");
        }

        #region 控制监听外部程序进程的线程
        /// <summary>
        /// 开启监控外部程序是否结束的线程
        /// </summary>
        private void startObsMonitorThread()
        {
            // obsPid is passed as the thread argument, but the core method reads the field
            // directly.
            obsMonitorThread = new Thread(obsMonitorThreadCore);
            obsMonitorThread.Start(obsPid);
        }

        /// <summary>
        /// 关闭监控外部程序是否结束的线程
        /// </summary>
        private void stopObsMonitorThread()
        {
            if (obsMonitorThread != null)
            {
                obsMonitorThread.Abort();
            }
            obsMonitorThread = null;
        }

        /// <summary>
        /// 开启监控外部程序是否结束的线程的主要操作
        /// </summary>
        private void obsMonitorThreadCore(object obsPidObj)
        {
            // A non-positive pid means no monitoring; otherwise the check repeats every 3 seconds
            // while the process exists.
            if (obsPid <= 0)
                return;
            while (true)
            {
                try
                {
                    if (obsPid <= 0)
                        break;
                    // GetProcessById throws ArgumentException when no process has that id, so the
                    // catch below is the path that triggers ExitSystem once the process ends.
                    Process obsPro = Process.GetProcessById(obsPid);
                    if (obsPro == null)
                    {
                        ExitSystem();
                        break;
                    }
                    Thread.Sleep(3000);
                }
                catch (Exception)
                {
                    ExitSystem();
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// 关闭进程
        /// </summary>
        public void ExitSystem()
        {
            // Marshals to the UI thread because the monitor thread calls this method; the window
            // is closed first, and taskkill runs whether or not Close throws.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                try
                {
                    this.Close();
                    SelfBLL.BLL.taskkill();
                }
                catch (Exception ex)
                {
                    CalabashTools.Log.Write(ex);
                    SelfBLL.BLL.taskkill();
                }
            }));
        }

        #region WndProc操作
        /// <summary>
        /// 增加一个WndProc的钩子
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window handle, which exists only after the source is initialized,
            // so it is attached here rather than in the constructor.
            HwndSource source = HwndSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                //增加钩子
                source.AddHook(WndProc);
            }
        }

        /// <summary>
        /// 钩子函数，用于接收其它程序的消息
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // wParam carries the image id used as the historyDict key and lParam the progress
                // flag; an id with no entry leaves the title empty in the log lines.
                if (msg == AdConfig.WM_TRACKING)//广告打点
                {
                    //通知广告管理插件广告播放进度
                    int imageId = (int)wParam;
                    int flag = (int)lParam;

                    string mediaTitle = "";
                    if (historyDict.ContainsKey(imageId))
                    {
                        mediaTitle = historyDict[imageId].mediaTitle;
                    }

                    if (flag == AdConfig.TRACKING_1Q)
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"广告[{0}]播放进度：25%"), mediaTitle), "INFO");
                    }
                    else if (flag == AdConfig.TRACKING_2Q)
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"广告[{0}]播放进度：50%"), mediaTitle), "INFO");
                    }
                    else if (flag == AdConfig.TRACKING_3Q)
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"广告[{0}]播放进度：75%"), mediaTitle), "INFO");
                    }
                    else if (flag == AdConfig.TRACKING_4Q)
                    {
                        // The last quarter ends the advert, so the shared image is reset to the
                        // default before the callback is sent.
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"广告[{0}]播放进度：100%"), mediaTitle), "INFO");
                        //修改共享内存返回1*1的空图
                        ChangeEmptyImage2ShareMemory();
                        //异步触发回调链接
                        BackgroundWorker worker = new BackgroundWorker();
                        // The callback runs off the UI thread because displayRequest performs an
                        // HTTP GET. The dictionary is checked again inside the worker, and the URL
                        // combines settings.host, the entry's task_id and CurrentTimeInt.
                        worker.DoWork += new DoWorkEventHandler((o, workArgs) =>
                        {
                            if (historyDict.ContainsKey(imageId))
                            {
                                //回调任务ID
                                string taskId = historyDict[imageId].task_id;
                                //生成展示请求的url
                                string url = string.Format(CalabashTools.Encrypt.TEXT(@"{0}/www/api/xhl/playBanner.php?taskid={1}&time={2}"), this.settings.host, taskId, CalabashTools.DateTimeBLL.CurrentTimeInt());
                                //输出日志
                                displayRequest(url);
                            }
                        });
                        //调用线程
                        worker.RunWorkerAsync();
                    }
                    else if (flag == AdConfig.TRACKING_STOP)
                    {
                        GeneralUtils.WriteLog(LogPath, string.Format(CalabashTools.Encrypt.TEXT(@"广告[{0}]播放进度：已停止"), mediaTitle), "INFO");
                    }
                }
                else if (msg == AdConfig.WM_OBSPLAY)//监听Obs串流事件
                {
                    int flag = (int)lParam;
                    switch (flag)
                    {
                        case AdConfig.OBSPLAY_YES://开始串流
                            {
                                // Repeated start messages are ignored, so isObsPlay changes only
                                // on a real transition; once it is set, the constructor's loop
                                // connects on its next tick.
                                if (isObsPlay)
                                    break;  //已开始串流的状态下，无需触发任何逻辑
                                //标识开始播放
                                isObsPlay = true;
                                GeneralUtils.WriteLog(LogPath, CalabashTools.Encrypt.TEXT(@"OBS开始串流"), "INFO");
                                break;
                            }
                        case AdConfig.OBSPLAY_NO://停止串流
                            {
                                if (!isObsPlay)
                                    break;  //已停止串流的状态下，无需触发任何逻辑
                                else
                                {
                                    //标识停止播放
                                    isObsPlay = false;
                                    //停止TCP连接
                                    if (MainWindow.heartbeat != null)
                                    {
                                        // The constructor's loop does not reconnect while
                                        // isObsPlay is false, even after heartbeat becomes null.
                                        MainWindow.heartbeat.Disconnect();
                                    }
                                    GeneralUtils.WriteLog(LogPath, CalabashTools.Encrypt.TEXT(@"OBS停止串流，TCP断开"), "INFO");
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and IntPtr.Zero is returned with handled
                // left false, so every message still reaches default processing.
                CalabashTools.Log.Write(ex, CalabashTools.Log.LogType.Message);
            }
            return IntPtr.Zero;
        }
        #endregion

        #region 共享内存操作
        /// <summary>
        /// 修改共享内存为空图
        /// </summary>
        public void ChangeEmptyImage2ShareMemory()
        {
            //异步操作
            BackgroundWorker worker = new BackgroundWorker();
            //委托处理
            worker.DoWork += new DoWorkEventHandler((o, workArgs) =>
            {
                //初始化共享内存
                if (this.bitmapShareMemory == null)
                {
                    // This write runs on a worker thread, so a caller on the UI thread returns
                    // before it completes; it sends default.png from the executable's folder with
                    // para1 and para2 both set to -1.
                    this.bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.CalabashObsPlugin_WpfSocket, CalabashTools.Encrypt.TEXT("ADVIMG"), 8192);
                }

                //构造图片模型
                ShareBitmapFileModel bitmapModel = new ShareBitmapFileModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CalabashTools.Encrypt.TEXT("default.png")));
                //倒计时归0
                bitmapModel.para1 = -1;
                //透明不隐藏
                bitmapModel.para2 = -1;

                //把图片写入共享内存
                ShareBLL.SendBitmapFile(this.bitmapShareMemory, bitmapModel, true);
            });
            //调用线程
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Writes an advert image synchronously, unlike the empty-image writer, and does nothing
        /// when the path is empty or the file does not exist.
        /// </summary>
        public void ChangeImage2ShareMemory(CalabashAdv.Model.ImageModel imageModel)
        {
            if (string.IsNullOrEmpty(imageModel.path))
                return;
            if (!File.Exists(imageModel.path))
                return;
            //初始化共享内存
            if (this.bitmapShareMemory == null)
            {
                this.bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.CalabashObsPlugin_WpfSocket, CalabashTools.Encrypt.TEXT("ADVIMG"), 8192);
            }

            ShareBitmapFileModel bitmapModel = new ShareBitmapFileModel(imageModel.path);

            //倒计时
            bitmapModel.para1 = imageModel.seconds;
            //是否遮挡
            bitmapModel.para2 = imageModel.modelFlag;

            // para3 and para4 hold the top-left corner, and width and height are the differences
            // to the second corner; for example, left 100, left2 420, top 50 and top2 290 give a
            // 320 by 240 box at (100, 50).
            bitmapModel.para3 = imageModel.left;
            bitmapModel.para4 = imageModel.top;
            bitmapModel.width = imageModel.left2 - imageModel.left;
            bitmapModel.height = imageModel.top2 - imageModel.top;

            //把图片写入共享内存
            ShareBLL.SendBitmapFile(this.bitmapShareMemory, bitmapModel, true);
        }

        #endregion

        #region 窗口操作
        /// <summary>
        /// 关闭窗口时，停止外部程序监听线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only the monitor thread is stopped here; errors while stopping it are logged so that
            // closing still proceeds.
            try
            {
                //关闭外部程序监听线程
                this.stopObsMonitorThread();
            }
            catch (Exception ex)
            {
                CalabashTools.Log.Write(ex);
            }
        }
        #endregion
    }
}
