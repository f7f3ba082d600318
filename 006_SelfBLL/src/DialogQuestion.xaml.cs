/*
 * Shows a two-choice window with a title and text from the caller, and reports the choice through
 * the public returnValue field. returnValue starts as Cancel and only the OK button changes it, so
 * closing by the x, the cancel button or any other way counts as Cancel. Callers read the field
 * once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Web;
using OBSToolsLibs;
using System.Windows.Threading;
using System.Threading;

namespace SelfBLL
{
    public partial class DialogQuestion : Window
    {
        public enum DialogReturn
        {
            Cancel = 0,
            OK = 1,
        };

        public DialogReturn returnValue = DialogReturn.Cancel;

        public DialogQuestion(string title, string content)
        {
            //初始化窗体
            InitializeComponent();
            TitleTextBlock.Text = title;
            ContentTextBlock.Text = content;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SourceInitialized += DeleteAltMenuWindow_SourceInitialized;

            // Deferred through the dispatcher so the window is raised and focused after
            // construction finishes.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                this.Topmost = true;
                this.Activate();
            }));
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
            returnValue = DialogReturn.OK;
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
            // Items are removed from the last position down so the remaining indexes stay valid as
            // each item goes.
            for (int i = cnt - 1; i >= 0; i--)
                BLL.RemoveMenu(hmenu, i, BLL.MF_BYPOSITION | BLL.MF_DISABLED);
        }
        #endregion
    }
}
