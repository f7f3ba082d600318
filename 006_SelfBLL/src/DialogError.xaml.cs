/*
 * Shows an error window whose title carries the code and whose body starts with a help line naming
 * the group number in Common.qqNumber, followed by the caller's text. Only the relabelled cancel
 * button stays visible. The copy button puts the whole body text on the clipboard. As in the other
 * dialogs, the window menu is emptied once the handle appears.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Web;
using OBSToolsLibs;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfBLL
{
    public partial class DialogError : Window
    {

        public DialogError(int code, string content)
        {
            //初始化窗体
            InitializeComponent();
            // A code of 0 or below gives the bare title, so a caller with no code can pass 0.
            if (code>0)
            {
                TitleTextBlock.Text = Common.TEXT("错误") + code;
            }
            else
            {
                TitleTextBlock.Text = Common.TEXT("错误");
            }

            // If the number has not been fetched yet, concatenation turns a null into an empty
            // string and the help line ends without a number.
            ContentTextBlock.Text = Common.TEXT("如需帮助, 请加群")+Common.qqNumber+Environment.NewLine + content;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SourceInitialized += DeleteAltMenuWindow_SourceInitialized;
            OKButton.Visibility = Visibility.Hidden;
            CancelButton.Content = Common.TEXT("关闭");

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                this.Topmost = true;
                this.Activate();
            }));
        }

        /// <summary>
        /// The exception's message and stack trace, when given, follow the content on their own
        /// lines.
        /// </summary>
        public DialogError(int code, string content, Exception ex)
            : this(code, ex == null ? content : content + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace)
        {
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
       
        private void x_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //删除ALT菜单功能
        #region
        //删除alt菜单
        private void DeleteAltMenuWindow_SourceInitialized(
                object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            IntPtr hmenu = BLL.GetSystemMenu(hwnd, 0);
            int cnt = BLL.GetMenuItemCount(hmenu);
            // Walking from the last index keeps the remaining positions valid as each item is
            // removed.
            for (int i = cnt - 1; i >= 0; i--)
                BLL.RemoveMenu(hmenu, i, BLL.MF_BYPOSITION | BLL.MF_DISABLED);
        }
        #endregion

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // The copied text includes the help line, and a non-blocking tip confirms the copy.
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Text, ContentTextBlock.Text);
            DialogTip dt = new DialogTip(Common.TEXT("复制到剪贴板"), Common.TEXT("复制到剪贴板成功"));
            dt.OKButton.Visibility = Visibility.Hidden;

            dt.CancelButton.Content = "关闭";
            dt.Show();
        }
    }
}
