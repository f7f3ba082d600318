/*
 * Runs the main window for choosing and placing ads. After login it fetches the zone list and an
 * ad list from the list host and pages the list four items at a time. Picking an item downloads
 * that ad's XML detail and media file, and the start button writes the chosen image, with its
 * duration, play id and position, into a shared-memory block named after the scene guid.
 * WM_TRACKING window messages report playback states for an ad id; each one is matched against the
 * parsed ads in adModelList and forwarded as a tracking request, and the TRACKING_4Q state swaps
 * the shared image back to default.png. Code on other threads updates the UI through the
 * Dispatcher, and a thread polls the process whose id came as the first argument and exits the app
 * once that process is gone.
 */
#region

using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Diagnostics;

using CalabashDialog;
using SelfBLL;
using CalabashTools;
using CalabashShare;

using CalabashAdv.BLL;
using CalabashAdv.Conf;
using CalabashAdv.Model;

#endregion

namespace CalabashAdv
{
    public partial class SelectAdvWindow : Window
    {
        private Check check = new Check();
        /// <summary>
        /// Page size for the left list: page n shows items (n-1)*4 through n*4-1. The page count
        /// rounds up, so 10 items give 3 pages.
        /// </summary>
        private const int LeftListSize = 4;//显示的最大数量
        private PositionShowModel positionShowModel;//版位与广告样式数量模型
        /// <summary>
        /// parseXML appends every ad model it keeps to this list, and WndProc finds the ad for a
        /// tracking message's content id here. Entries are never removed.
        /// </summary>
        private List<AdvModel> adModelList = new List<AdvModel>();//adm解析后列表，用来找特定的广告模型
        /// <summary>
        /// Cache of successful detail downloads, keyed by the full detail URL with perView=1. It is
        /// created on the first insert, so it stays null until one detail has loaded.
        /// </summary>
        public Dictionary<string, AdvCoupleModel> coupleModels;//已经加载好的广告模型队

        public LoginResultModel loginModel;//登录信息模型
        public UserInfoResultModel userInfoModel;//用户详细信息
        /// <summary>
        /// Process id taken from the first command-line argument. It stays 0 when absent, and then
        /// the monitor thread returns without polling.
        /// </summary>
        private int obsPid;//obs主程序进程id
        /// <summary>
        /// Second command-line argument. It is appended to "ADV" to name the shared-memory block
        /// and is stored on each new ImageModel.
        /// </summary>
        private string sceneGuid;//广告场景的guid
        /// <summary>
        /// ImageModel entries, found by local image path through AdvBLL.GetImageModelByCacheList.
        /// An image's scaled position is computed once and reused each time it is placed again.
        /// </summary>
        private List<ImageModel> cacheList = new List<ImageModel>();//缓存列表
        /// <summary>
        /// Created lazily, with a size argument of 8192, by whichever of the two shared-memory
        /// writers runs first.
        /// </summary>
        private ShareMemory bitmapShareMemory;//共享内存
        /// <summary>
        /// Maps a banner type code sent by the server to the label shown in the type combo box.
        /// Codes without an entry are shown as received.
        /// </summary>
        private Dictionary<string, string> imageTypes = new Dictionary<string, string>();//图片类型集合
        /// <summary>
        /// Sent in list and detail URLs. CallBackLogin replaces it with the logged-in user's
        /// unionid, so URLs built before login carry this initial text.
        /// </summary>
        private string unionid = Encrypt.TEXT("testunionid");//交易号
        private bool firstRunFlag = true;//用于标记第一次执行，因为combobox没有更改时事件，机制如下：执行到此时说明数据可用，执行完第二个界面：但是对于comboBox控件而言，ItemSource被赋值并刷新后，则自动选中第一个数据项并执行SelectionChanged事件（不需要手动控制，用户没有焦点情况下执行也没有问题）
        private Setting setting;//配置
        int showPositionIndex = -1;//索引

        /// <summary>
        /// Set in the constructor. ShowNotifyMenu reads this instance's position and size to place
        /// the menu under the settings button.
        /// </summary>
        public static SelectAdvWindow selectWindow = null;
        /// <summary>
        /// Once true, Login shows the dialog even when auto login is enabled.
        /// </summary>
        public bool IsLogout = false;
        private System.Windows.Forms.NotifyIcon notifyIcon = null;
        /// <summary>
        /// Result of the last list query. QueryAdvListFromNet writes it, at startup on the worker
        /// thread, and the paging methods read it.
        /// </summary>
        private AdvListModel advListModel = null;
        private Thread obsMonitorThread;
        /// <summary>
        /// Last tracking state seen for each content id. WndProc uses it to decide whether a stop
        /// message sends a request.
        /// </summary>
        private Dictionary<int, int> lastStateDict = new Dictionary<int, int>();

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="args"></param>
        public SelectAdvWindow(string[] args)
        {
            // Creates setting, positionShowModel and the type label map. readSettings below needs
            // setting to be non-null.
            InitMembers(args);

            InitializeComponent();

            selectWindow = this;

            // Without arguments, obsPid stays 0 and sceneGuid stays null. The shared-memory name
            // is then just "ADV", since appending null adds nothing.
            if (args.Length > 0 && args[0] != null && !string.IsNullOrEmpty(args[0]))
                obsPid = Int32.Parse(args[0]);
            if (args.Length > 1 && args[1] != null && !string.IsNullOrEmpty(args[1]))
                sceneGuid = args[1];

            // Must run before any URL is built, because accessHost and requestListHost are read
            // here, with defaults as fallback.
            readSettings();

            // Queues default.png into shared memory on a worker thread, so the scene holds the
            // default image until an ad is placed.
            ChangeEmptyImage2ShareMemory();

            String positionDetailURL = setting.requestListHost + Encrypt.TEXT("/") + Encrypt.TEXT("www/delivery/ztype.php?mediaid=3");
            // positionShowModel is passed by ref, so the call may replace it with the zones and
            // banner types fetched from ztype.php. refreshPositionShowView later fills the combo
            // boxes from it.
            AdvBLL.InitPositionShowModelByNetwork(ref positionShowModel, positionDetailURL);

            // Started before Login, so the monitored process is polled even while a modal login
            // dialog is open.
            startObsMonitorThread();

            // When Login shows the dialog, it uses ShowDialog, so the constructor waits here until
            // the dialog closes.
            Login();

            // Shows the loading indicator in place of the list. While this indicator is visible,
            // LoadLeftListByPage skips its same-page check and always builds the page.
            LeftListLoading.Visibility = Visibility.Visible;
            LeftListViewItemStackPanel.Visibility = Visibility.Collapsed;
            LeftListViewItemStackPanel.Children.Clear();
            // The list query runs off the UI thread. RunWorkerCompleted is raised back on the UI
            // thread, where page 1 is built only if the query left a list model.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, workArgs) =>
            {
                QueryAdvListFromNet();
            };
            backgroundWorker.RunWorkerCompleted += (o, completedArgs) =>
            {
                if (advListModel != null)
                {
                    LoadLeftListByPage(1, false);
                }
            };
            backgroundWorker.RunWorkerAsync();

            ShowNotifyIcon();

            AdvBLL.CreateBasePath();


            // This local hides the unionid field. It gets the user's unionid only if Login above
            // has already filled userInfoModel; otherwise it stays empty.
            string unionid = "";
            if (userInfoModel != null)
            {
                unionid = userInfoModel.unionid;
            }

            check.start(0, Check.Type.ad, Setting.VersionCode, "", unionid, "", "");
        }

        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the position and type combo boxes. Setting SelectedIndex to 0 there raises
            // ShowPosition_ComboBox_SelectionChanged, which queries the list and loads page 1.
            refreshPositionShowView();

            firstRunFlag = false;
        }

        /// <summary>
        /// 打开设置对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAdv_Setting_Button_Click(object sender, RoutedEventArgs e)
        {
        }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed,
            // so the exception is logged instead of escaping the handler.
            try
            {
                DragMove();
            }
            catch (Exception ee)
            {
                Log.Write(ee, Log.LogType.err);
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Logout_Button_Click(object sender, RoutedEventArgs e)
        {
            // IsLogout is set first, so Login shows the dialog regardless of the auto-login
            // setting.
            IsLogout = true;
            Login();
        }

        /// <summary>
        /// 登录
        /// </summary>
        public void Login()
        {
            string url = setting.accessHost + Encrypt.TEXT("/v1/api/token");
            // The token endpoint is built from accessHost. In dataFormat, {0} takes the user name
            // and {1} takes the password.
            string dataFormat = Encrypt.TEXT("username={0}&type=1&grant_type=password&client_id=adex&password={1}&dev=1&client_ver=1.0.1");
            DialogLogin login = new DialogLogin(url, dataFormat,
               new DialogLogin.RetureRequestData(CallBackLogin),
               new DialogLogin.LoginCancel(CallBackLoginClose),
               new DialogLogin.RecordLoginAuto(RecordLoginAuto),
               new DialogLogin.RecordLoginPassword(RecordLoginPassword)
                );
            // With remember-password on, the account and password that readSettings loaded prefill
            // the dialog. login.password is set as well, not only the password box.
            if (setting.rememberPasswordFlag)
            {
                login.UserAccount_TextBox.Text = setting.loginAccount;
                login.UserPassword_TextBox.Password = setting.loginPassword;
                login.password = setting.loginPassword;//刷新第二直接登录
            }
            login.SetRememberPassword(setting.rememberPasswordFlag);
            login.SetLoginAuto(setting.loginAutoFlag, IsLogout);

            // With auto login on and no logout, this method shows no dialog. The dialog is only
            // topmost while it is shown modally.
            if ((setting.loginAutoFlag == false) || IsLogout == true)
            {
                login.Topmost = true;

                login.ShowDialog();

                login.Topmost = false;
            }
        }

        /// <summary>
        /// 预览按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            refreshLoadingShow();

            // Tag holds the AdvCoupleModel set by refreshRightDetailsView. Without one there is
            // nothing to preview.
            if (!(RightContentStackPanel.Tag is AdvCoupleModel))
                return;

            AdvCoupleModel model = RightContentStackPanel.Tag as AdvCoupleModel;
            String imagePath = AdvBLL.ParseImagePath(model.advModel);
            // The path comes from the parsed detail. refreshRightPreviewImageView plays it once in
            // a 400×225 view.
            refreshRightPreviewImageView(imagePath);
        }

        /// <summary>
        /// 开始投放按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightStartButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(RightContentStackPanel.Tag is AdvCoupleModel))
                return;

            AdvCoupleModel model = RightContentStackPanel.Tag as AdvCoupleModel;

            // perView=0 marks this request as the start of placement; the detail XML is fetched
            // with perView=1. The reply is not read.
            String requestURLString = getRequestListURL(model.listItemModel, 0);
            //请求列表，对应的unionid和zones的id
            NetworkBLL.HttpGetConnectToServer(requestURLString);
            showImage(model);
        }

        private String getRequestListURL(AdvListItemModel model, int preViewIndex)
        {
            // unionid here is the field, so the URL changes after login. Because coupleModels is
            // keyed by this URL, a detail cached before login is downloaded again afterwards.
            string requestURLString = string.Format(Encrypt.TEXT("{0}/www/delivery/fc.php?zones={1}={2}&bannerid={3}&unionid={4}&resolution=19201080&perView={5}"),
                setting.requestListHost, model.zoneName, model.zoneId, model.bannerId, unionid, preViewIndex);
            return requestURLString;
        }


        /// <summary>
        /// 尾部添加元素，隐藏加载框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightContentBorder_Loaded(object sender, RoutedEventArgs e)
        {
            RightContentLoading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 窗口最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing from the title bar only hides the window to the tray. HideWindow uses
                // the notifyIcon created by ShowNotifyIcon.
                HideWindow();
            }
            catch (Exception exp)
            {
                Log.Write(exp, Log.LogType.err);
            }
        }

        private void SettingListButton_Click(object sender, RoutedEventArgs e)
        {
            // false places the menu under the settings button instead of at the cursor.
            ShowNotifyMenu(false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Hiding the tray icon first removes it from the notification area at once; the
                // monitor thread is aborted next.
                notifyIcon.Visible = false;
                stopObsMonitorThread();
            }
            catch (Exception exp)
            {
                // Errors while closing are shown with code 22001005 and logged. Closing still goes
                // on, because e.Cancel is never set.
                new DialogError(22001005, Encrypt.TEXT("其他错误"), exp).Show();
                Log.Write(exp, Log.LogType.err);
            }
        }

        private void ShowPosition_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showPositionIndex = ShowPosition_ComboBox.SelectedIndex;
            // The type combo box is not read: QueryAdvListFromNet always asks for bannerType
            // image_overlay and filters only by the selected zone.
            QueryAdvListFromNet();
            // reload=true rebuilds page 1 even when page 1 is already showing, since the list
            // contents may have changed.
            LoadLeftListByPage(1, true);
        }

        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard wheel notch is 120, so one notch up goes to the previous page and one
            // notch down to the next. Deltas between -60 and 60 are ignored.
            if (e.Delta > 60)
            {
                LeftPageLastTextBlock_Click(null, null);
            }
            else if (e.Delta < -60)
            {
                LeftPageNextTextBlock_Click(null, null);
            }
        }

        /// <summary>
        /// 显示右下角托盘
        /// </summary>
        private void ShowNotifyIcon()
        {
            try
            {
                //设置托盘的各个属性
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.Text = Setting.GetProductInfo();
                // The icon is read from the embedded resource CalabashAdv.logo.ico. Any failure in
                // this method is reported through DialogError with code 22001001.
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Encrypt.TEXT("CalabashAdv.logo.ico")))
                {
                    notifyIcon.Icon = new System.Drawing.Icon(s);
                }
                notifyIcon.Visible = true;
                // A single click with any mouse button opens the menu at the cursor. A double
                // click restores the window through Show(object, EventArgs).
                notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(ShowNotifyMenu);//图标单击事件
                notifyIcon.MouseDoubleClick += (o, e1) => { Show(o, e1); };//图标双击事件
            }
            catch (Exception ee)
            {
                DialogError error = new DialogError(22001001, Encrypt.TEXT("托盘按钮显示错误") + Environment.NewLine + ee.Message + Environment.NewLine + ee.StackTrace);
                error.Show();
            }
        }

        private void Show(object sender, EventArgs e)
        {
            // Reverses HideWindow: makes the window visible, puts it back in the taskbar and
            // brings it to the front.
            this.Visibility = System.Windows.Visibility.Visible;
            this.ShowInTaskbar = true;
            this.Activate();
        }

        private void HideWindow()
        {
            // Shows a balloon for 2000 ms, then hides the window. The tray icon stays, so the app
            // keeps running.
            notifyIcon.BalloonTipText = Setting.ProductName + Encrypt.TEXT("最小化到托盘");
            notifyIcon.ShowBalloonTip(2000);
            this.Hide();
        }

        private void ShowNotifyMenu(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ShowNotifyMenu(true);
        }

        /// <summary>
        /// 显示托盘菜单
        /// </summary>
        /// <param name="isLeft"></param>
        public void ShowNotifyMenu(bool isLeft)
        {
            try
            {
                //显示托盘菜单
                NotifyMenuWindow notifyMenu = new NotifyMenuWindow();
                notifyMenu.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
                notifyMenu.UserNicknameButton.Content = userInfoModel.nickname;
                notifyMenu.Topmost = true;
                if (isLeft) {
                    // With isLeft, the menu's bottom-right corner is placed at the cursor. The
                    // cursor position is in screen pixels, so the menu's DIP size is converted to
                    // pixels and subtracted, and the result is converted back to DIPs for Left and
                    // Top.
                    notifyMenu.Left = AdvBLL.ConvertPixelsToDIPixels(point.X - AdvBLL.ConvertDIPixelsToPixels(notifyMenu.Width));
                    notifyMenu.Top = AdvBLL.ConvertPixelsToDIPixels(point.Y - AdvBLL.ConvertDIPixelsToPixels(notifyMenu.Height));
                }
                else
                {
                    notifyMenu.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Otherwise the menu goes just below the settings button, aligned to the
                    // window's right edge. The -2 and 28 are pixel offsets converted to DIPs.
                    notifyMenu.Top = SettingListButton.Height + selectWindow.Top + selectWindow.BorderThickness.Top + AdvBLL.ConvertPixelsToDIPixels(-2);
                    notifyMenu.Left = selectWindow.Left + selectWindow.Width - SettingListButton.Margin.Right - SettingListButton.Width - selectWindow.BorderThickness.Left - AdvBLL.ConvertPixelsToDIPixels(28);
                }
                notifyMenu.Show();
            }
            catch (Exception ee)
            {
                DialogError error = new DialogError(22001002, Encrypt.TEXT("托盘列表显示错误") + Environment.NewLine + ee.Message + Environment.NewLine + ee.StackTrace);
                error.Show();
            }
        }

        /// <summary>
        /// 显示数据到界面
        /// </summary>
        private void refreshPositionShowView()
        {
            // Without a position model the combo boxes are left untouched.
            if (positionShowModel == null) return;

            // The work is queued on the dispatcher, so it runs on the UI thread after the current
            // handler returns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                //位置
                ShowPosition_ComboBox.Items.Clear();
                // Index 0 is always the "全部" entry. QueryAdvListFromNet recognises it by this text
                // and then omits the zones filter.
                ComboBoxItem allZonesItem = new ComboBoxItem();
                allZonesItem.Content = Encrypt.TEXT("全部");
                ShowPosition_ComboBox.Items.Add(allZonesItem);
                foreach (PositionShowModel.Zone zone in positionShowModel.zones)
                {
                    ComboBoxItem zoneItem = new ComboBoxItem();
                    zoneItem.Content = zone.zoneName;
                    // The zone id is kept in Tag, but QueryAdvListFromNet looks the id up again by
                    // display name.
                    zoneItem.Tag = zone.zoneId;
                    ShowPosition_ComboBox.Items.Add(zoneItem);
                }
                ShowPosition_ComboBox.SelectedIndex = 0;

                //类型
                ShowPosition_Type_ComboBox.Items.Clear();
                ComboBoxItem allTypesItem = new ComboBoxItem();
                allTypesItem.Content = Encrypt.TEXT("全部");
                ShowPosition_Type_ComboBox.Items.Add(allTypesItem);
                foreach (string bannerType in positionShowModel.bannerTypes)
                {
                    ComboBoxItem bannerTypeItem = new ComboBoxItem();
                    // Known banner type codes take their label from imageTypes; image_overlay, for
                    // example, is shown as 图片广告.
                    if (imageTypes.ContainsKey(bannerType))
                    {
                        bannerTypeItem.Content = imageTypes[bannerType];
                    }
                    else
                    {
                        bannerTypeItem.Content = bannerType;
                    }
                    ShowPosition_Type_ComboBox.Items.Add(bannerTypeItem);
                }
                ShowPosition_Type_ComboBox.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// 刷新右侧详情部分
        /// </summary>
        /// <param name="coupleModel"></param>
        private void refreshRightDetailsView(AdvCoupleModel coupleModel)
        {
            if (coupleModel == null) return;

            // A failed detail download reaches here with a null advModel: the path is then empty
            // and the description is left blank.
            String imagePath = AdvBLL.ParseImagePath(coupleModel.advModel);//显示右侧的预览按钮

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // The preview and start buttons find the selected ad through this Tag.
                RightContentStackPanel.Tag = coupleModel;
                RightTitleTextBlock.Text = coupleModel.listItemModel.name;
                RightPositionTextBlock.Text = String.Format(Encrypt.TEXT("位置：{0}"), coupleModel.listItemModel.zoneName);
                RightTypeTextBlock.Text = String.Format(Encrypt.TEXT("类型：{0}"), AdvListItemModel.GetTypeString(coupleModel.listItemModel.format));
                RightDurationTextBlock.Text = String.Format(Encrypt.TEXT("时长：{0}秒"), coupleModel.listItemModel.durationInt);
                RightPriceTextBlock.Text = String.Format(Encrypt.TEXT("￥{0}"), coupleModel.listItemModel.price);
                RightDescTextBlock.Text = coupleModel.advModel == null ? "" : coupleModel.advModel.InLineModel.Description;
                // Only a path ending in .gif shows the preview button. The empty path of a failed
                // download hides it.
                if (imagePath.EndsWith(Encrypt.TEXT(".gif")))//显示右侧的预览按钮
                {
                    RightPreviewButton.Visibility = Visibility.Visible;
                }
                else
                {
                    RightPreviewButton.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// 刷新右侧详情中的预览对话框
        /// </summary>
        private void refreshRightPreviewImageView(String imagePath)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DisplayImageGrid.Children.Clear();
                ImageGifView imageGifView = new ImageGifView();
                imageGifView.ImgHeight = 225;
                imageGifView.ImgWidth = 400;
                imageGifView.ImgSource = imagePath;
                // With Manual loading, playback starts only at the explicit Play call below.
                imageGifView.LoadedBehavior = MediaState.Manual;
                imageGifView.Source = new Uri(imageGifView.ImgSource, UriKind.Absolute);
                imageGifView.IsOncePlay = true;
                DisplayImageGrid.Children.Add(imageGifView);
                refreshLoadingHidden();
                imageGifView.Play();
            }));
        }

        /// <summary>
        /// 刷新右侧的三个部分
        /// </summary>
        private void refreshLoadingShow()
        {
            // Loading state: both loading indicators are shown and the animation grid and static
            // image are hidden. refreshLoadingHidden hides the indicators again and shows the
            // grid.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                RightContentLoading.Visibility = Visibility.Visible;
                RightPreviewImageLoading.Visibility = Visibility.Visible;
                DisplayImageGrid.Visibility = Visibility.Collapsed;
                RightPreviewImage.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// 隐藏右侧的三个部分
        /// </summary>
        private void refreshLoadingHidden()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DisplayImageGrid.Visibility = Visibility.Visible;
                RightContentLoading.Visibility = Visibility.Collapsed;
                RightPreviewImageLoading.Visibility = Visibility.Collapsed;
                RightPreviewImage.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// 更改登录用户昵称
        /// </summary>
        /// <param name="nickName"></param>
        private void refreshLoginUserNickname(String nickName)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // If a login finishes while the window is not active, Window.Show brings the
                // window up before the name is updated.
                if (this.IsActive == false)
                {
                    Show();
                }
                NicknameTextBlock.Text = string.Format(Encrypt.TEXT("当前用户：{0}"), nickName);
            }));
        }



        /// <summary>
        /// 刷新首页图片
        /// </summary>
        private void refreshFirstImagePreview(String imagePath)
        {
            // When the file is missing, for example after a failed download, the previous preview
            // stays in place.
            if (FileIO.ExistFile(imagePath) == false)
                return;

            // The whole file is copied into memory and the BitmapImage decodes from that copy, so
            // no handle stays open on the image file. FileShare.ReadWrite lets the read succeed
            // while another handle still has the file open for writing.
            using (BinaryReader reader = new BinaryReader(File.Open(imagePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))//建立读取二进制文件流对象
            {
                System.IO.FileInfo file = new System.IO.FileInfo(imagePath);
                byte[] data = reader.ReadBytes((int)file.Length);
                reader.Dispose();
                reader.Close();

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                RightPreviewImage.Source = image;

                //回收空间
                System.GC.Collect();
            }
        }

        /// <summary>
        /// 刷新右侧详情
        /// </summary>
        private void refreshRightDetailView(AdvModel advModel)
        {
            // Unlike refreshRightDetailsView, this only switches the preview area to the static
            // image and loads it. All of it runs on the UI thread, because
            // refreshFirstImagePreview sets RightPreviewImage.Source directly.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                //先显示预览图片
                String imagePath = AdvBLL.ParseImagePath(advModel);//获取图片的绝对路径

                //首先，显示第一帧的图片预览
                RightPreviewImage.Visibility = Visibility.Visible;//显示简单
                RightPreviewImageLoading.Visibility = Visibility.Collapsed;
                DisplayImageGrid.Visibility = Visibility.Collapsed;//显示gif
                refreshFirstImagePreview(imagePath);
            }));
        }

        /// <summary>
        /// 初始化成员变量
        /// </summary>
        /// <param name="args"></param>
        private void InitMembers(string[] args)
        {
            // Each member is created only if missing, so a repeat call neither resets them nor
            // adds the image_overlay label twice.
            if (positionShowModel == null)
                positionShowModel = new PositionShowModel();

            if (!imageTypes.ContainsKey(Encrypt.TEXT("image_overlay")))
                imageTypes.Add(Encrypt.TEXT("image_overlay"), Encrypt.TEXT("图片广告"));

            if (setting == null)
                setting = new Setting();
        }

        /// <summary>
        /// 读取配置
        /// </summary>
        private void readSettings()
        {
            // Each string setting falls back to its default both when the key is absent and when
            // it is present but empty.
            setting.accessHost = setting.ini.ReadString(Encrypt.TEXT("host"), Encrypt.TEXT("access_host"), Setting.DefaultAccessHost, Encrypt.TEXT("UTF-8"));
            if (string.IsNullOrEmpty(setting.accessHost))
                setting.accessHost = Setting.DefaultAccessHost;

            setting.requestListHost = setting.ini.ReadString(Encrypt.TEXT("host"), Encrypt.TEXT("request_list_host"), Setting.DefaultRequestListHost, Encrypt.TEXT("UTF-8"));
            if (string.IsNullOrEmpty(setting.requestListHost))
                setting.requestListHost = Setting.DefaultRequestListHost;

            setting.loginAccount = setting.ini.ReadString(Encrypt.TEXT("login"), Encrypt.TEXT("login_account"), Setting.DefaultLoginAccount, Encrypt.TEXT("UTF-8"));
            if (string.IsNullOrEmpty(setting.loginAccount))
                setting.loginAccount = Setting.DefaultLoginAccount;

            // The stored password passes through Setting.UnprotectPassword; RecordLoginPassword
            // writes it back through ProtectPassword.
            setting.loginPassword = Setting.UnprotectPassword(setting.ini.ReadString(Encrypt.TEXT("login"), Encrypt.TEXT("login_password"), Setting.DefaultLoginPassword, Encrypt.TEXT("UTF-8")));
            if (string.IsNullOrEmpty(setting.loginPassword))
                setting.loginPassword = Setting.DefaultLoginPassword;

            setting.loginRegisterUrl = setting.ini.ReadString(Encrypt.TEXT("login"), Encrypt.TEXT("register_url"), Setting.DefaultLoginRegisterUrl, Encrypt.TEXT("UTF-8"));
            if (string.IsNullOrEmpty(setting.loginRegisterUrl))
                setting.loginRegisterUrl = Setting.DefaultLoginRegisterUrl;

            setting.loginResetPasswdUrl = setting.ini.ReadString(Encrypt.TEXT("login"), Encrypt.TEXT("reset_passwd_url"), Setting.DefaultLoginResetPasswdUrl, Encrypt.TEXT("UTF-8"));
            if (string.IsNullOrEmpty(setting.loginResetPasswdUrl))
                setting.loginResetPasswdUrl = Setting.DefaultLoginResetPasswdUrl;

            // Both flags default to false when the key is absent.
            setting.loginAutoFlag = setting.ini.ReadBool(Encrypt.TEXT("login"), Encrypt.TEXT("login_auto_flag"), false, Encrypt.TEXT("UTF-8"));

            setting.rememberPasswordFlag = setting.ini.ReadBool(Encrypt.TEXT("login"), Encrypt.TEXT("remember_password_flag"), false, Encrypt.TEXT("UTF-8"));

        }

        /// <summary>
        /// 回调函数，刷新本地用户token
        /// </summary>
        /// <param name="data"></param>
        private void CallBackLogin(DialogLogin dialog, String data)
        {

            // An empty reply reopens the dialog if it is not already active, so the user can try
            // again.
            if (String.IsNullOrEmpty(data) == true)
            {
                if (dialog.IsActive == false)
                {
                    dialog.ShowDialog();
                }
            }
            else
            {
                //解析数据
                loginModel = LoginResultModel.ParserLoginResultData(data);
                // A reply that is not a login result is handled as a failed login.
                if (loginModel != null && string.IsNullOrEmpty(loginModel.error))
                {
                    //此处需隐藏登录窗口
                    dialog.ExitSystem();
                    //调起用户信息接口
                    String userInfoData = NetworkBLL.RequestUserInfoByLoginData(loginModel, setting.accessHost, 1, Encrypt.TEXT("1.0.0"), Encrypt.TEXT("adex"));
                    // The user info request is made synchronously, with loginModel and accessHost.
                    userInfoModel = UserInfoResultModel.ParserUserInfoResultModel(userInfoData);
                    // Without the user info the dialog is shown again, so the user can retry.
                    if (userInfoModel == null)
                    {
                        if (dialog.IsActive == false)
                        {
                            dialog.ShowDialog();
                        }
                        return;
                    }
                    // From here on, list and detail URLs carry this unionid instead of the initial
                    // value.
                    unionid = userInfoModel.unionid;
                    refreshLoginUserNickname(userInfoModel.nickname);

                }
                else
                {
                    // On an error reply the dialog shows the server's error_description. A reply
                    // that could not be parsed shows an empty message.
                    dialog.RefreshLoginExceptionMessage(dialog, loginModel == null ? "" : loginModel.error_description);
                    if (dialog.IsActive == false)
                    {
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 回调函数，取消登录时关闭系统
        /// </summary>
        private void CallBackLoginClose()
        {
            // Cancelling the login dialog ends the whole application.
            shutdown();
        }

        /// <summary>
        /// 回调函数，保存自动登录设置
        /// </summary>
        /// <param name="autoFlag"></param>
        private void RecordLoginAuto(DialogLogin dialog, Boolean autoFlag)
        {
            // Written to the ini file at once, so the next start reads it back in readSettings.
            setting.loginAutoFlag = autoFlag;
            setting.ini.WriteBool(Encrypt.TEXT("login"), Encrypt.TEXT("login_auto_flag"), setting.loginAutoFlag, Encrypt.TEXT("UTF-8"));
        }
        /// <summary>
        /// When remember is off, the saved account and password are both overwritten with empty
        /// strings in the ini file; a remembered password is saved encrypted.
        /// </summary>
        private void RecordLoginPassword(DialogLogin dialog, Boolean rememberFlag)
        {
            setting.rememberPasswordFlag = rememberFlag;
            setting.ini.WriteBool(Encrypt.TEXT("login"), Encrypt.TEXT("remember_password_flag"), setting.rememberPasswordFlag, Encrypt.TEXT("UTF-8"));

            if (setting.rememberPasswordFlag)
            {
                setting.loginAccount = dialog.GetAccount();
            }
            else
            {
                setting.loginAccount = Encrypt.TEXT("");
            }
            setting.ini.WriteString(Encrypt.TEXT("login"), Encrypt.TEXT("login_account"), setting.loginAccount, Encrypt.TEXT("UTF-8"));

            if (setting.rememberPasswordFlag)
            {
                setting.loginPassword = dialog.GetPassword();
            }
            else
            {
                setting.loginPassword = Encrypt.TEXT("");
            }
            setting.ini.WriteString(Encrypt.TEXT("login"), Encrypt.TEXT("login_password"), Setting.ProtectPassword(setting.loginPassword), Encrypt.TEXT("UTF-8"));
        }

        private static void shutdown()
        {
            // Environment.Exit(0) follows Application.Shutdown and ends the process immediately,
            // even while foreground threads such as the monitor thread are still running.
            System.Windows.Application.Current.Shutdown();
            System.Environment.Exit(0);
        }

        private void DisplayRightDetailView(AdvListItemModel model)
        {
            //解析广告文件把数据放进去AdvModel
            String loadURL = getRequestListURL(model, 1);//请求xml广告信息
            // Returns null when the download or parsing fails. The couple model is built anyway,
            // so the right pane still shows the list data.
            AdvModel adModel = RequestAdvDetailModel(loadURL, model);//请求并解析对应的广告文件，里面含有文件下载和格式解析部分
            AdvCoupleModel coupleModel = new AdvCoupleModel(model, adModel);
            // Only successful details are cached, because AddCoupleModel ignores a null advModel.
            AddCoupleModel(loadURL, coupleModel);

            //刷新右边布局
            refreshRightDetailsView(coupleModel);

            //显示预览图片
            refreshRightDetailView(adModel);//放在后面，逐步加载填充
        }

        public void AddCoupleModel(String url, AdvCoupleModel model)
        {
            // An empty URL, a null model or a null advModel is ignored. A URL already present
            // keeps its first model.
            if (String.IsNullOrEmpty(url) || model == null || model.advModel == null)
                return;
            if (coupleModels == null)
                coupleModels = new Dictionary<string, AdvCoupleModel>();
            if (coupleModels.ContainsKey(url))
                return;
            coupleModels.Add(url, model);
        }

        /// <summary>
        /// 请求广告模型
        /// </summary>
        /// <param name="xmlURL"></param>
        public AdvModel RequestAdvDetailModel(string xmlURL, AdvListItemModel advListItemModel)
        {

            // Results are cached per detail URL in coupleModels. A URL seen before returns its
            // stored model without downloading again; a failed download is not cached.
            if (coupleModels != null)
                if (coupleModels.ContainsKey(xmlURL) == true)
                    return coupleModels[xmlURL].advModel;

            AdvModel adModel = null;

            if (string.IsNullOrEmpty(xmlURL))
                return null;

            //拼字符串路径,唯一值
            String xmlName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Encrypt.TEXT("Calabash"), Encrypt.TEXT("CalabashAdv"), string.Format(Encrypt.TEXT("{0}.xml"), Guid.NewGuid()));// fileName

            //下载文件
            Boolean isOK = AdvBLL.RequestAdvXML(xmlURL, xmlName);
            // The XML was saved under the Documents folder in Calabash\CalabashAdv with a fresh
            // GUID file name, so repeated downloads never overwrite each other.
            if (isOK == false)//下载失败
                return null;

            //解析xml成adModel，返回图片集合
            parseXML(ref adModel, xmlName, advListItemModel);

            // parseXML leaves adModel null when the file yields no models. The image path it
            // returns is not used here.
            return adModel;
        }

        /// <summary>
        /// 解析xml结构的广告文件
        /// </summary>
        /// <param name="xmlPath">xml文件路径</param>
        private String parseXML(ref AdvModel adModel, String xmlPath, AdvListItemModel advListItemModel)
        {
            // Only the first parsed model is kept; any others in the file are ignored.
            List<AdvModel> parsedAdModels = AdvBLL.ParseAdvmodels(xmlPath);
            if (parsedAdModels == null || parsedAdModels.Count == 0)//解析xml失败
                return Encrypt.TEXT("");
            adModel = parsedAdModels[0];

            // WndProc can resolve tracking messages for this ad only because of this entry. Each
            // download adds a new entry, even for an ad already in the list.
            adModelList.Add(adModel);

            //开始下载图片

            String imageURL = adModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;
            // The local name joins the banner id, zone id and the name parsed from the media URL.
            // bannerId 12, zoneId 3 and a parsed name of x.png give b12z3fx.png, so the same
            // banner in two zones gets two files.
            adModel.saveFilename = "b" + advListItemModel.bannerId +
                "z" + advListItemModel.zoneId +
                "f" + AdvBLL.ParserImageNameByURL(imageURL);

            String imageName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Encrypt.TEXT("Calabash"), Encrypt.TEXT("CalabashAdv"), adModel.saveFilename);//拼字符串路径,唯一值

            // The download has finished when the call returns, so the existence check below sees the
            // whole file; a failed download leaves none.
            ImageUtils.DownloadImageAsync(imageURL, imageName);

            // The empty string signals that the image is not on disk after the download.
            if (AdvBLL.ImageExists(imageName) == false)
                return Encrypt.TEXT("");

            return imageName;
        }

        /// <summary>
        /// 右侧详情，开始投放按钮
        /// </summary>
        /// <param name="coupleModel"></param>
        private void showImage(AdvCoupleModel coupleModel)
        {
            // The start button needs both halves of the pair, so a failed detail download stops
            // here.
            if (coupleModel == null || coupleModel.advModel == null || coupleModel.listItemModel == null)
                return;
            AdvModel adModel = coupleModel.advModel;
            if (adModel == null)
                return;

            // The duration comes from the first creative's linear part. If any part is missing,
            // seconds stays 0.
            int seconds = 0;
            if (adModel.InLineModel != null)
                if (adModel.InLineModel.creatives.Count > 0)
                    if (adModel.InLineModel.creatives[0].linear != null)
                        seconds = adModel.InLineModel.creatives[0].linear.Duration;

            String imageURL = adModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;

            String imageName = adModel.saveFilename;

            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Encrypt.TEXT("Calabash"), Encrypt.TEXT("CalabashAdv"), imageName);//拼字符串路径,唯一值

            // A path already placed reuses its cached ImageModel and keeps the position computed
            // the first time.
            ImageModel imageModel = AdvBLL.GetImageModelByCacheList(cacheList, path);
            if (imageModel == null)
            {
                imageModel = new ImageModel();
                imageModel.guid = sceneGuid;
                imageModel.path = path;

                // LeftX and LeftY are scaled as percentages of a 1920×1080 frame: LeftX 50 gives
                // left 960, and LeftY 25 gives top 270. Zero or negative values are kept
                // unchanged.
                imageModel.left = adModel.InLineModel.creatives[0].linear.mediaFiles[0].LeftX;
                if (imageModel.left > 0)
                    imageModel.left = imageModel.left * 1920 / 100;

                imageModel.top = adModel.InLineModel.creatives[0].linear.mediaFiles[0].LeftY;
                if (imageModel.top > 0)
                    imageModel.top = imageModel.top * 1080 / 100;

                cacheList.Add(imageModel);
            }

            // Duration and play id are refreshed on every placement, even for a cached entry.
            imageModel.seconds = seconds;
            imageModel.modelFlag = adModel.obsPlayId;//对应的视频帧的id标记

            ChangeImage2ShareMemory(imageModel);
        }

        /// <summary>
        /// 通过UI执行退出
        /// </summary>
        public void ExitSystem()
        {
            // Queued on the dispatcher so the monitor thread can call it. If anything fails, the
            // error is shown and SelfBLL.BLL.taskkill still runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    notifyIcon.Visible = false;
                    // Close raises Window_Closing, which hides the tray icon and aborts the
                    // monitor thread.
                    closeWindow();
                    SelfBLL.BLL.taskkill();
                }
                catch (Exception e)
                {
                    DialogError error = new DialogError(22001006, Encrypt.TEXT("退出系统功能失效") + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
                    error.Show();
                    SelfBLL.BLL.taskkill();
                }
            }));
        }


        /// <summary>
        /// 结束窗口
        /// </summary>
        private void closeWindow()
        {
            Close();
        }

        /// <summary>
        /// 从网络请求广告主
        /// </summary>
        private Boolean QueryAdvListFromNet()
        {
            // The list comes from zinfo.php on the request-list host.
            String hostURL = string.Format(Encrypt.TEXT("{0}/{1}"), setting.requestListHost, Encrypt.TEXT("www/delivery/zinfo.php"));
            //location 和类型
            String requestURLString = "";
            String zoneName = "";

            {
                // With an empty combo box, requestURLString stays empty: nothing is requested and
                // the list already loaded is kept.
                if (ShowPosition_ComboBox.Items.Count > 0)
                {
                    ComboBoxItem comboBoxItem = (ComboBoxItem)ShowPosition_ComboBox.SelectedItem;
                    zoneName = comboBoxItem.Content.ToString();
                    // "全部" requests every zone. Any other entry adds zones=name=id; a zone named
                    // Top with id 5, for example, gives zones=Top=5.
                    if (zoneName.Equals(Encrypt.TEXT("全部")))
                    {
                        requestURLString = string.Format(Encrypt.TEXT("{0}?mediaid=3&bannerType=image_overlay"), hostURL);
                    }
                    else
                    {
                        String zoneId = "";
                        // The zone is matched by display name. If several zones share a name, the
                        // last match wins. If none match, zoneId stays empty.
                        foreach (PositionShowModel.Zone zone in positionShowModel.zones)
                        {
                            if (zone.zoneName.Equals(zoneName))
                            {
                                zoneId = zone.zoneId;
                            }
                        }
                        requestURLString = string.Format(Encrypt.TEXT("{0}?mediaid=3&bannerType=image_overlay&zones={1}={2}"), hostURL, zoneName, zoneId);
                    }
                }
            }

            if (string.IsNullOrEmpty(requestURLString))
                return false;

            // The request is synchronous, so a caller on the UI thread waits for it.
            String jsonData = NetworkBLL.HttpGetConnectToServer(requestURLString);

            //解析json
            advListModel = AdvListModel.Generate(jsonData);
            // Only code 100 counts as success in the return value. advListModel is overwritten
            // whatever the reply, and the paging code checks it only for null.
            return advListModel != null && advListModel.code == 100;
        }

        private void LoadLeftListByPage(int page, Boolean reload)
        {
            // Without a list nothing is drawn, and the panel keeps what it showed before.
            if (advListModel == null || advListModel.data == null)
                return;

            // Skips the rebuild when this page is already shown. Pressing next on the last page,
            // for example, clamps to the same page and does nothing.
            if ((LeftListLoading.Visibility != Visibility.Visible) && page == GetLeftListCurrentPage() && reload == false)
                return;

            LeftListLoading.Visibility = Visibility.Collapsed;
            LeftListViewItemStackPanel.Visibility = Visibility.Visible;
            LeftListViewItemStackPanel.Children.Clear();

            // For page 3 of 10 items, startIndex is 8 and endIndex is min(10, 12) = 10, so items 8
            // and 9 are shown. A page past the end shows none.
            int startIndex = (page - 1) * LeftListSize;
            int endIndex = Math.Min(advListModel.data.Count, page * LeftListSize);
            for (int i = startIndex; i < endIndex; i++)
            {
                AdvListItemModel model = advListModel.data[i];

                // 装载基本信息
                ListViewItem listViewItem = new ListViewItem();
                listViewItem.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                listViewItem.FontSize = 12;
                listViewItem.FontWeight = FontWeights.Bold;
                listViewItem.UseLayoutRounding = true;
                listViewItem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                listViewItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                listViewItem.BorderThickness = new Thickness(0, 0, 0, 1);
                listViewItem.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 230, 230, 230));
                listViewItem.IsHitTestVisible = true;
                listViewItem.Width = 320;
                listViewItem.Cursor = Cursors.Hand;
                listViewItem.MouseEnter += (o, mouseArgs) =>
                {
                    listViewItem.Background = new SolidColorBrush(Color.FromArgb(255, 239, 247, 255));
                    mouseArgs.Handled = true;
                };
                listViewItem.MouseLeave += (o, mouseArgs) =>
                {
                    listViewItem.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                };
                Grid itemGrid = new Grid();
                itemGrid.Margin = new System.Windows.Thickness(10, 10, 10, 10);
                itemGrid.IsHitTestVisible = true;
                itemGrid.Cursor = Cursors.Hand;

                WrapPanel itemWrapPanel = new WrapPanel();
                itemWrapPanel.IsHitTestVisible = true;
                ImageLoading itemImageLoading = new ImageLoading();
                itemImageLoading.Margin = new System.Windows.Thickness(0, 0, 10, 0);
                itemImageLoading.Height = 60;
                itemImageLoading.Width = 80;
                itemImageLoading.Go(model.filename);//根据不同的URL，显示这里
                itemImageLoading.IsHitTestVisible = true;
                StackPanel textStackPanel = new StackPanel();
                textStackPanel.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                textStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                textStackPanel.Width = 200;
                textStackPanel.IsHitTestVisible = true;

                Grid nameGrid = new Grid();
                nameGrid.IsHitTestVisible = true;
                TextBlock nameTextBlock = new TextBlock();
                nameTextBlock.TextWrapping = TextWrapping.NoWrap;
                nameTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 56, 56, 56));
                nameTextBlock.FontSize = 13.333;
                nameTextBlock.Text = model.name;
                nameTextBlock.FontWeight = FontWeights.Normal;
                nameTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                nameTextBlock.IsHitTestVisible = true;
                WrapPanel positionTypeWrapPanel = new WrapPanel();
                positionTypeWrapPanel.Margin = new System.Windows.Thickness(0, 5, 0, 0);
                positionTypeWrapPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                positionTypeWrapPanel.Height = 18;
                TextBlock positionTextBlock = new TextBlock();
                positionTextBlock.TextWrapping = TextWrapping.NoWrap;
                positionTextBlock.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                positionTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));
                positionTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                positionTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                positionTextBlock.Width = 100;
                positionTextBlock.Text = Encrypt.TEXT("位置：") + model.zoneName;
                positionTextBlock.FontWeight = FontWeights.Normal;
                positionTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                positionTextBlock.IsHitTestVisible = true;
                TextBlock typeTextBlock = new TextBlock();
                typeTextBlock.TextWrapping = TextWrapping.NoWrap;
                typeTextBlock.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                typeTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));
                typeTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                typeTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                typeTextBlock.Text = Encrypt.TEXT("类型：") + AdvListItemModel.GetTypeString(model.format);
                typeTextBlock.FontWeight = FontWeights.Normal;
                typeTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                typeTextBlock.IsHitTestVisible = true;
                WrapPanel durationPriceWrapPanel = new WrapPanel();
                durationPriceWrapPanel.Margin = new System.Windows.Thickness(0, 5, 0, 0);
                durationPriceWrapPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                durationPriceWrapPanel.Height = 18;
                TextBlock durationTextBlock = new TextBlock();
                durationTextBlock.TextWrapping = TextWrapping.NoWrap;
                durationTextBlock.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                durationTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));
                durationTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                durationTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                durationTextBlock.Width = 100;
                durationTextBlock.Text = Encrypt.TEXT("时长：") + model.durationInt + Encrypt.TEXT("秒");
                durationTextBlock.FontWeight = FontWeights.Normal;
                durationTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                durationTextBlock.IsHitTestVisible = true;
                WrapPanel priceWrapPanel = new WrapPanel();
                priceWrapPanel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                priceWrapPanel.Height = 18;
                TextBlock priceLabelTextBlock = new TextBlock();
                priceLabelTextBlock.TextWrapping = TextWrapping.NoWrap;
                priceLabelTextBlock.Margin = new System.Windows.Thickness(0, 0, 5, 0);
                priceLabelTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));
                priceLabelTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                priceLabelTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                priceLabelTextBlock.Text = Encrypt.TEXT("价格：");
                priceLabelTextBlock.FontWeight = FontWeights.Normal;
                priceLabelTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                priceLabelTextBlock.IsHitTestVisible = true;
                TextBlock priceTextBlock = new TextBlock();
                priceTextBlock.TextWrapping = TextWrapping.NoWrap;
                priceTextBlock.Margin = new System.Windows.Thickness(0, -2, 0, 0);
                priceTextBlock.Height = 18;
                priceTextBlock.FontSize = 14.667;
                priceTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 73, 163, 203));
                priceTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                priceTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // A null price hides both the label and the value. Hidden, unlike Collapsed, still
                // keeps their space in the layout.
                if (model.price == null)
                {
                    priceLabelTextBlock.Visibility = Visibility.Hidden;
                    priceTextBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    priceTextBlock.Text = Encrypt.TEXT("￥") + model.price;
                    priceLabelTextBlock.Visibility = Visibility.Visible;
                    priceTextBlock.Visibility = Visibility.Visible;
                }
                priceTextBlock.FontWeight = FontWeights.Bold;
                priceTextBlock.FontFamily = new FontFamily(Encrypt.TEXT("Microsoft YaHei"));
                priceTextBlock.IsHitTestVisible = true;

                priceWrapPanel.Children.Add(priceLabelTextBlock);
                priceWrapPanel.Children.Add(priceTextBlock);
                durationPriceWrapPanel.Children.Add(durationTextBlock);
                durationPriceWrapPanel.Children.Add(priceWrapPanel);
                positionTypeWrapPanel.Children.Add(positionTextBlock);
                positionTypeWrapPanel.Children.Add(typeTextBlock);
                nameGrid.Children.Add(nameTextBlock);
                textStackPanel.Children.Add(nameGrid);
                textStackPanel.Children.Add(positionTypeWrapPanel);
                textStackPanel.Children.Add(durationPriceWrapPanel);
                itemWrapPanel.Children.Add(itemImageLoading);
                itemWrapPanel.Children.Add(textStackPanel);
                itemGrid.Children.Add(itemWrapPanel);
                listViewItem.Content = itemGrid;
                // Clicking an item loads its detail into the right pane. The lambda captures this
                // pass's model, which is a fresh variable on each pass of the loop.
                listViewItem.MouseUp += (o, mouseArgs) =>
                {
                    DisplayRightDetailView(model);
                };
                itemGrid.Tag = model;

                LeftListViewItemStackPanel.Children.Add(listViewItem);

                // The page labels are written inside the loop, so a page with no items leaves the
                // old numbers. GetLeftListCurrentPage later reads them back as the current page.
                LeftPageCurrentTextBlock.Text = page <= 1 ? 1 + Encrypt.TEXT("") : page + Encrypt.TEXT("");
                LeftPageTotalTextBlock.Text = GetLeftPageTotalMaxPage() + Encrypt.TEXT("");
                // The first item on the page is shown in the right pane automatically, which
                // downloads its detail unless it is already cached.
                if (i == startIndex)
                {
                    DisplayRightDetailView(model);
                }
            }
        }

        private int GetLeftPageTotalMaxPage()
        {
            // Rounds up: 8 items give 2 pages and 9 give 3. An empty list still counts as 1 page.
            int ret = advListModel.data.Count / LeftListSize;
            if (advListModel.data.Count > 0 && (advListModel.data.Count % LeftListSize) != 0)
            {
                ret += 1;
            }
            if (ret < 1)
                ret = 1;
            return ret;
        }

        private void LeftPageLastTextBlock_Click(object sender, RoutedEventArgs e)
        {
            LoadLeftListByPage(GetLeftListLastPage(), false);
        }

        private void LeftPageNextTextBlock_Click(object sender, RoutedEventArgs e)
        {
            LoadLeftListByPage(GetLeftListNextPage(), false);
        }

        private int GetLeftListCurrentPage()
        {
            // The current page lives only in the label text. Unparsable text makes TryParse yield
            // 0, which is clamped to 1; a value above the page count is clamped to the last page.
            String tmpText = LeftPageCurrentTextBlock.Text;
            int tmpPage = 1;
            Int32.TryParse(tmpText, out tmpPage);
            if (tmpPage < 1)
                tmpPage = 1;
            else if (tmpPage > GetLeftPageTotalMaxPage())
                tmpPage = GetLeftPageTotalMaxPage();
            return tmpPage;
        }

        private int GetLeftListLastPage()
        {
            // Never goes below page 1.
            int tmpPage = GetLeftListCurrentPage() - 1;
            if (tmpPage < 1)
                tmpPage = 1;
            return tmpPage;
        }

        private int GetLeftListNextPage()
        {
            // Never goes past the last page.
            int tmpPage = GetLeftListCurrentPage() + 1;
            if (tmpPage > GetLeftPageTotalMaxPage())
                tmpPage = GetLeftPageTotalMaxPage();
            return tmpPage;
        }

        //钩子函数，用于监听窗口消息
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists only from OnSourceInitialized on, so the hook that lets
            // WndProc see WM_TRACKING messages is added here.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        //消息回调函数
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == AdConfig.WM_TRACKING)
                {
                    // wParam carries the content id and lParam the new tracking state.
                    int contentId = (int)wParam;
                    int newState = (int)lParam;

                    // Messages for ids not found in adModelList, and for ads without tracking
                    // entries, are ignored.
                    AdvModel model = AdvBLL.GetAdModelById(adModelList, contentId);
                    if (model == null)
                        return IntPtr.Zero;

                    if (model == null || model.InLineModel == null
                       || model.InLineModel.creatives.Count == 0 || model.InLineModel.creatives[0].linear == null || model.InLineModel.creatives[0].linear.trackings.Count == 0)
                    {
                        return IntPtr.Zero;
                    }
                    // State -1 is AdConfig.TRACKING_STOP (hidden); the start is state 0, sent below on
                    // every play. The first -1 for an id is only recorded and sends no tracking
                    // request. A later -1 sends the stop tracking request only while the stored state
                    // is not 4.
                    if (newState == AdConfig.TRACKING_STOP)//开始播放，同一图片只执行一次，后订阅的都失效了
                    {
                        if (lastStateDict.ContainsKey(contentId))
                        {
                            if (lastStateDict[contentId] != AdConfig.TRACKING_4Q)
                            {
                                String requestURLString = AdvBLL.GetRequestURLByMessage(model, newState);
                                NetworkBLL.RequestTrackingURL(requestURLString);//请求开始播放
                                lastStateDict[contentId] = newState;
                            }
                        }
                        else
                        {
                            lastStateDict.Add(contentId, newState);
                        }
                    }
                    else
                    {
                        //如果请求播放完毕，记录下来。
                        String requestURLString = AdvBLL.GetRequestURLByMessage(model, newState);
                        // Every state other than stop sends its tracking request each time it
                        // arrives and becomes the stored state.
                        NetworkBLL.RequestTrackingURL(requestURLString);
                        if (lastStateDict.ContainsKey(contentId))
                            lastStateDict[contentId] = newState;
                        else
                            lastStateDict.Add(contentId, newState);
                    }

                    // The TRACKING_4Q state puts default.png back into shared memory in place of
                    // the ad.
                    if (newState == AdConfig.TRACKING_4Q)
                    {
                        ChangeEmptyImage2ShareMemory();
                    }
                }
            }
            catch (Exception exp)
            {
                new DialogError(22001003, Encrypt.TEXT("其他异常"), exp).Show();
                Log.Write(exp, Log.LogType.err);
            }
            // handled is never set, so the message also reaches the window's normal processing.
            return IntPtr.Zero;
        }


        /// <summary>
        /// 背景全空
        /// </summary>
        public void ChangeEmptyImage2ShareMemory()
        {
            // Runs on a worker thread. default.png goes out with para1 and para2 set to -1, where
            // a placed ad sends its seconds and play id.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, workArgs) =>
            {
                if (bitmapShareMemory == null)
                {
                    // The block is named "ADV" followed by sceneGuid, the same name
                    // ChangeImage2ShareMemory uses.
                    bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.end_image, Encrypt.TEXT("ADV") + this.sceneGuid, 8192);
                }

                ShareBitmapFileModel model = new ShareBitmapFileModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Encrypt.TEXT("default.png")));
                model.para1 = -1;
                model.para2 = -1;

                ShareBLL.SendBitmapFile(bitmapShareMemory, model, true);
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 投放按钮触发
        /// </summary>
        /// <param name="imageModel"></param>
        private void ChangeImage2ShareMemory(ImageModel imageModel)
        {
            // A missing image, such as one whose download in parseXML failed, is silently skipped
            // and nothing is sent.
            if (string.IsNullOrEmpty(imageModel.path))
                return;
            if (File.Exists(imageModel.path) == false)
                return;
            if (bitmapShareMemory == null)
            {
                bitmapShareMemory = ShareBLL.GenerateShareMemory(ShareBLL.Category.end_image, Encrypt.TEXT("ADV") + this.sceneGuid, 8192);
            }

            ShareBitmapFileModel model = new ShareBitmapFileModel(imageModel.path);

            // The four parameters carry the duration in seconds, the play id, and the scaled left
            // and top computed in showImage.
            model.para1 = imageModel.seconds;
            model.para2 = imageModel.modelFlag;
            model.para3 = imageModel.left;
            model.para4 = imageModel.top;

            ShareBLL.SendBitmapFile(bitmapShareMemory, model, true);

        }

        private void startObsMonitorThread()
        {
            // The pid is also passed as the thread's start argument, but the loop reads the obsPid
            // field.
            obsMonitorThread = new Thread(obsMonitorThreadCore);
            obsMonitorThread.Start(obsPid);
        }

        private void stopObsMonitorThread()
        {
            if (obsMonitorThread != null)
            {
                obsMonitorThread.Abort();
            }
            obsMonitorThread = null;
        }

        private void obsMonitorThreadCore(Object obsPidObj)
        {
            // Without a pid on the command line the app is not tied to any process.
            if (obsPid <= 0)
                return;

            while (true)
            {
                try
                {
                    if (obsPid <= 0)
                        return;

                    // GetProcessById throws when no process has that id, so the catch below logs
                    // it and exits the app. The loop polls every 3 seconds.
                    Process process = Process.GetProcessById(obsPid);
                    if (process == null)
                    {
                        ExitSystem();
                        break;
                    }
                    Thread.Sleep(3000);
                }
                catch (Exception e)
                {
                    Log.Write(e, Log.LogType.err);
                    ExitSystem();
                    break;
                }
            }

        }
    }
}
