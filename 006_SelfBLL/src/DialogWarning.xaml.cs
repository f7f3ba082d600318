/*
 * Shows a centered, topmost, draggable confirmation window with a title and content text, and
 * records which button closed it in returnValue. Only the OK button sets the value to OK. The x
 * button, the Cancel button and any other way of closing leave the Cancel default. Once the native
 * handle exists, the window's system menu items are removed through BLL calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;

namespace SelfBLL
{
    /// <summary>
    /// DialogWarning.xaml 的交互逻辑
    /// </summary>
    public partial class DialogWarning : Window
    {
        /// <summary>
        /// Starts as Cancel, so closing the window without pressing OK reports Cancel.
        /// </summary>
        public DialogReturn returnValue = DialogReturn.Cancel;
        public enum DialogReturn
        {
            Cancel,
            OK
        }
        public DialogWarning(string title, string content)
        {
            InitializeComponent();
            TitleTextBlock.Text = title;
            ContentTextBlock.Text = content;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.SourceInitialized += new EventHandler(DeleteAltMenuWindow_SourceInitialized);
            // Deferred to the dispatcher so Topmost and Activate run after construction finishes.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Topmost = true;
                this.Activate();
            }));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void x_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The one path that changes the result away from its Cancel default.
            this.returnValue = DialogReturn.OK;
        }

        private void DeleteAltMenuWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            IntPtr hMenu = BLL.GetSystemMenu(hwnd, 0);
            int count = BLL.GetMenuItemCount(hMenu);
            // Removes items by position from the highest index downward, so each removal leaves
            // the lower positions still to be visited unshifted.
            for (int i = count - 1; i >= 0; i--)
            {
                BLL.RemoveMenu(hMenu, i, BLL.MF_BYPOSITION | BLL.MF_DISABLED);
            }
        }
    }
}
