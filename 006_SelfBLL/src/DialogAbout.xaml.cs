/*
 * Shows an about window filled from the constructor arguments, with buttons that open site links
 * in the default browser through BLL.openSiteByDefaultBrowser. A background worker fills the
 * shared Common.qqNumber and Common.qqLink the first time they are needed. The group button reads
 * qqLink at click time, so a click before the fetch ends passes a null link, which
 * openSiteByDefaultBrowser rejects with its own error. The window menu is emptied once the handle
 * exists, and after construction a queued call raises the window to the top.
 */
using System;
using System.Windows;
using OBSToolsLibs;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SelfBLL
{
    public partial class DialogAbout : Window
    {

        public DialogAbout(string aboutTitle, string adv, string version, string date)
        {
            //初始化窗体
            InitializeComponent();
            TitleTextBlock.Text = Common.TEXT("关于");
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The window handle only exists once SourceInitialized fires, so menu removal is
            // hooked here instead of being done in the constructor.
            SourceInitialized += DeleteAltMenuWindow_SourceInitialized;
            AboutTitle.Text = aboutTitle;
            AboutAdv.Text = adv;
            AboutVersion.Text = Common.TEXT("程序版本: ") + version;
            AboutUpdateDate.Text = Common.TEXT("发布日期: ") + date;
            updateQQNumber();

            // Queued at Normal priority, this runs only after the constructor and the current
            // dispatcher work have finished, so Topmost and Activate act on the built window.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                this.Topmost = true;
                this.Activate();
            }));
        }

        public void updateQQNumber()
        {
            BackgroundWorker worker = new BackgroundWorker();
            // DoWork runs off the UI thread and fetches both values only while the number is still
            // empty, so later dialogs reuse the stored pair.
            worker.DoWork += (_,e) =>
            {
                if (String.IsNullOrEmpty(Common.qqNumber))
                {
                    Common.qqNumber = Common.HttpGetConnectToServerForQQ("http://www.dialogsite.example/qq.php?key=1");
                    Common.qqLink = Common.HttpGetConnectToServerForQQ("http://www.dialogsite.example/qq.php?key=2");
                }
            };
            // Completion runs back on the thread that started the worker, which lets it set the
            // button text; it also runs when the fetch threw, and then shows whatever number is
            // stored.
            worker.RunWorkerCompleted += (_,e) =>
            {
                AboutQQButton.Content = Common.TEXT("加入助手及OBS使用交流QQ群 ")+Common.qqNumber;
            };
            worker.RunWorkerAsync();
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
            // Removing by position shifts later items down, so the loop walks from the last index:
            // with 3 items it removes 2, then 1, then 0.
            for (int i = cnt - 1; i >= 0; i--)
                BLL.RemoveMenu(hmenu, i, BLL.MF_BYPOSITION | BLL.MF_DISABLED);
        }
        #endregion

        private void AboutQQButton_Click(object sender, RoutedEventArgs e)
        {
            String url;
            try
            {
                url = Common.qqLink;
                BLL.openSiteByDefaultBrowser(url);
            }
            catch
            {
                // Group link failures use code 902 and show without blocking; the other link
                // buttons use 905 and block with ShowDialog.
                DialogError de = new DialogError(902, Common.TEXT("打开QQ链接错误"));
                de.Show();
            }
        }

        private void AboutAuthSiteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String url = Common.TEXT("http://www.dialogsite.example");
                BLL.openSiteByDefaultBrowser(url);
            }
            catch
            {
                DialogError de = new DialogError(905, Common.TEXT("用默认链接打开官方网站失败: http://www.dialogsite.example"));
                de.ShowDialog();
            }
        }

        private void AboutEmailButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String url = Common.TEXT("mailto:contact@dialogsite.example");
                BLL.openSiteByDefaultBrowser(url);
            }
            catch
            {
                DialogError de = new DialogError(905, Common.TEXT("用默认链接打开邮件失败: mailto:contact@dialogsite.example"));
                de.ShowDialog();
            }
        }

        private void AboutWeiboButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String url = Common.TEXT("http://weibo.com/dialogsite");
                BLL.openSiteByDefaultBrowser(url);
            }
            catch
            {
                DialogError de = new DialogError(905, Common.TEXT("用默认链接打开微博失败: http://weibo.com/dialogsite"));
                de.ShowDialog();
            }
        }

        private void MicroMsgButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String url = Common.TEXT("http://www.dialogsite.example/weixin.html");
                BLL.openSiteByDefaultBrowser(url);
            }
            catch
            {
                DialogError de = new DialogError(905, Common.TEXT("用默认链接打开微信公众号失败: http://www.dialogsite.example/weixin.html"));
                de.ShowDialog();
            }
        }
    }

}
