/*
 * Runs the topmost dialog shown after installation, and its confirm handler drives the final
 * steps. It reads the install window's 32/64-bit checkboxes and folder paths through the static
 * InstallWindow.installWindow. From those it creates desktop shortcuts, can mark them to run as
 * administrator, and launches OBS. It then closes itself and hides InstallWindow.window. A
 * background worker sends a message to a running window found by title, and ExitSystem is called
 * when that worker completes. The constructor hides the OBS options or the restart note, depending
 * on what was installed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.IO;
using OBSToolsLibs;
using SelfBLL;

namespace InstallOBS
{
    public partial class SuccessWindow : Window
    {
        /// <summary>
        /// These copy the constructor arguments; the visibility decisions are made from the
        /// parameters directly.
        /// </summary>
        private bool isDotnet = false;
        private bool isOBS = false;

        /// <summary>
        /// Only CancelButton_Click assigns this, to Exit. If the window is closed any other way, it
        /// keeps the default Cancel, the first enum member.
        /// </summary>
        public DialogReturn returnValue;

        public enum DialogReturn
        {
            Cancel,
            NotifyIcon,
            Exit,
        }

        /// <summary>
        /// Window handles are declared as int here. FindWindow returns 0 when no window matches,
        /// which is why the caller tests for hWnd &gt; 0.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg,int wParam, int lParam);
        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// isOBS false hides the run, admin and shortcut options, and isDotnet false hides the
        /// restart note.
        /// </summary>
        public SuccessWindow(bool isDotnet, bool isOBS)
        {
            this.InitializeComponent();
            this.TitleTextBlock.Text = Common.TEXT("安装成功");
            this.ContentTextBlock.Text = this.TitleTextBlock.Text;
            //设置窗口位置，以及去除菜单
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Menu removal waits for SourceInitialized because the native window handle it needs
            // does not exist until then.
            this.SourceInitialized += new EventHandler(this.DeleteAltMenuWindow_SourceInitialized);
            this.Topmost = true;

            this.isDotnet = isDotnet;
            this.isOBS = isOBS;

            // The boxes are unchecked as well as collapsed, because CancelButton_Click reads
            // IsChecked, not Visibility. Unchecking them makes it skip both shortcut creation and
            // launch.
            if (!isOBS)
            {
                this.runOBSCheckBox.Visibility = Visibility.Collapsed;
                this.runOBSCheckBox.IsChecked = false;
                this.adminCheckBox.Visibility = Visibility.Collapsed;
                this.adminCheckBox.IsChecked = false;
                this.adminTextBlock.Visibility = Visibility.Collapsed;
                this.shortcutCheckBox.Visibility = Visibility.Collapsed;
                this.shortcutCheckBox.IsChecked = false;
            }
            if (!isDotnet) {
                RestartTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closing from the title-bar button skips the shortcut and launch steps and ends the
        /// program at once if the install window is set.
        /// </summary>
        private void x_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            if (InstallWindow.window != null)
            {
                InstallWindow.window.ExitSystem();
            }
        }

        /// <summary>
        /// The three steps run in order: shortcuts, then launch, then exit. Each step has its own
        /// try/catch, so a failure in one is reported and the next step still runs.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            //首先创建快捷方式
            bool is32 = InstallWindow.installWindow.IsInstall32CheckBox.IsChecked.Value;
            bool is64 = InstallWindow.installWindow.IsInstall64CheckBox.IsChecked.Value;
            // Both paths are built even when no shortcut is requested, because the launch step
            // below uses them.
            string lnkPath32 = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), Common.TEXT("OBS 32位.lnk"));
            string lnkPath64 = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), Common.TEXT("OBS 64位.lnk"));
            if (shortcutCheckBox.IsChecked.Value)
            {
                if (is32)
                {
                    try
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnkPath32);
                        shortcut.TargetPath = System.IO.Path.Combine(InstallWindow.installWindow.Install32TextBox.Text, Common.TEXT("OBS.exe"));
                        shortcut.WorkingDirectory = InstallWindow.installWindow.Install32TextBox.Text;     //设置快捷方式起始位置
                        shortcut.WindowStyle = 1;               //设置运行方式，默认为常规窗口
                        shortcut.Description = Common.TEXT("OBS 32位");              //设置备注
                        shortcut.Save();
                        // The admin byte is written only after Save(), because the .lnk file
                        // exists on disk only from then. The admin box therefore has no effect
                        // when the shortcut box is unchecked.
                        if (adminCheckBox.IsChecked.Value)
                        {
                            //修改管理员设置
                            using (var fs = new FileStream(lnkPath32, FileMode.Open, FileAccess.ReadWrite))
                            {
                                // The single byte at offset 21 is replaced with 0x22, not combined
                                // with its previous value.
                                fs.Seek(21, SeekOrigin.Begin);
                                //00100010 -> 0x22，指定快捷方式设置为管理员身份运行
                                fs.WriteByte(0x22);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Failure is shown with code 631. The 64-bit shortcut and the launch are
                        // still attempted afterwards.
                        DialogError window = new DialogError(631, Common.TEXT("创建32位OBS快捷方式失败"));
                        window.ShowDialog();
                    }
                }
                if (is64)
                {
                    try
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnkPath64);
                        shortcut.TargetPath = System.IO.Path.Combine(InstallWindow.installWindow.Install64TextBox.Text, Common.TEXT("OBS.exe"));
                        shortcut.WorkingDirectory = InstallWindow.installWindow.Install64TextBox.Text;     //设置快捷方式起始位置
                        shortcut.WindowStyle = 1;               //设置运行方式，默认为常规窗口
                        shortcut.Description = Common.TEXT("OBS 64位");              //设置备注
                        shortcut.Save();
                        if (adminCheckBox.IsChecked.Value)
                        {
                            //修改管理员设置
                            using (var fs = new FileStream(lnkPath64, FileMode.Open, FileAccess.ReadWrite))
                            {
                                fs.Seek(21, SeekOrigin.Begin);
                                //00100010 -> 0x22，指定快捷方式设置为管理员身份运行
                                fs.WriteByte(0x22);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        DialogError window = new DialogError(632, Common.TEXT("创建64位OBS快捷方式失败"));
                        window.ShowDialog();
                    }
                }
            }
            //然后启动
            try
            {
                // If a shortcut was requested but its creation failed, the .lnk may not exist.
                // Start then throws and is reported as 633.
                if (runOBSCheckBox.IsChecked.Value)
                {
                    // With shortcuts, the process is started through the .lnk rather than OBS.exe, so
                    // the shortcut's saved settings, including the admin byte, apply to this launch.
                    Process p = new Process();
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    // When both builds are chosen, 32-bit wins. Otherwise the 64-bit shortcut is
                    // used. Without shortcuts OBS.exe is started from its install folder.
                    if (is32)
                    {
                        p.StartInfo.FileName = lnkPath32;
                    }
                    else
                    {
                        p.StartInfo.FileName = lnkPath64;
                    }
                    if (!shortcutCheckBox.IsChecked.Value)
                    {
                        p.StartInfo.WorkingDirectory = is32 ? InstallWindow.installWindow.Install32TextBox.Text : InstallWindow.installWindow.Install64TextBox.Text;
                        p.StartInfo.FileName = System.IO.Path.Combine(p.StartInfo.WorkingDirectory, Common.TEXT("OBS.exe"));
                    }
                    p.Start();
                }
            }
            catch (Exception e1)
            {
                // The stack trace is appended directly to the message text shown to the user.
                DialogError window = new DialogError(633, Common.TEXT("启动OBS失败") + e1.StackTrace);
                window.ShowDialog();
            }
            //最后退出
            try
            {
                // The value is set before Close, so code that reads returnValue after ShowDialog
                // returns sees Exit.
                returnValue = DialogReturn.Exit;
                this.Close();
                this.Topmost = false;
                if (InstallWindow.window != null)
                {
                    InstallWindow.window.Hide();
                }
                // The worker keeps the blocking SendMessage off the UI thread. RunWorkerCompleted
                // is raised back on the thread that started the worker, so ExitSystem runs there.
                System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                bw.DoWork += new System.ComponentModel.DoWorkEventHandler((o, workArgs) =>
                {
                    // A null class name makes FindWindow match on the window title alone.
                    int hWnd = FindWindow(null, BaseConfig.FindOBSWindowName);
                    if (hWnd > 0)
                    {
                        // WM_INSTALL_SUCCESS is a custom message at WM_USER + 3, and its meaning is
                        // defined by the receiving window. SendMessage blocks until that window
                        // handles it.
                        SendMessage(hWnd, BaseConfig.Message.WM_INSTALL_SUCCESS, 0, 0);
                    }
                });
                // Exit happens after the worker finishes, whether or not a matching window was
                // found and messaged.
                bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((o, completedArgs) =>
                {
                    if (InstallWindow.window != null)
                    {
                        InstallWindow.window.ExitSystem();
                    }
                });
                bw.RunWorkerAsync();
            }
            catch (Exception e1)
            {
                Common.showError(e1);
            }
        }

        /// <summary>
        /// Strips the system menu once the handle exists. Items are removed from the last position
        /// down to 0, because removing by position shifts the later items down. For example, with a
        /// count of 7, positions 6, 5 and so on to 0 are removed, and every index stays valid.
        /// </summary>
        private void DeleteAltMenuWindow_SourceInitialized(object sender, EventArgs e)
        {
            //获得窗口的句柄
            WindowInteropHelper wih = new WindowInteropHelper(this);
            IntPtr mainWindowHandle = wih.Handle;
            //获得菜单的句柄
            IntPtr menuHandle = BLL.GetSystemMenu(mainWindowHandle, 0);
            //获得菜单项的个数
            int menuItemCount = BLL.GetMenuItemCount(menuHandle);
            //循环删除菜单
            for (int i = menuItemCount - 1; i >= 0; i--)
            {
                //Alt+F4被锁定了
                BLL.RemoveMenu(menuHandle, i, BLL.MF_DISABLED | BLL.MF_BYPOSITION);
            }
        }
    }
}
