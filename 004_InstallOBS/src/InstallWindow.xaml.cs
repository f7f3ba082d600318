/*
 * Runs a WPF window that sets up this machine for the main program (OBS.exe) in a fixed sequence.
 * It downloads the chosen packages into a data folder, unpacks and runs the DirectX repair tool if
 * chosen, runs the VC2013 and .NET 4.0 packages, then installs the program into the 32-bit and/or
 * 64-bit folders and records them in an ini file. Control moves along a chain of
 * BackgroundWorkers: StartButton_Click starts a download worker, whose completion starts
 * unzipBackgroundWorker, then repairBackgroundWorker, then obsBackgroundWorker. The stages share
 * fields rather than arguments, and init must run from Window_Loaded first because it creates the
 * workers and basePath.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace InstallOBS
{
    /// <summary>
    /// InstallWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InstallWindow : Window
    {
        /// <summary>
        /// Set to this instance by the constructor, as is window below, so other code can reach the
        /// running installer window through a static field.
        /// </summary>
        public static InstallWindow installWindow = null;

        /// <summary>
        /// Filled from OBSToolsLibs.Common.is64BitOperatingSystem in the constructor. It chooses
        /// the default folders, whether the x64 VC package is downloaded and run, and whether a
        /// 64-bit install can be selected or checked.
        /// </summary>
        public static bool isx64 = true;

        /// <summary>
        /// Copied from Install32TextBox when the downloads finish, with a default folder if the box
        /// is empty. obsBackgroundWorker installs into it and the final handler looks for OBS.exe
        /// there.
        /// </summary>
        public static string Install32Path = "";
        /// <summary>
        /// The 64-bit counterpart of Install32Path, filled in the same completion handler and read
        /// by the same worker and final check.
        /// </summary>
        public static string Install64Path = "";
        /// <summary>
        /// Set to 1 (32-bit only), 2 (64-bit only) or 3 (both) when the downloads finish. The OBS
        /// worker and the progress handler each declare a local named type, which hides this field
        /// inside them.
        /// </summary>
        public static int type = 1;
        /// <summary>
        /// 是否安装出错
        /// </summary>
        public bool isInstallError = false;

        /// <summary>
        /// Assigned this at the start of the constructor's try block, before any control is
        /// touched.
        /// </summary>
        public static InstallWindow window;

        /// <summary>
        /// 是否为一键修复
        /// </summary>
        public bool isFixed = false;
        /// <summary>
        /// 是否是两个都选
        /// </summary>
        private bool bothSelect = false;
        /// <summary>
        /// Set by init to 7z64.dll on a 64-bit system and 7z32.dll otherwise.
        /// </summary>
        string nameFor7z = "";
        /// <summary>
        /// 下载路径
        /// </summary>
        private string basePath;

        /// <summary>
        /// 后台1
        /// </summary>
        System.ComponentModel.BackgroundWorker repairBackgroundWorker;

        /// <summary>
        /// 后台2
        /// </summary>
        System.ComponentModel.BackgroundWorker obsBackgroundWorker;

        /// <summary>
        /// 解压进程
        /// </summary>
        System.ComponentModel.BackgroundWorker unzipBackgroundWorker;

        /// <summary>
        /// 是否是NET4.0
        /// </summary>

        bool isNet4 = false;

        /// <summary>
        /// 是否打开调试功能
        /// </summary>

        bool isDebug = false;

        /// <summary>
        /// 是否选择修复directx
        /// </summary>
        bool installDirectX = false;

        /// <summary>
        /// 是否选择修复VC2013
        /// </summary>
        bool installVC = false;

        /// <summary>
        /// 是否选择修复net
        /// </summary>
        bool installDotnet = false;

        /// <summary>
        /// 是否选择修复OBS
        /// </summary>
        bool installOBS = false;

        /// <summary>
        /// 判断是否需要安装（修复）OBS
        /// </summary>
        private bool needInstallObs = true;

        /// <summary>
        /// 是否检测OBS是否安装成功
        /// </summary>
        private bool checkOBSSuccess = true;

        /// <summary>
        /// 是否停止后台任务
        /// </summary>
        private bool isStopBackgroundWorker = false;

        /// <summary>
        /// 界面
        /// </summary>
        /// <param name="args"></param>
        public InstallWindow(string[] args)
        {
            // Must come first: it builds the XAML controls that every later statement in the
            // constructor reads or changes.
            InitializeComponent();
            // Any exception during setup is shown twice through OBSToolsLibs.Common.showError,
            // once as the exception and once as its stack trace, and the window is still created.
            try
            {
                window = this;
                isx64 = OBSToolsLibs.Common.is64BitOperatingSystem();
                // On a 64-bit system the defaults come from the PROGRAMFILES and PROGRAMFILES(X86)
                // environment variables with OBS appended. For example, C:\Program Files (x86)
                // gives C:\Program Files (x86)\OBS for the 32-bit box.
                if (isx64)
                {
                    // A text box keeps its XAML value only when that value names a folder that
                    // already exists; an empty or missing folder is replaced by the default.
                    if (string.IsNullOrEmpty(Install64TextBox.Text) || !Directory.Exists(Install64TextBox.Text))
                    {
                        Install64TextBox.Text = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES")), OBSToolsLibs.Common.TEXT("OBS"));
                    }

                    if (string.IsNullOrEmpty(Install32TextBox.Text) || !Directory.Exists(Install32TextBox.Text))
                    {
                        Install32TextBox.Text = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES(X86)")), OBSToolsLibs.Common.TEXT("OBS"));
                    }
                }
                else
                {
                    // On a 32-bit system the x64 row is collapsed and unchecked, and the 32-bit
                    // default is built from the ProgramFiles special folder.
                    Installx64WrapPanel.Visibility = Visibility.Collapsed;
                    IsInstall64CheckBox.IsChecked = false;
                    
                    if (string.IsNullOrEmpty(Install32TextBox.Text) || !Directory.Exists(Install32TextBox.Text))
                    {
                        Install32TextBox.Text = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                    }
                }

                // These three x64 controls are hidden on every system, not only 32-bit ones. The
                // 64-bit choice can then come from the command line or from the checkbox's initial
                // state, but the user cannot see or change it here.
                IsInstall64CheckBox.Visibility = Visibility.Hidden;
                Install64TextBox.Visibility = Visibility.Hidden;
                ChangeFolderX64TextBlock.Visibility = Visibility.Hidden;


                CheckInstallState();

                this.Topmost = true;
                installWindow = this;
                this.Topmost = false;

                // The reason link explains why a 32-bit build is recommended on a 64-bit system,
                // so it is removed when the system is 32-bit.
                if (!isx64)
                {
                    ReasonBorder.Visibility = Visibility.Collapsed;
                    ReasonTextBlock.Visibility = Visibility.Collapsed;
                }

                // Starts a fetch that runs in parallel; setup continues without waiting for it.
                updateQQNumber();

                this.Title = SelfBLL.BaseConfig.InstallOBSWindowName;

                //命令行传参
                if (args.Contains(OBSToolsLibs.Common.TEXT("-86")))
                {
                    // -86 is tested first, so it wins when both -86 and -64 are passed. -64 is
                    // honoured only when isx64 is true.
                    IsInstall32CheckBox.IsChecked = true;
                    IsInstall64CheckBox.IsChecked = false;
                }
                else if (isx64 && args.Contains(OBSToolsLibs.Common.TEXT("-64")))
                {
                    IsInstall64CheckBox.IsChecked = true;
                    IsInstall32CheckBox.IsChecked = false;
                }

                // -onlyOBS is tested before -onlyVS, so it wins if both are given. -onlyVS leaves
                // only the VC2013 item checked.
                if (args.Contains(OBSToolsLibs.Common.TEXT("-onlyOBS")))
                {
                    DirectXCheckBox.IsChecked = false;
                    VCCheckBox.IsChecked = false;
                    DotnetCheckBox.IsChecked = false;
                    OBSCheckBox.IsChecked = true;
                }
                else if (args.Contains(OBSToolsLibs.Common.TEXT("-onlyVS")))
                {
                    DirectXCheckBox.IsChecked = false;
                    VCCheckBox.IsChecked = true;
                    DotnetCheckBox.IsChecked = false;
                    OBSCheckBox.IsChecked = false;
                }
                // -Fix is independent of the switches above. isFixed changes the start button and
                // labels to repair wording in Window_Loaded and in the later status texts.
                if (args.Contains(OBSToolsLibs.Common.TEXT("-Fix")))
                {
                    this.isFixed = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported, then its stack trace separately, and the constructor
                // returns normally.
                OBSToolsLibs.Common.showError(ex);
                OBSToolsLibs.Common.showError(ex.StackTrace);
            }
        }

        /// <summary>
        /// OnSourceInitialized事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call must run first, because the HwndSource exists only once the window's
            // source is initialized.
            base.OnSourceInitialized(e);
            // The hook lets WndProc see raw window messages; if the cast yields null, no hook is
            // added.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) { source.AddHook(WndProc); }
        }

        /// <summary>
        /// WndProc
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns>IntPtr</returns>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // When the configured WM_RUN_INSTALLOBS message arrives, the window is shown and
            // brought to the front. handled is left false and zero is returned, so normal message
            // processing continues.
            if (msg == SelfBLL.BaseConfig.Message.WM_RUN_INSTALLOBS)
            {
                this.Show();
                this.Activate();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 设置群号
        /// </summary>
        public void updateQQNumber()
        {
            // A separate worker with no completion handler, so the window never waits for it. Both
            // values are fetched only while OBSToolsLibs.Common.qqNumber is empty, so after one
            // successful fetch later calls in the same process do nothing.
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
               delegate(object o, System.ComponentModel.DoWorkEventArgs workArgs)
               {
                   if (string.IsNullOrEmpty(OBSToolsLibs.Common.qqNumber))
                   {
                       OBSToolsLibs.Common.qqNumber = OBSToolsLibs.Common.HttpGetConnectToServerForQQ(OBSToolsLibs.Common.TEXT("http://www.quavodex.example/qq.php?key=1"));
                       OBSToolsLibs.Common.qqLink = OBSToolsLibs.Common.HttpGetConnectToServerForQQ(OBSToolsLibs.Common.TEXT("http://www.quavodex.example/qq.php?key=2"));
                   }
               }
           );
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 初始化Checkbox的状态
        /// </summary>
        private void CheckInstallState()
        {

        }

        /// <summary>
        /// 鼠标左键点击预处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user drag the borderless window by any point not taken by a
            // control.
            try
            {
                // DragMove throws if the left mouse button is no longer pressed; that exception is
                // swallowed, so a failed drag is ignored.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 关闭按钮的动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The question text follows isFixed. The window closes through ExitSystem only when
            // the dialog returns OK; any other result leaves the install running.
            string message = isFixed ? OBSToolsLibs.Common.TEXT("确定要退出OBS一键修复吗?") : OBSToolsLibs.Common.TEXT("确定要退出OBS一键安装吗?");
            SelfBLL.DialogQuestion dialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("星光推流助手"), message);
            dialog.ShowDialog();
            if (dialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.OK)
            {
                ExitSystem();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        private bool init()
        {
            // Called once from Window_Loaded. On any exception it posts an error dialog, sets
            // isInstallError and returns false, and the workers may then never be created.
            try
            {
                // Both branches show the same hint. The 32-bit branch also re-enables the 32-bit
                // checkbox and clears the 64-bit one.
                if (isx64)
                {
                    nameFor7z = OBSToolsLibs.Common.TEXT("7z64.dll");
                    SystemHintTextBlock.Text = OBSToolsLibs.Common.TEXT("建议安装32位OBS");
                }
                else
                {
                    nameFor7z = OBSToolsLibs.Common.TEXT("7z32.dll");
                    SystemHintTextBlock.Text = OBSToolsLibs.Common.TEXT("建议安装32位OBS");
                    IsInstall32CheckBox.IsEnabled = true;
                    IsInstall64CheckBox.IsChecked = false;
                }

                // basePath ends in a backslash, so plain concatenation builds file paths from it.
                // For example, a base directory of C:\Tool\ gives C:\Tool\data\, and basePath +
                // temp is C:\Tool\data\temp.
                basePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OBSToolsLibs.Common.TEXT("data\\"));
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }
                // A temp folder left by an earlier run is removed. Each file is deleted on its own
                // first, ignoring failures, and then the whole tree is deleted. If that delete
                // fails, the folder is left and setup goes on.
                if (Directory.Exists(basePath + OBSToolsLibs.Common.TEXT("temp")))
                {
                    try
                    {

                        //循环删除此文件夹下的所有文件和子文件夹
                        foreach (FileInfo file in new DirectoryInfo(basePath + OBSToolsLibs.Common.TEXT("temp")).GetFiles())
                        {
                            //删除文件
                            try
                            {
                                file.Delete();
                            }
                            catch
                            {
                            }
                        }
                        Directory.Delete(basePath + OBSToolsLibs.Common.TEXT("temp"), true);
                    }
                    catch (Exception)
                    {

                    }
                }

                // The three workers are wired here, and each is started from the previous stage's
                // completion handler. Only the repair and OBS workers may report progress; calling
                // ReportProgress on unzipBackgroundWorker would throw.
                repairBackgroundWorker = new System.ComponentModel.BackgroundWorker();
                repairBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(repairBackgroundWorker_DoWork);
                repairBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(repairBackgroundWorker_ProgressChanged);
                repairBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(repairBackgroundWorker_RunWorkerCompleted);
                repairBackgroundWorker.WorkerReportsProgress = true;

                obsBackgroundWorker = new System.ComponentModel.BackgroundWorker();
                obsBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(obsBackgroundWorker_DoWork);
                obsBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(obsBackgroundWorker_ProgressChanged);
                obsBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(obsBackgroundWorker_RunWorkerCompleted);
                obsBackgroundWorker.WorkerReportsProgress = true;

                unzipBackgroundWorker = new System.ComponentModel.BackgroundWorker();
                unzipBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(unzipBackgroundWorker_Dowork);
                unzipBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(unzipBackgroundWorker_RunWorkerCompleted);

                // initControl resets the status marks, progress bars and checkboxes to their
                // starting state.
                initControl();

                return true;
            }
            catch (Exception ex)
            {
                // The dialog is posted through the dispatcher rather than shown inline, so the
                // catch block can return false without waiting for the dialog.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(619, OBSToolsLibs.Common.TEXT("初始化失败") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                isInstallError = true;
                return false;
            }
        }


        /// <summary>
        /// 初始化控件状态
        /// </summary>
        private void initControl()
        {
            // Hides all four done-marks and both progress bars, zeroes the bars and re-enables the
            // four item checkboxes.
            DirectXImage.Visibility = System.Windows.Visibility.Collapsed;
            VCImage.Visibility = System.Windows.Visibility.Collapsed;
            DotnetImage.Visibility = System.Windows.Visibility.Collapsed;
            OBSImage.Visibility = System.Windows.Visibility.Collapsed;

            DirectXProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            OBSProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            DirectXProgressBar.Value = 0;
            OBSProgressBar.Value = 0;


            DirectXCheckBox.IsEnabled = true;
            VCCheckBox.IsEnabled = true;
            DotnetCheckBox.IsEnabled = true;
            OBSCheckBox.IsEnabled = true;
        }

        /// <summary>
        /// 获取文件的md5值
        /// </summary>
        /// <param name="fileName">fileName:文件名</param>
        /// <returns>md5值</returns>
        protected string GetMD5HashFromFile(string fileName)
        {
            // FileMode.Open throws if the file is missing. The callers reach this only after
            // File.Exists has returned true for the same path.
            FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            // Each of the 16 hash bytes becomes two lowercase hex digits, and the result is
            // upper-cased. A first byte of 0x1B gives 1B, so the result is always 32 characters,
            // the form of the expected-hash constants it is compared with.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString(OBSToolsLibs.Common.TEXT("x2")));
            }
            return sb.ToString().ToUpper();
        }

        private bool checkSafe()
        {
            return true;
        }

        /// <summary>
        /// 开始安装按钮的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Everything up to the download worker runs on the UI thread. Any exception is shown
            // as an error dialog, and the button state set so far stays as it is.
            try
            {
                #region 判断是否选择路径
                if (Install32TextBox.Text.Length <= 3)
                {
                    // A two-character value such as D: counts as a drive root. After the user
                    // confirms, \obstools32 is appended, so D: becomes D:\obstools32, and the
                    // folder is created. Choosing Cancel returns without changes.
                    if (Install32TextBox.Text.Length == 2)
                    {
                        if (Install32TextBox.Text[1] == ':')
                        {
                            SelfBLL.DialogQuestion questionDialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("路径选择"), OBSToolsLibs.Common.TEXT("不能使用根目录作为OBS路径, 是否使用") + Install32TextBox.Text + OBSToolsLibs.Common.TEXT("\\obstools") + OBSToolsLibs.Common.TEXT("作为OBS路径?"));
                            questionDialog.OKButton.Content = OBSToolsLibs.Common.TEXT("确定使用");
                            questionDialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("重新选择");
                            questionDialog.ShowDialog();
                            if (questionDialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.Cancel)
                            {
                                return;
                            }

                            // The text box itself is changed, so the new path is what the later
                            // checks and the install use.
                            Install32TextBox.Text += OBSToolsLibs.Common.TEXT("\\obstools32");

                            try
                            {
                                DirectoryInfo directoryInfo = new DirectoryInfo(Install32TextBox.Text.Trim());
                                if (!directoryInfo.Exists)
                                {
                                    directoryInfo.Create();
                                }
                            }
                            catch (Exception)
                            {
                                // A folder that cannot be created stops the start and leaves the
                                // edited text box as it is.
                                SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("32位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                                dialog.Show();
                                return;
                            }
                        }
                    }
                    else if (Install32TextBox.Text.Length == 3)
                    {
                        // A three-character root such as D:\ already ends in a backslash, so
                        // obstools is appended without one, which gives D:\obstools.
                        if (Install32TextBox.Text[1] == ':' && Install32TextBox.Text[2] == '\\')
                        {
                            SelfBLL.DialogQuestion questionDialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("路径选择"), OBSToolsLibs.Common.TEXT("不能使用根目录作为OBS路径, 是否使用") + Install32TextBox.Text + OBSToolsLibs.Common.TEXT("\\obstools") + OBSToolsLibs.Common.TEXT("作为OBS路径?"));
                            questionDialog.OKButton.Content = OBSToolsLibs.Common.TEXT("确定使用");
                            questionDialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("重新选择");
                            questionDialog.ShowDialog();
                            if (questionDialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.Cancel)
                            {
                                return;
                            }

                            Install32TextBox.Text += OBSToolsLibs.Common.TEXT("obstools");
                            try
                            {
                                DirectoryInfo directoryInfo = new DirectoryInfo(Install32TextBox.Text.Trim());
                                if (!directoryInfo.Exists)
                                {
                                    directoryInfo.Create();
                                }
                            }
                            catch (Exception)
                            {
                                SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("32位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                                dialog.Show();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Lengths 0 and 1 are rejected here. A two- or three-character value that
                        // is not a drive root skips this block and is checked by isValidPath
                        // further down.
                        SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("32位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                        dialog.Show();
                        return;
                    }
                }

                // The 64-bit box goes through the same root-drive handling only on a 64-bit
                // system; it gets \obstools64 after D: and obstools after D:\.
                if (isx64)
                {
                    if (Install64TextBox.Text.Length <= 3)
                    {
                        if (Install64TextBox.Text.Length == 2)
                        {
                            if (Install64TextBox.Text[1] == ':')
                            {
                                SelfBLL.DialogQuestion questionDialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("路径选择"), OBSToolsLibs.Common.TEXT("不能使用根目录作为OBS路径, 是否使用") + Install64TextBox.Text + OBSToolsLibs.Common.TEXT("\\obstools") + OBSToolsLibs.Common.TEXT("作为OBS路径?"));
                                questionDialog.OKButton.Content = OBSToolsLibs.Common.TEXT("确定使用");
                                questionDialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("重新选择");
                                questionDialog.ShowDialog();
                                if (questionDialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.Cancel)
                                {
                                    return;
                                }

                                Install64TextBox.Text += OBSToolsLibs.Common.TEXT("\\obstools64");
                                try
                                {
                                    DirectoryInfo directoryInfo = new DirectoryInfo(Install64TextBox.Text.Trim());
                                    if (!directoryInfo.Exists)
                                    {
                                        directoryInfo.Create();
                                    }
                                }
                                catch (Exception)
                                {
                                    SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("64位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                                    dialog.Show();
                                    return;
                                }
                            }
                        }
                        else if (Install64TextBox.Text.Length == 3)
                        {
                            if (Install64TextBox.Text[1] == ':' && Install64TextBox.Text[2] == '\\')
                            {

                                SelfBLL.DialogQuestion questionDialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("路径选择"), OBSToolsLibs.Common.TEXT("不能使用根目录作为OBS路径, 是否使用") + Install64TextBox.Text + OBSToolsLibs.Common.TEXT("\\obstools") + OBSToolsLibs.Common.TEXT("作为OBS路径?"));
                                questionDialog.OKButton.Content = OBSToolsLibs.Common.TEXT("确定使用");
                                questionDialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("重新选择");
                                questionDialog.ShowDialog();
                                if (questionDialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.Cancel)
                                {
                                    return;
                                }

                                Install64TextBox.Text += OBSToolsLibs.Common.TEXT("obstools");
                                try
                                {
                                    DirectoryInfo directoryInfo = new DirectoryInfo(Install64TextBox.Text.Trim());
                                    if (!directoryInfo.Exists)
                                    {
                                        directoryInfo.Create();
                                    }
                                }
                                catch (Exception)
                                {
                                    SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("64位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                                    dialog.Show();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("64位OBS路径选择", "路径错误, 请选择正确的路径且不要使用根目录作为OBS路径, 请修改后重试");
                            dialog.Show();
                            return;
                        }
                    }

                    // Equal trimmed paths are rejected so the two builds never install into the
                    // same folder. The check runs only on a 64-bit system, where both boxes are in
                    // use.
                    if (Install32TextBox.Text.Trim().Equals(Install64TextBox.Text.Trim()))
                    {
                        SelfBLL.DialogTip dialog = new SelfBLL.DialogTip("路径选择", "路径错误, 32位路径和64位路径不允许相同, 请重试");
                        dialog.Show();
                        return;
                    }
                }
                #endregion
                // Cleared here so an error flagged by an earlier run does not block the success
                // window of this run.
                isInstallError = false;
                // The checkbox and path values are copied into locals now, because the download
                // worker reads them from another thread, where the controls cannot be accessed.
                bool isInstall32 = IsInstall32CheckBox.IsChecked.Value;
                bool isInstall64 = IsInstall64CheckBox.IsChecked.Value;
                string installPath32 = Install32TextBox.Text.Trim();
                string installPath64 = Install64TextBox.Text.Trim();
                // The path boxes are locked from here on. The final handler makes them editable
                // again.
                Install32TextBox.IsReadOnly = true;
                Install64TextBox.IsReadOnly = true;
                // Fails only when neither build has both a tick and a non-empty path. For example,
                // 32-bit ticked with an empty path and 64-bit unticked gives true on both sides,
                // so the start stops.
                if ((isInstall32 == false || string.IsNullOrEmpty(installPath32)) && (isInstall64 == false || string.IsNullOrEmpty(installPath64)))
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            SelfBLL.DialogError dialog = new SelfBLL.DialogError(601, OBSToolsLibs.Common.TEXT("请选择OBS安装位置"));
                            dialog.OKButton.Visibility = Visibility.Collapsed;
                            dialog.Show();
                        }));
                    return;
                }
                if (isInstall32)
                {

                    // isValidPath needs at least three characters starting with a drive letter, a
                    // colon and a backslash, so relative paths are refused before any folder is
                    // created.
                    if (!isValidPath(installPath32))
                    {
                        SelfBLL.DialogTip dialog = new SelfBLL.DialogTip(OBSToolsLibs.Common.TEXT("安装位置"), OBSToolsLibs.Common.TEXT("输入的32位OBS安装位置不是一个合法的路径, 请重试"));
                        dialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("关闭");
                        dialog.OKButton.Visibility = System.Windows.Visibility.Collapsed;
                        dialog.ShowDialog();

                        return;
                    }

                    // The install folder is created now, so the OBS worker and the final OBS.exe
                    // check refer to a folder that exists.
                    if (!Directory.Exists(installPath32))
                    {
                        Directory.CreateDirectory(installPath32);
                    }
                }
                if (isInstall64)
                {

                    if (!isValidPath(installPath64))
                    {
                        SelfBLL.DialogTip dialog = new SelfBLL.DialogTip(OBSToolsLibs.Common.TEXT("安装位置"), OBSToolsLibs.Common.TEXT("输入的64位OBS安装位置不是一个合法的路径, 请重试"));
                        dialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("关闭");
                        dialog.OKButton.Visibility = System.Windows.Visibility.Collapsed;
                        dialog.ShowDialog();

                        return;
                    }

                    if (!Directory.Exists(installPath64))
                    {
                        Directory.CreateDirectory(installPath64);
                    }
                }

                // The four item choices are stored in fields, because the download, repair and OBS
                // stages all read them later instead of reading the checkboxes.
                installDirectX = DirectXCheckBox.IsChecked.Value;
                installVC = VCCheckBox.IsChecked.Value;
                installDotnet = DotnetCheckBox.IsChecked.Value;
                installOBS = OBSCheckBox.IsChecked.Value;

                // With nothing ticked there is nothing to run, so the start stops and an error
                // dialog is posted.
                if (installDirectX == false && installVC == false && installDotnet == false && installOBS == false)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            SelfBLL.DialogError dialog = new SelfBLL.DialogError(601, OBSToolsLibs.Common.TEXT("请至少选择一个安装/修复项"));
                            dialog.OKButton.Visibility = Visibility.Collapsed;
                            dialog.Show();
                        }));
                    return;
                }

                // Items that were not ticked are greyed and marked as skipped, and ticked items
                // are marked as waiting. The VC, .NET and OBS labels use repair or install wording
                // according to isFixed.
                if (!installDirectX)
                {
                    DirectXCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                    DirectXCheckBox.FontWeight = FontWeights.Normal;
                    DirectXCheckBox.Content = OBSToolsLibs.Common.TEXT("已忽略修复DirectX环境");
                }
                else
                {
                    DirectXCheckBox.Content = OBSToolsLibs.Common.TEXT("等待修复DirectX环境");
                }

                if (!installVC)
                {
                    VCCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                    VCCheckBox.FontWeight = FontWeights.Normal;
                    VCCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已忽略修复VC2013环境") : OBSToolsLibs.Common.TEXT("已忽略安装VC2013环境");
                }
                else
                {
                    VCCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("等待修复VC2013环境") : OBSToolsLibs.Common.TEXT("等待安装VC2013环境");
                }

                if (!installDotnet)
                {
                    DotnetCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                    DotnetCheckBox.FontWeight = FontWeights.Normal;
                    DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已忽略修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("已忽略安装NET Framework4.0");
                }
                else
                {
                    DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("等待修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("等待安装NET Framework4.0");
                }

                if (!installOBS)
                {
                    OBSCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                    OBSCheckBox.FontWeight = FontWeights.Normal;
                    OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已忽略修复OBS主程序") : OBSToolsLibs.Common.TEXT("已忽略安装OBS主程序");
                }
                else
                {
                    OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("等待修复OBS主程序") : OBSToolsLibs.Common.TEXT("等待安装OBS主程序");
                }

                // The button is disabled here and stays disabled until the OBS stage's completion
                // handler enables it again.
                StartButton.Content = OBSToolsLibs.Common.TEXT("正在下载");
                StartButton.IsEnabled = false;

                // The downloads run one after another on a worker thread. Each package is fetched
                // only if it is missing or fails its hash check, so files already in the data
                // folder are reused.
                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
                    delegate(object o, System.ComponentModel.DoWorkEventArgs workArgs)
                    {
                        // If neither the .exe nor the .zip exists, the tool is downloaded under
                        // the .exe name. An existing .exe or .zip whose MD5 differs from its
                        // expected constant is removed and fetched again under the same name, and
                        // a file that matches is kept.
                        if (installDirectX)
                        {
                            if (!File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe")) && !File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip")))
                            {
                                DownloadDirectXRepair(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe"));
                            }
                            else if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe")) && GetMD5HashFromFile(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe")) != OBSToolsLibs.Common.TEXT("1BC0A04646B52588E205894F98E978C2"))
                            {
                                try
                                {
                                    // If the file cannot be deleted, it is renamed with a time
                                    // stamp and .old appended, freeing the name for the new
                                    // download.
                                    File.Delete(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe"));
                                }
                                catch (Exception)
                                {
                                    // If the rename also throws, the exception ends the download
                                    // worker early, and its completion handler still runs.
                                    File.Move(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe"), basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe") + OBSToolsLibs.Common.GetTimeStamp() + OBSToolsLibs.Common.TEXT(".old"));
                                }
                                DownloadDirectXRepair(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe"));
                            }
                            else if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip")) && GetMD5HashFromFile(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip")) != OBSToolsLibs.Common.TEXT("EDC1D2E41C71D7663EE4913A3C3CB532"))
                            {
                                try
                                {
                                    File.Delete(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip"));
                                }
                                catch (Exception)
                                {
                                    // Same delete-or-rename step for the .zip form of the tool
                                    // before it is downloaded again.
                                    File.Move(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip"), basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip") + OBSToolsLibs.Common.GetTimeStamp() + OBSToolsLibs.Common.TEXT(".old"));
                                }
                                DownloadDirectXRepair(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip"));
                            }
                        }

                        // The VC packages are checked only for existence, with no hash check. The
                        // x86 package is always fetched, and the x64 one only on a 64-bit system,
                        // because the repair stage runs it only there.
                        if (installVC)
                        {
                            if (!File.Exists(basePath + OBSToolsLibs.Common.TEXT("vcredist_x86.exe")))
                            {
                                DownloadVc2013x86(basePath + OBSToolsLibs.Common.TEXT("vcredist_x86.exe"));
                            }
                            if (isx64)
                            {
                                if (!File.Exists(basePath + OBSToolsLibs.Common.TEXT("vcredist_x64.exe")))
                                {
                                    DownloadVc2013x64(basePath + OBSToolsLibs.Common.TEXT("vcredist_x64.exe"));
                                }
                            }
                        }
                        // The .NET package is downloaded if missing, or removed and fetched again
                        // if its MD5 differs from the expected constant.
                        if (installDotnet)
                        {
                            if (!File.Exists(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe")))
                            {
                                DownloadDotnet(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe"));
                            }
                            else if (GetMD5HashFromFile(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe")) != OBSToolsLibs.Common.TEXT("CEC79331DEDBD9C71FCC558FDA850633"))
                            {
                                try
                                {
                                    File.Delete(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe"));
                                }
                                catch (Exception)
                                {
                                    File.Move(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe"), basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe") + OBSToolsLibs.Common.GetTimeStamp() + OBSToolsLibs.Common.TEXT(".old"));
                                }
                                DownloadDotnet(basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe"));
                            }
                        }
                        // The 32-bit package is downloaded only if neither 32bit.zip nor 32bit.exe
                        // exists. DownloadOBSx86 may save it as .exe instead of .zip, and the OBS
                        // worker handles whichever form is found.
                        if (installOBS && isInstall32 && !File.Exists(basePath + OBSToolsLibs.Common.TEXT("32bit.zip")) && !File.Exists(basePath + OBSToolsLibs.Common.TEXT("32bit.exe")))
                        {
                            DownloadOBSx86(basePath + OBSToolsLibs.Common.TEXT("32bit.zip"));
                        }
                        // Same rule for the 64-bit package, which is also gated on isx64.
                        if (installOBS && isx64 && isInstall64 && !File.Exists(basePath + OBSToolsLibs.Common.TEXT("64bit.zip")) && !File.Exists(basePath + OBSToolsLibs.Common.TEXT("64bit.exe")))
                        {
                            DownloadOBSx64(basePath + OBSToolsLibs.Common.TEXT("64bit.zip"));
                        }
                    }
                 );
                // This handler runs on the UI thread, because the worker was started from it, so
                // it can update controls directly.
                bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                   delegate(object o, System.ComponentModel.RunWorkerCompletedEventArgs completedArgs)
                   {
                       FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在检查文件安全性：");

                       if (!checkSafe())
                       {
                           SelfBLL.DialogQuestion dialog = new SelfBLL.DialogQuestion(OBSToolsLibs.Common.TEXT("仍然继续"), OBSToolsLibs.Common.TEXT("建议检查系统安全，如安装杀毒软件进行杀毒，您仍然打算继续安装吗?"));
                           dialog.ShowDialog();
                           if (dialog.returnValue == SelfBLL.DialogQuestion.DialogReturn.Cancel)
                           {
                               return;
                           }
                       }
                       // Cleared here before the chain starts. The OBS stage's completion handler
                       // sets it again, and earlier stages quit when it is set.
                       isStopBackgroundWorker = false;
                       // The paths are taken from the text boxes once the downloads finish, so any
                       // change the validation above made to the boxes is included.
                       Install32Path = Install32TextBox.Text;
                       Install64Path = Install64TextBox.Text;

                       StartButton.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复") : OBSToolsLibs.Common.TEXT("正在安装");
                       StartButton.IsEnabled = false;
                       FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("安全性检查通过，开始修复...") : OBSToolsLibs.Common.TEXT("安全性检查通过，开始安装...");

                       needInstallObs = OBSCheckBox.IsChecked.Value;

                       // Both builds ticked: empty paths get their defaults, bothSelect is set and
                       // type becomes 3. The repair stage's completion handler then starts the OBS
                       // worker once with argument 3.
                       if (IsInstall64CheckBox.IsChecked.Value && IsInstall32CheckBox.IsChecked.Value)
                       {
                           string tempString = "";
                           if (string.IsNullOrEmpty(Install64Path))
                           {
                               tempString = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                               Install64TextBox.Text = tempString;
                           }
                           if (string.IsNullOrEmpty(Install32Path))
                           {
                               if (isx64)
                               {
                                   tempString = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES(X86)")), OBSToolsLibs.Common.TEXT("OBS"));
                               }
                               else
                               {
                                   tempString = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                               }
                               Install32TextBox.Text = tempString;
                           }
                           Install32Path = Install32TextBox.Text.Trim();
                           Install64Path = Install64TextBox.Text.Trim();
                           bothSelect = true;
                           type = 3;
                       }
                       else
                       {
                           // Only one build ticked: type becomes 2 for 64-bit or 1 for 32-bit, and
                           // bothSelect is cleared. The OBS worker is started once, with the
                           // number of the ticked build.
                           if (IsInstall64CheckBox.IsChecked.Value)
                           {
                               if (string.IsNullOrEmpty(Install64Path))
                               {
                                   string tempString = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                                   Install64TextBox.Text = tempString;
                               }
                               Install64Path = Install64TextBox.Text.Trim();
                               type = 2;
                           }

                           // The default is computed in every case but written into the box only
                           // when Install32Path is empty. It uses PROGRAMFILES(X86) on a 64-bit
                           // system and the ProgramFiles special folder otherwise.
                           if (IsInstall32CheckBox.IsChecked.Value)
                           {
                               string tempString = "";
                               if (isx64)
                               {
                                   tempString = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES(X86)")), OBSToolsLibs.Common.TEXT("OBS"));
                               }
                               else
                               {
                                   tempString = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                               }
                               if (string.IsNullOrEmpty(Install32Path))
                               {
                                   Install32TextBox.Text = tempString;
                               }
                               Install32Path = Install32TextBox.Text.Trim();
                               type = 1;
                           }
                           bothSelect = false;
                       }

                       DirectXProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                       StartButton.IsEnabled = false;
                       // With DirectX chosen, the unzip worker unpacks the tool and its completion
                       // starts the repair worker. Without it, the unzip completion handler is
                       // called directly with null arguments to start the repair worker at once.
                       if (installDirectX)
                       {
                           DirectXCheckBox.FontWeight = FontWeights.Bold;
                           DirectXCheckBox.Content = OBSToolsLibs.Common.TEXT("正在修复DirectX环境");
                           unzipBackgroundWorker.RunWorkerAsync();
                       }
                       else
                       {
                           unzipBackgroundWorker_RunWorkerCompleted(null, null);

                           // When DirectX is skipped, the repair worker never reports code 2, so
                           // the first remaining chosen item is highlighted here instead.
                           if (installVC)
                           {
                               VCCheckBox.FontWeight = FontWeights.Bold;
                               VCCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复VC2013环境") : OBSToolsLibs.Common.TEXT("正在安装VC2013环境");
                           }
                           else if (installDotnet)
                           {
                               DotnetCheckBox.FontWeight = FontWeights.Bold;
                               DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("正在安装NET Framework4.0");
                           }
                           else if (installOBS)
                           {
                               OBSCheckBox.FontWeight = FontWeights.Bold;
                               OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复OBS主程序") : OBSToolsLibs.Common.TEXT("正在安装OBS主程序");
                           }
                       }
                   }
                );
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // Exceptions from the synchronous part of the click are shown with the message and
                // stack trace. Download failures are reported by the download methods themselves.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(603, OBSToolsLibs.Common.TEXT("点击安装/修复按钮后出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
            }
        }

        /// <summary>
        /// 下载NET4.0
        /// </summary>
        /// <returns></returns>
        public bool DownloadDotnet(string filename)
        {
            // Runs on the download worker. It asks the server for a download address with a time
            // stamp appended and uses a fixed address if the answer is empty. The file is then
            // streamed to filename in 1 KB blocks while the progress text is updated, and the
            // method returns true only after the loop finishes.
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                string fileAddress = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=0079cb8b7e61e2269f1ccc8d2ba3f953&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddress))
                {
                    url = new Uri("http://download.quavodex.example/download/downloadsoft.php?a=25bbdcd06c32d477f7fa1c3e4a91b032&t=" + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddress);
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                // Status text changes are posted through the dispatcher because this method runs
                // on a worker thread.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载Net Framework 4.0...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                // ContentLength is the size the server announces. It is the divisor of the
                // progress percentage below.
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                // FileMode.Create overwrites any existing file of this name, and the data is
                // written straight to the final name.
                fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                // Each block is written before the next one is read, and the loop ends when Read
                // returns 0 at the end of the stream.
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    // The percentage is computed just above as bytes received over total size,
                    // scaled to 0–100 and truncated to an integer. For example, 512000 of 1024000
                    // bytes gives (int)(0.5 × 100) + 0 = 50. At 100 or more, the done text
                    // replaces the percentage.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载Net Framework 4.0...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the error dialog is posted, the response and file stream are closed
                // if they were opened, and false is returned. A partly written file stays under
                // the final name.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT(".Net4.0文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="filename">文件位置</param>
        public bool DownloadDirectXRepair(string filename)
        {
            // Same download loop as DownloadDotnet, for the DirectX repair tool. It writes
            // straight to filename, which the caller passes with either the .exe or the .zip name.
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                // A different request key from the .NET download picks this package. When the
                // answer is empty, the same fixed address as for .NET is used.
                string fileAddress = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=349fdc592c7a46885322e24fd1aef612&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddress))
                {
                    url = new Uri("http://download.quavodex.example/download/downloadsoft.php?a=25bbdcd06c32d477f7fa1c3e4a91b032&t=" + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddress);
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载DirectX环境修复工具...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载DirectX环境修复工具...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT("DirectX修复工具文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the x86 VC2013 package with the same loop as DownloadDotnet, writing to
        /// filename plus .tmp and moving it to filename only after the last block. Returns false
        /// after showing an error dialog on any exception.
        /// </summary>
        public bool DownloadVc2013x86(string filename)
        {
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                string fileAddress = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=321e0b61d8d98e4d7170499d97bc1b73&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddress))
                {
                    url = new Uri("http://download.quavodex.example/download/downloadsoft.php?a=fcd04e26e900e94b9ed6dd604fed2b64&t=" + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddress);
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载32位VC2013环境...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                // The download goes to a .tmp file that takes the real name only once it is
                // complete, so a download that breaks off is never taken for the package.
                fileStream = new System.IO.FileStream(filename + OBSToolsLibs.Common.TEXT(".tmp"), System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载32位VC2013环境...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                // File.Move throws if filename already exists. The caller calls this only when
                // vcredist_x86.exe is missing, and a stale .tmp from an earlier break is
                // overwritten by FileMode.Create.
                File.Move(filename + OBSToolsLibs.Common.TEXT(".tmp"), filename);
                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     new System.Threading.ThreadStart(() =>
                     {
                         SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT("32位VC2013安装文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                         dialog.Show();
                     }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Same as DownloadVc2013x86 for the x64 package, using its own request key and fixed
        /// address.
        /// </summary>
        public bool DownloadVc2013x64(string filename)
        {
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                string fileAddress = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=abb8bd4ecaf31f0b0ea130b1a2f69029&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddress))
                {
                    url = new Uri("http://download.quavodex.example/download/downloadsoft.php?a=7cd86ecb09aa48c6e620b340f6a74592&t=" + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddress);
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载64位VC2013环境...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                // The download goes to a .tmp file that takes the real name only once it is
                // complete, so a download that breaks off is never taken for the package.
                fileStream = new System.IO.FileStream(filename + OBSToolsLibs.Common.TEXT(".tmp"), System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载64位VC2013环境...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                // Renamed only after the loop completes; an exception before this point leaves
                // just the .tmp file behind.
                File.Move(filename + OBSToolsLibs.Common.TEXT(".tmp"), filename);

                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT("64位VC2013安装文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the 32-bit program package through the .tmp-then-move pattern. The file
        /// extension depends on where the address came from, and it decides how the OBS worker
        /// later installs the package.
        /// </summary>
        public bool DownloadOBSx86(string filename)
        {
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                string fileAddressOBS = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=1c2f1f242be6065a398827e98ecd03d3&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddressOBS))
                {
                    // If the server gives no address, the fixed address is used and the file keeps
                    // the .zip name the caller passed, so the OBS worker extracts it with UnZip.
                    url = new Uri(OBSToolsLibs.Common.TEXT("http://download.quavodex.example/download/downloadsoft.php?a=95b09698fda1f64af16708ffb859eab9&t=") + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddressOBS);
                    // If the server gives an address, the name changes from 32bit.zip to
                    // 32bit.exe, and the OBS worker then runs the file as an installer.
                    filename = filename.Replace(OBSToolsLibs.Common.TEXT(".zip"), OBSToolsLibs.Common.TEXT(".exe"));
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载32位OBS...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                // The download goes to a .tmp file that takes the real name only once it is
                // complete, so a download that breaks off is never taken for the package.
                fileStream = new System.IO.FileStream(filename + OBSToolsLibs.Common.TEXT(".tmp"), System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载32位OBS...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                // The caller has checked that neither 32bit.zip nor 32bit.exe exists, so the move
                // does not run into an existing file.
                File.Move(filename + OBSToolsLibs.Common.TEXT(".tmp"), filename);
                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT("32位OBS文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Same as DownloadOBSx86 for the 64-bit package. The .zip-to-.exe rename happens only when
        /// the server supplies an address.
        /// </summary>
        public bool DownloadOBSx64(string filename)
        {
            float percent = 0;
            System.Net.HttpWebResponse httpWebResponse = null;
            System.IO.Stream fileStream = null;
            try
            {
                string fileAddressOBS = OBSToolsLibs.Common.HttpGetConnectToServer("http://download.quavodex.example/download/downloadsoft.php?a=cee32a9d33c356e8074247f817690fca&t=" + OBSToolsLibs.Common.GetTimeStamp());
                Uri url;
                if (string.IsNullOrEmpty(fileAddressOBS))
                {
                    url = new Uri(OBSToolsLibs.Common.TEXT("http://download.quavodex.example/download/downloadsoft.php?a=d39934ce111a864abf40391f3da9cdf5&t=") + OBSToolsLibs.Common.GetTimeStamp());
                }
                else
                {
                    url = new Uri(fileAddressOBS);
                    filename = filename.Replace(OBSToolsLibs.Common.TEXT(".zip"), OBSToolsLibs.Common.TEXT(".exe"));
                }
                int maxProgress = 100;
                int minProgress = 0;  //下载将从第多少个字节开始 

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载64位OBS...(0%)");
                    }));
                httpWebResponse = (System.Net.HttpWebResponse)System.Net.WebRequest.Create(url).GetResponse();
                long totalSize = httpWebResponse.ContentLength;

                System.IO.Stream responseStream = httpWebResponse.GetResponseStream();
                // The download goes to a .tmp file that takes the real name only once it is
                // complete, so a download that breaks off is never taken for the package.
                fileStream = new System.IO.FileStream(filename + OBSToolsLibs.Common.TEXT(".tmp"), System.IO.FileMode.Create);

                long instantSize = 0;
                byte[] buffer = new byte[1024];
                int readSize = responseStream.Read(buffer, 0, buffer.Length); //从网上读取数据大小 
                while (readSize > 0)
                {
                    instantSize = readSize + instantSize;
                    System.Windows.Forms.Application.DoEvents();//转让控制权
                    fileStream.Write(buffer, 0, readSize); //输出文件写入 
                    readSize = responseStream.Read(buffer, 0, buffer.Length);//再从网上读取数据大小 

                    //计算进度 
                    percent = (int)(((float)instantSize / (float)totalSize) * (maxProgress - minProgress)) + minProgress;

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("正在下载64位OBS...(") + percent.ToString() + OBSToolsLibs.Common.TEXT("%)");
                            if (percent >= 100)
                            {
                                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("下载完成, 开始修复...") : OBSToolsLibs.Common.TEXT("下载完成, 开始安装...");
                            }
                        }));
                }
                fileStream.Close();
                responseStream.Close();
                File.Move(filename + OBSToolsLibs.Common.TEXT(".tmp"), filename);
                return true;
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(() =>
                    {
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(102, OBSToolsLibs.Common.TEXT("64位OBS文件下载出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                        dialog.Show();
                    }));
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return false;
        }

        #region 解压过程

        /// <summary>
        /// 解压DirectX文件过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void unzipBackgroundWorker_Dowork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. It unpacks the DirectX repair tool into basePath\temp from
            // the .exe form if present, otherwise from the .zip form. In every case its completion
            // handler then starts the repair worker.
            try
            {
                // Quitting early still raises RunWorkerCompleted, so the repair worker starts
                // anyway and checks the same flag itself.
                if (isStopBackgroundWorker)
                {
                    return;
                }
                string path = basePath + OBSToolsLibs.Common.TEXT("temp");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                //DirectX运行环境修复的解压命令
                if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe")))
                {
                    string filename = basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.exe");

                    // The archive is given -y and an -o switch naming the temp folder. For
                    // example, C:\Tool\data\temp gives -y -o"C:\Tool\data\temp", with quotes so
                    // spaces in the path survive.
                    string arg = string.Format(OBSToolsLibs.Common.TEXT("-y -o\"{0}\""), path);
                    System.Diagnostics.Process p = new System.Diagnostics.Process()
                    {
                        StartInfo =
                        {
                            FileName = filename,
                            Arguments = arg,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };
                    // The worker waits for the extraction to exit, so the repair stage starts only
                    // after the files are in place.
                    p.Start();
                    p.WaitForExit();
                    // Creates the HKCU key if it is missing and writes the string value "0" under
                    // jyb. Any registry failure is ignored and does not stop the install.
                    try
                    {
                        //写注册表
                        Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                        Microsoft.Win32.RegistryKey optionKey = hkcu.CreateSubKey(OBSToolsLibs.Common.TEXT("Software\\VB and VBA Program Settings\\DirectX repair\\Option"));
                        optionKey.SetValue(OBSToolsLibs.Common.TEXT("jyb"), 0, Microsoft.Win32.RegistryValueKind.String);
                        optionKey.Close();
                        hkcu.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip")))
                {
                    // A failed extraction only sets isInstallError. The registry step and the
                    // repair stage still run, and the final result then shows failure.
                    if (!UnZip(basePath + OBSToolsLibs.Common.TEXT("DirectX_Repair-V3_3.zip"), path))
                    {
                        isInstallError = true;
                    }
                    try
                    {
                        //写注册表
                        Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                        Microsoft.Win32.RegistryKey optionKey = hkcu.CreateSubKey(OBSToolsLibs.Common.TEXT("Software\\VB and VBA Program Settings\\DirectX repair\\Option"));
                        optionKey.SetValue(OBSToolsLibs.Common.TEXT("jyb"), 0, Microsoft.Win32.RegistryValueKind.String);
                        optionKey.Close();
                        hkcu.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is shown as an error dialog and flagged. The repair stage
                // still starts from the completion handler.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            SelfBLL.DialogError dialog = new SelfBLL.DialogError(604, OBSToolsLibs.Common.TEXT("解压DirectX文件出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                            dialog.Show();
                        }));
                isInstallError = true;
            }
        }

        /// <summary>
        /// 执行带参数的命令
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private string UnzipCmd(string filename, string arg)
        {
            // Runs filename with arg in a hidden window with its input, output and error
            // redirected. It returns what the process wrote to standard output, read after the
            // process has exited.
            System.Diagnostics.Process p = new System.Diagnostics.Process()
            {
                StartInfo =
                {
                    FileName = filename,
                    Arguments = arg,
                    UseShellExecute = false,
                    RedirectStandardInput = true,    //重定向输入
                    RedirectStandardOutput = true,   //重定向输出
                    RedirectStandardError = true,    //重定向输出错误
                    CreateNoWindow = true            //设置不显示窗口
                }
            };

            p.Start();
            p.WaitForExit();
            return p.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// 解压文件过程完成，开始执行修复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void unzipBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Ignores its arguments because StartButton_Click also calls it directly with nulls
            // when DirectX is skipped. Both paths end by starting the repair worker.
            repairBackgroundWorker.RunWorkerAsync();
        }
        #region 后台1

        /// <summary>
        /// 后台运行1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void repairBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs the chosen DirectX, VC and .NET stages in that order on a worker thread, each
            // in its own try block, so a failure in one stage is reported and the next stage still
            // runs. A set isStopBackgroundWorker returns at the start of a chosen stage and skips
            // the rest.
            try
            {
                //DirectX运行环境修复
                try
                {
                    if (installDirectX)
                    {
                        #region

                        if (isStopBackgroundWorker)
                        {
                            return;
                        }
                        // The repair tool is expected in the DirectX Repair V3.3 folder that the
                        // unzip stage extracted into temp.
                        string path = basePath + OBSToolsLibs.Common.TEXT("temp");
                        // When isDebug is set, the external tools are not run, but the progress
                        // codes are still reported so the labels advance.
                        if (!isDebug)
                        {
                            try
                            {
                                // Settings.ini is created if missing and set to the Simple form
                                // style before the tool runs. It is rewritten with Normal after
                                // the tool exits. A failure here is only logged.
                                if (!File.Exists(path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\Settings.ini")))
                                {
                                    File.Create(path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\Settings.ini")).Close();
                                }
                                if (File.Exists(path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\Settings.ini")))
                                {
                                    File.WriteAllText(path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\Settings.ini"), OBSToolsLibs.Common.TEXT("[DirectX Repair]\r\nLanguage=Chinese\r\nFormStyle=Simple"));
                                }
                            }
                            catch (Exception ex)
                            {
                                CalabashTools.Log.Write(ex);
                            }

                            // DirectX_Repair_win8.exe is used unless the runtime's
                            // Environment.Version.Major is below 4, in which case DirectX
                            // Repair.exe is run instead.
                            string name = OBSToolsLibs.Common.TEXT("DirectX_Repair_win8.exe");
                            if (Environment.Version.Major < 4)
                            {
                                name = OBSToolsLibs.Common.TEXT("DirectX Repair.exe");
                            }

                            System.Diagnostics.Process directXProcess = new System.Diagnostics.Process();
                            directXProcess.StartInfo.FileName = path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\") + name;
                            directXProcess.Start();
                            // The worker blocks until the repair tool exits, so the VC stage does
                            // not start while it is running.
                            directXProcess.WaitForExit();

                            File.WriteAllText(path + OBSToolsLibs.Common.TEXT("\\DirectX Repair V3.3\\Settings.ini"), OBSToolsLibs.Common.TEXT("[DirectX Repair]\r\nLanguage=Chinese\r\nFormStyle=Normal"));
                        }
                        // Code 1 with 100 fills the DirectX progress bar. Code 2 then marks
                        // DirectX done and highlights the next chosen item (see
                        // repairBackgroundWorker_ProgressChanged).
                        repairBackgroundWorker.ReportProgress(100, 1);

                        repairBackgroundWorker.ReportProgress(1, 2);



                        // The extracted tool is removed once the repair is done. Each file is
                        // deleted individually, ignoring failures, then the tree is deleted. init
                        // does the same at startup for anything left over.
                        if (Directory.Exists(basePath + OBSToolsLibs.Common.TEXT("temp")))
                        {
                            try
                            {
                                //循环删除此文件夹下的所有文件和子文件夹
                                foreach (FileInfo file in new DirectoryInfo(basePath + OBSToolsLibs.Common.TEXT("temp")).GetFiles())
                                {
                                    //删除文件
                                    try
                                    {
                                        file.Delete();
                                    }
                                    catch
                                    {
                                    }
                                }
                                Directory.Delete(basePath + OBSToolsLibs.Common.TEXT("temp"), true);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // isInstallError is set inside the posted lambda, so it changes on the UI
                    // thread when the dialog is shown, not at once on this worker.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                SelfBLL.DialogError dialog = new SelfBLL.DialogError(605, OBSToolsLibs.Common.TEXT("DirectX修复执行出错, 建议下载离线版星光推流助手, 下载地址: https://pan.baidu.com/s/0000000000") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                                dialog.Show();
                                isInstallError = true;
                            }));
                }


                //VC2013修复
                try
                {
                    if (installVC)
                    {
                        if (isStopBackgroundWorker)
                        {
                            return;
                        }
                        if (!isDebug)
                        {
                            // The x86 package is always run; the x64 package is run as well on a
                            // 64-bit system. Both get /repair /passive /norestart and are waited
                            // on in turn.
                            System.Diagnostics.Process vcx86Process = new System.Diagnostics.Process()
                            {
                                StartInfo =
                                {
                                    FileName = basePath + OBSToolsLibs.Common.TEXT("vcredist_x86.exe"),
                                    Arguments = " /repair /passive /norestart"
                                }
                            };

                            vcx86Process.Start();
                            vcx86Process.WaitForExit();
                            if (isx64)
                            {
                                System.Diagnostics.Process vcx64Process = new System.Diagnostics.Process()
                                {
                                    StartInfo =
                                    {
                                        FileName = basePath + OBSToolsLibs.Common.TEXT("vcredist_x64.exe"),
                                        Arguments = " /repair /passive /norestart"
                                    }
                                };

                                vcx64Process.Start();
                                vcx64Process.WaitForExit();
                            }
                        }
                        // Code 3 marks VC done and highlights .NET or OBS, whichever comes first
                        // among the chosen items.
                        repairBackgroundWorker.ReportProgress(1, 3);
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                SelfBLL.DialogError dialog = new SelfBLL.DialogError(605, OBSToolsLibs.Common.TEXT("VC2013执行出错, 建议下载离线版星光推流助手, 下载地址: https://pan.baidu.com/s/0000000000") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                                dialog.Show();
                                isInstallError = true;
                            }));
                }

                //.Net修复
                try
                {
                    if (installDotnet)
                    {
                        if (isStopBackgroundWorker)
                        {
                            return;
                        }
                        if (!isDebug)
                        {
                            System.Diagnostics.Process dotnetProcess = new System.Diagnostics.Process()
                            {
                                StartInfo =
                                {
                                    FileName = basePath + OBSToolsLibs.Common.TEXT("dotNetFx40_Full_x86_x64_SC.exe"),
                                    Arguments = " /repair /passive /norestart"
                                }
                            };
                            // The .NET package is run with the same /repair /passive /norestart
                            // arguments and waited on.
                            dotnetProcess.Start();
                            dotnetProcess.WaitForExit();
                        }
                        // Code 4 marks .NET done and highlights the OBS item if it was chosen.
                        repairBackgroundWorker.ReportProgress(1, 4);
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                SelfBLL.DialogError dialog = new SelfBLL.DialogError(605, OBSToolsLibs.Common.TEXT(".Net执行出错, 建议下载离线版星光推流助手, 下载地址: https://pan.baidu.com/s/0000000000") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                                dialog.Show();
                                isInstallError = true;
                            }));
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the three stage blocks. Like them, it posts a dialog
                // that also sets isInstallError on the UI thread.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Threading.ThreadStart(() =>
                        {
                            SelfBLL.DialogError dialog = new SelfBLL.DialogError(605, OBSToolsLibs.Common.TEXT("background1执行出错, 建议下载离线版星光推流助手, 下载地址: https://pan.baidu.com/s/0000000000") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                            dialog.Show();
                            isInstallError = true;
                        }));
            }
        }
        #endregion

        #region 报告处理
        /// <summary>
        /// 后台1报告处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void repairBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Once a run has been stopped or finished, late reports are
            // ignored.
            if (isStopBackgroundWorker)
            {
                return;
            }
            // UserState carries the code passed to ReportProgress, and this local type hides the
            // static field of the same name. 1 sets the DirectX bar value, 2 marks DirectX done, 3
            // marks VC done, and 4 marks .NET done.
            int type = (int)e.UserState;
            if (type == 1)
            {
                DirectXProgressBar.Value = e.ProgressPercentage;
            }
            else if (type == 2)
            {
                // After DirectX, the highlight moves to the first chosen item in the order VC,
                // .NET, OBS, matching the order the repair worker runs them in.
                if (installVC)
                {
                    VCCheckBox.FontWeight = FontWeights.Bold;
                    VCCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复VC2013环境") : OBSToolsLibs.Common.TEXT("正在安装VC2013环境");
                }
                else if (installDotnet)
                {
                    DotnetCheckBox.FontWeight = FontWeights.Bold;
                    DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("正在安装NET Framework4.0");
                }
                else if (installOBS)
                {
                    OBSCheckBox.FontWeight = FontWeights.Bold;
                    OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复OBS主程序") : OBSToolsLibs.Common.TEXT("正在等待安装OBS主程序");
                }
                // DirectX is shown as finished: its bar is hidden, its done-mark is shown and its
                // label is greyed.
                DirectXProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                DirectXImage.Visibility = System.Windows.Visibility.Visible;
                DirectXCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                DirectXCheckBox.FontWeight = FontWeights.Normal;
                DirectXCheckBox.Content = OBSToolsLibs.Common.TEXT("已修复DirectX环境");
            }
            else if (type == 3)
            {
                // After VC, the highlight moves to .NET if chosen, otherwise to OBS.
                if (installDotnet)
                {
                    DotnetCheckBox.FontWeight = FontWeights.Bold;
                    DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("正在安装NET Framework4.0");
                }
                else if (installOBS)
                {
                    OBSCheckBox.FontWeight = FontWeights.Bold;
                    OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复OBS主程序") : OBSToolsLibs.Common.TEXT("正在安装OBS主程序");
                }
                VCImage.Visibility = System.Windows.Visibility.Visible;
                VCCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                VCCheckBox.FontWeight = FontWeights.Normal;
                VCCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已修复VC2013环境") : OBSToolsLibs.Common.TEXT("已安装VC2013环境");
            }
            else if (type == 4)
            {
                // After .NET, only the OBS item can be next.
                if (installOBS)
                {
                    OBSCheckBox.FontWeight = FontWeights.Bold;
                    OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("正在修复OBS主程序") : OBSToolsLibs.Common.TEXT("正在安装OBS主程序");
                }
                DotnetImage.Visibility = System.Windows.Visibility.Visible;
                DotnetCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
                DotnetCheckBox.FontWeight = FontWeights.Normal;
                DotnetCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已修复NET Framework4.0") : OBSToolsLibs.Common.TEXT("已安装NET Framework4.0");
            }
        }
        #endregion

        #endregion

        #region 后台2
        /// <summary>
        /// 后台1执行完毕，启动后台2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void repairBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Chooses the OBS worker's argument. With bothSelect set, one run installs both builds
            // (argument 3). Otherwise each ticked build gets its own start, with 1 for 32-bit and
            // 2 for 64-bit.
            OBSProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            if (bothSelect)
            {
                obsBackgroundWorker.RunWorkerAsync(3);
            }
            else
            {
                if (IsInstall32CheckBox.IsChecked.Value)
                {
                    obsBackgroundWorker.RunWorkerAsync(1);
                }
                if (IsInstall64CheckBox.IsChecked.Value)
                {
                    obsBackgroundWorker.RunWorkerAsync(2);
                }
            }
        }

        /// <summary>
        /// 后台2具体执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void obsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The argument local type hides the static field. 1 or 3 installs the 32-bit
                // build, and 2 or 3 installs the 64-bit build. installOBS is not consulted here;
                // whichever package file exists in data is used.
                int type = (int)e.Argument;
                if (type == 1 || type == 3)
                {
                    // The target folder is created first, because the installer and UnZip both
                    // write into it.
                    string path32 = Install32Path;
                    if (!Directory.Exists(path32))
                    {
                        Directory.CreateDirectory(path32);
                    }

                    // The .exe form is preferred when both forms exist. It is run with /NCRC /S
                    // and /D= followed by the unquoted path as the last argument, and the worker
                    // waits for it to exit.
                    if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("32bit.exe")))
                    {
                        System.Diagnostics.Process p32bit = new System.Diagnostics.Process()
                        {
                            StartInfo =
                            {
                                FileName = System.IO.Path.Combine(basePath, OBSToolsLibs.Common.TEXT("32bit.exe")),
                                Arguments = "/NCRC /S /D=" + path32
                            }
                        };

                        p32bit.Start();
                        p32bit.WaitForExit();
                    }
                    else if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("32bit.zip")))
                    {
                        // The .zip form is extracted straight into the install folder, overwriting
                        // existing files. A failure only sets isInstallError.
                        if (!UnZip(basePath + OBSToolsLibs.Common.TEXT("32bit.zip"), path32, ""))
                        {
                            isInstallError = true;
                        }
                    }
                }

                // The 64-bit build follows the same .exe-before-.zip rule and is installed into
                // Install64Path.
                if (type == 2 || type == 3)
                {
                    string path64 = Install64Path;
                    if (!Directory.Exists(path64))
                    {
                        Directory.CreateDirectory(path64);
                    }

                    if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("64bit.exe")))
                    {
                        System.Diagnostics.Process p64bit = new System.Diagnostics.Process()
                        {
                            StartInfo =
                            {
                                FileName = System.IO.Path.Combine(basePath, OBSToolsLibs.Common.TEXT("64bit.exe")),
                                Arguments = "/NCRC /S /D=" + path64
                            }
                        };

                        p64bit.Start();
                        p64bit.WaitForExit();
                    }
                    else if (File.Exists(basePath + OBSToolsLibs.Common.TEXT("64bit.zip")))
                    {
                        if (!UnZip(basePath + OBSToolsLibs.Common.TEXT("64bit.zip"), path64, ""))
                        {
                            isInstallError = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is shown and flagged. The completion handler then still checks
                // for OBS.exe and reports the result.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                       new System.Threading.ThreadStart(() =>
                       {
                           SelfBLL.DialogError dialog = new SelfBLL.DialogError(606, OBSToolsLibs.Common.TEXT("background2执行出错") + System.Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                           dialog.Show();
                       }));
                isInstallError = true;
            }
        }

        /// <summary>
        /// B后台2执行完毕，修复成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void obsBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // When the OBS item was chosen, OBS.exe must exist in each ticked folder; the 64-bit
            // folder is checked only on a 64-bit system. && binds tighter than ||, so each side
            // tests one build.
            if (installOBS)
            {
                if (IsInstall32CheckBox.IsChecked.Value && !File.Exists(System.IO.Path.Combine(Install32Path, OBSToolsLibs.Common.TEXT("OBS.exe"))) ||
                        isx64 && IsInstall64CheckBox.IsChecked.Value && !File.Exists(System.IO.Path.Combine(Install64Path, OBSToolsLibs.Common.TEXT("OBS.exe"))))
                {
                    // On a missing OBS.exe the run is marked failed and the button offers a new
                    // install. isStopBackgroundWorker is set, and the method returns before the
                    // code below re-enables the checkboxes and path boxes.
                    if (checkOBSSuccess)
                    {
                        FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("修复失败") : OBSToolsLibs.Common.TEXT("安装失败");
                        StartButton.Content = OBSToolsLibs.Common.TEXT("重新安装");
                        StartButton.IsEnabled = true;
                        isStopBackgroundWorker = true;
                        SelfBLL.DialogError dialog = new SelfBLL.DialogError(1299, OBSToolsLibs.Common.TEXT("安装OBS失败, 请稍后重试, 或手动将data文件夹下的32bit.zip或64bit.zip分别手动解压至指定目录"));
                        dialog.Show();
                        isInstallError = true;
                        return;
                    }
                    checkOBSSuccess = true;
                }
            }

            // From here the run is treated as finished: the OBS item is marked installed, and the
            // checkboxes, start button and path boxes are usable again.
            OBSProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            if (OBSCheckBox.IsChecked.Value)
            {
                OBSImage.Visibility = System.Windows.Visibility.Visible;
            }
            OBSCheckBox.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xA7, 0xA7, 0xA7));
            OBSCheckBox.FontWeight = FontWeights.Normal;
            OBSCheckBox.Content = isFixed ? OBSToolsLibs.Common.TEXT("已修复OBS主程序") : OBSToolsLibs.Common.TEXT("已安装OBS主程序");
            StartButton.IsEnabled = true;
            DirectXCheckBox.IsEnabled = true;
            VCCheckBox.IsEnabled = true;
            DotnetCheckBox.IsEnabled = true;
            OBSCheckBox.IsEnabled = true;
            Install32TextBox.IsReadOnly = false;
            Install64TextBox.IsReadOnly = false;
            // isInstallError collects failures from every stage. Only when it is still false are
            // the success window shown and the install paths saved.
            if (!isInstallError)
            {
                // SuccessWindow receives whether the .NET and OBS items were ticked.
                SuccessWindow successWindow = new SuccessWindow(DotnetCheckBox.IsChecked.Value, OBSCheckBox.IsChecked.Value);
                successWindow.Show();
                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("修复成功") : OBSToolsLibs.Common.TEXT("安装成功");
                // Loads or creates settings.ini under valvozo/config in the user's Documents
                // folder. The written paths go to the system section as x86 and x64.
                OBSToolsLibs.Common.initIni(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), OBSToolsLibs.Common.TEXT("valvozo/config")), OBSToolsLibs.Common.TEXT("settings.ini"));

                // If the ini could not be loaded, the paths are not recorded, but the run still
                // counts as successful.
                if (OBSToolsLibs.Common.ini != null)
                {
                    if (IsInstall32CheckBox.IsChecked.Value)
                    {
                        OBSToolsLibs.Common.ini.WriteString(OBSToolsLibs.Common.TEXT("system"), OBSToolsLibs.Common.TEXT("x86"), (Install32TextBox.Text.Trim()));
                    }
                    if (IsInstall64CheckBox.IsChecked.Value)
                    {
                        OBSToolsLibs.Common.ini.WriteString(OBSToolsLibs.Common.TEXT("system"), OBSToolsLibs.Common.TEXT("x64"), (Install64TextBox.Text.Trim()));
                    }
                }


            }
            else
            {
                FirstTextBlock.Text = isFixed ? OBSToolsLibs.Common.TEXT("修复失败") : OBSToolsLibs.Common.TEXT("安装失败");
            }
            StartButton.Content = OBSToolsLibs.Common.TEXT("重新安装");
            StartButton.IsEnabled = true;

            // Set after every finished run, so late progress reports are dropped.
            // StartButton_Click clears it again when the next run's downloads finish.
            isStopBackgroundWorker = true;
        }

        /// <summary>
        /// 后台2报告处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void obsBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            OBSProgressBar.Value = e.ProgressPercentage;
        }

        #endregion

        /// <summary>
        /// 界面载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // init runs here, once the controls are loaded. If it fails, a help message is shown
            // in the status line, and the fix prompt below replaces it when isFixed is set.
            if (!init())
            {
                this.FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("安装文件缺失或者不安全，请从正规途径下载，如需帮助可加群123456789。");
            }
            // In fix mode, the button, status, hint and item labels switch to repair wording, and
            // the reason link is hidden.
            if (isFixed)
            {
                StartButton.Content = OBSToolsLibs.Common.TEXT("一键修复OBS");
                FirstTextBlock.Text = OBSToolsLibs.Common.TEXT("点击一键修复OBS按钮开始修复");
                SystemHintTextBlock.Text = OBSToolsLibs.Common.TEXT("建议开始一键修复");
                ReasonTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                VCCheckBox.Content = OBSToolsLibs.Common.TEXT("修复VC2013环境");
                DotnetCheckBox.Content = OBSToolsLibs.Common.TEXT("修复NET Framework4.0");
                OBSCheckBox.Content = OBSToolsLibs.Common.TEXT("修复OBS主程序");
            }
            // The title text comes from Setting.GetProductInfo, with isFixed passed in.
            TitleTextBlock.Text = Setting.GetProductInfo(isFixed);
        }

        /// <summary>
        /// x64更改安装目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeFolderX64TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog starts at the current 64-bit path if that folder exists, otherwise at
            // PROGRAMFILES\OBS.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            string path = Install64TextBox.Text;
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                fbd.SelectedPath = path;
            }
            else
            {
                fbd.SelectedPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES")), OBSToolsLibs.Common.TEXT("OBS"));
            }
            // The start folder is created in advance so the dialog can open on it. Creation errors
            // are ignored.
            if (!Directory.Exists(fbd.SelectedPath))
            {
                try
                {
                    Directory.CreateDirectory(fbd.SelectedPath);
                }
                catch { }
            }

            // The dialog result is not checked. On cancel, SelectedPath keeps the start folder, so
            // that folder is written back into the box.
            fbd.ShowDialog();
            if (fbd.SelectedPath != string.Empty)
            {
                Install64TextBox.Text = fbd.SelectedPath.Trim();
            }
        }

        /// <summary>
        /// x86更改安装目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeFolderX86TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same flow as the x64 picker. The default start folder is under PROGRAMFILES(X86) on
            // a 64-bit system and under the ProgramFiles special folder otherwise.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            string path = Install32TextBox.Text;
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                fbd.SelectedPath = path;
            }
            else
            {
                if (isx64)
                {
                    fbd.SelectedPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable(OBSToolsLibs.Common.TEXT("PROGRAMFILES(X86)")), OBSToolsLibs.Common.TEXT("OBS"));
                }
                else
                {
                    fbd.SelectedPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), OBSToolsLibs.Common.TEXT("OBS"));
                }
            }
            // The start folder is created in advance so the dialog can open on it. Creation errors
            // are ignored.
            if (!Directory.Exists(fbd.SelectedPath))
            {
                try
                {
                    Directory.CreateDirectory(fbd.SelectedPath);
                }
                catch { }
            }

            fbd.ShowDialog();
            // As in the x64 picker, a cancelled dialog leaves SelectedPath at its start folder,
            // which is then put into the box.
            if (fbd.SelectedPath != string.Empty)
            {
                Install32TextBox.Text = fbd.SelectedPath.Trim();
            }
        }

        /// <summary>
        /// 退出本系统
        /// </summary>
        public void ExitSystem()
        {

            try
            {
                // The flag is set first so any worker still running stops at its next check, and
                // late progress reports are ignored, before the window closes.
                isStopBackgroundWorker = true;
                this.Close();
                // SelfBLL.BLL.taskkill is called after Close, and again on the error path after
                // the exception is shown.
                SelfBLL.BLL.taskkill();

            }
            catch (Exception ex)
            {
                OBSToolsLibs.Common.showError(ex);
                SelfBLL.BLL.taskkill();
            }

        }

        /// <summary>
        /// Shows a topmost tip explaining why a 32-bit build is recommended even on a 64-bit
        /// system, with a single close button.
        /// </summary>
        private void ReasonTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelfBLL.DialogTip dialog = new SelfBLL.DialogTip(OBSToolsLibs.Common.TEXT("查看原因"), OBSToolsLibs.Common.TEXT("由于YY伴侣等美颜软件、部分采集卡、摄像头只有32位版本，所以需要安装32位OBS配合使用。32位OBS可以运行在64位操作系统下。"));
            dialog.OKButton.Visibility = System.Windows.Visibility.Collapsed;
            dialog.CancelButton.Content = OBSToolsLibs.Common.TEXT("确定");
            dialog.Topmost = true;
            dialog.Show();
        }

        /// <summary>
        /// Opens the about dialog with the product name, ad text, version name and update date from
        /// Setting.
        /// </summary>
        private void AboutTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelfBLL.DialogAbout dialog = new SelfBLL.DialogAbout(Setting.ProductName, Setting.Adv, Setting.VersionName, Setting.UpdateDate);
            dialog.Show();
        }

        /// <summary>
        /// Checks only the form of the path: at least three characters, a colon second and a
        /// backslash third. C:\OBS passes, while C: (too short) and OBS (B in the second place)
        /// fail. It does not check whether the drive exists.
        /// </summary>
        private bool isValidPath(string s)
        {
            if (s.Count() < 3)
            {
                return false;
            }

            if (s[1] != ':' || s[2] != '\\')
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts every entry of the zip into zippedFolder using Ionic.Zip (DotNetZip),
        /// overwriting existing files silently. Returns false instead of throwing when reading or
        /// extracting fails.
        /// </summary>
        public static bool UnZip(string fileToUnZip, string zippedFolder, string password)
        {
            bool result = true;

            try
            {
                // Status messages from the library go to the console, and entry names are decoded
                // as UTF-8 so non-ASCII file names come out right.
                Ionic.Zip.ReadOptions ro = new Ionic.Zip.ReadOptions() { StatusMessageWriter = System.Console.Out };
                ro.Encoding = System.Text.Encoding.UTF8;
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(fileToUnZip, ro))
                {
                    // Entries are written under zippedFolder, keeping the folder structure stored
                    // in the archive.
                    zip.ExtractAll(zippedFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console error stream only. The callers show it
                // to the user by setting isInstallError.
                System.Console.Error.WriteLine(OBSToolsLibs.Common.TEXT("exception: ") + ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Convenience overload that passes a null password to the three-argument UnZip.
        /// </summary>
        public static bool UnZip(string fileToUnZip, string zippedFolder)
        {
            return UnZip(fileToUnZip, zippedFolder, null);
        }



    }
}
