/*
 * Shows a centered, topmost message window with a title and content text, where every button only
 * closes it. The constructor fills both text blocks. Once the native window handle exists, the
 * SourceInitialized handler strips the window's system menu through BLL calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Xml.Serialization;
namespace SelfBLL
{
    /// <summary>
    /// DialogTip.xaml 的交互逻辑
    /// </summary>
    public partial class DialogTip : Window
    {
        public DialogTip(string title, string content)
        {
            InitializeComponent();
            TitleTextBlock.Text = title;
            ContentTextBlock.Text = content;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.SourceInitialized += new EventHandler(DeleteAltMenuWindow_SourceInitialized);
            // Queued on the dispatcher so the window is raised and focused after the constructor
            // returns, not during construction.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Topmost = true;
                this.Activate();
            }));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by holding the left mouse button on it.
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
        }

        private void DeleteAltMenuWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            IntPtr hMenu = BLL.GetSystemMenu(hwnd, 0);
            int count = BLL.GetMenuItemCount(hMenu);
            // Walks from the last position down to zero, so removing an item by position never
            // shifts an index still to be visited.
            for (int i = count - 1; i >= 0; i--)
            {
                BLL.RemoveMenu(hMenu, i, BLL.MF_BYPOSITION | BLL.MF_DISABLED);
            }
        }
    }
}
