/*
 * A small popup menu window that stays off the taskbar, strips its system menu once the native
 * handle exists, and closes itself when it loses focus. Each button first closes the popup and
 * then acts on the shared SelectAdvWindow.selectWindow instance. The actions are showing that
 * window, asking before exiting, or hiding it and logging in again. The isClosed flag keeps Close
 * from running a second time when a button's own close also raises Deactivated.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using SelfBLL;
using CalabashTools;

namespace CalabashAdv
{
    /// <summary>
    /// NotifyMenuWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NotifyMenuWindow : Window
    {
        public NotifyMenuWindow()
        {
            InitializeComponent();

            // Activate is called here and again in Window_Loaded so the window takes focus.
            // Closing on Deactivated only works once the window has been active.
            this.Activate();

            // The system menu can only be changed after a native handle exists, and
            // SourceInitialized is raised once it does.
            this.SourceInitialized += DeleteAltMenuWindow_SourceInitialized;

            ShowInTaskbar = false;
        }

        private void DeleteAltMenuWindow_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;

                IntPtr menuhandle = SelfBLL.BLL.GetSystemMenu(hwnd, 0);

                int menucount = SelfBLL.BLL.GetMenuItemCount(menuhandle);

                // Items are removed from the last position downwards, because removing one shifts
                // the later items down. With 3 items it removes 2, then 1, then 0, leaving the
                // menu empty.
                for (int i = menucount - 1; i >= 0; i--)
                {
                    SelfBLL.BLL.RemoveMenu(menuhandle, i, SelfBLL.BLL.MF_BYPOSITION | SelfBLL.BLL.MF_DISABLED);
                }
            }
            catch (Exception ex)
            {
                new DialogError(20003001, Encrypt.TEXT("其他异常"), ex).Show();
                Log.Write(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Set before every Close call so the Deactivated event raised during closing does not call
        /// Close again.
        /// </summary>
        private bool isClosed = false;

        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (this != null)
                {
                    if (!isClosed)
                    {
                        isClosed = true;
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DialogError dialogError = new DialogError(901,
                    Encrypt.TEXT("设置窗口消失逻辑错误") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, null);
                dialogError.Show();
            }
        }

        /// <summary>
        /// Window加载完毕后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this != null)
                {
                    // The popup closes before the question dialog opens, so the dialog does not
                    // appear on top of it.
                    isClosed = true;
                    this.Close();
                }

                // Without a main window the button only closes the popup.
                if (SelectAdvWindow.selectWindow != null)
                {
                    DialogQuestion dialogQuestion = new DialogQuestion(Encrypt.TEXT("退出"), string.Format(Encrypt.TEXT("确定要退出{0}吗?"), Setting.ProductName));
                    dialogQuestion.ShowDialog();

                    // The system exits only on OK. Any other answer leaves the main window as it
                    // was.
                    if (dialogQuestion.returnValue == DialogQuestion.DialogReturn.OK)
                    {
                        SelectAdvWindow.selectWindow.ExitSystem();
                    }
                }
            }
            catch (Exception ex)
            {
                DialogError dialogError = new DialogError(803,
                    Encrypt.TEXT("点击寻找OBS按钮后出错") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, null);
                dialogError.Show();
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this != null)
                {
                    isClosed = true;
                    this.Close();
                }

                if (SelectAdvWindow.selectWindow != null)
                {
                    // Topmost is switched on and then off again. This raises the main window above
                    // other windows without leaving it pinned there.
                    SelectAdvWindow.selectWindow.Topmost = true;
                    SelectAdvWindow.selectWindow.Show();
                    SelectAdvWindow.selectWindow.Activate();
                    SelectAdvWindow.selectWindow.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                DialogError dialogError = new DialogError(805,
                     Encrypt.TEXT("点击打开OBS按钮后出错") + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, null);
                dialogError.Show();
            }
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // The main window is hidden and IsLogout is set before Login runs, so Login sees the
            // flag already set.
            SelectAdvWindow.selectWindow.Hide();
            SelectAdvWindow.selectWindow.IsLogout = true;
            SelectAdvWindow.selectWindow.Login();
        }
    }
}
