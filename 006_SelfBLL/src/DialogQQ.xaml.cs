/*
 * Shows the group number and opens the group link from the shared Common fields, fetching them in
 * the background on first use as the about dialog does. Unlike the other dialogs it does not hook
 * SourceInitialized, so its window menu stays intact. Its drag handler swallows any exception
 * thrown by DragMove.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Web;
using OBSToolsLibs;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfBLL
{
    public partial class DialogQQ : Window
    {

        public DialogQQ()
        {
            //初始化窗体
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            updateQQNumber();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                this.Topmost = true;
                this.Activate();
            }));
        }

        public void updateQQNumber()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (_,e) =>
            {
                // Both values are fetched only while the number is empty, so a fetch already done
                // from any dialog is reused.
                if (String.IsNullOrEmpty(Common.qqNumber))
                {
                    Common.qqNumber = Common.HttpGetConnectToServerForQQ(Common.TEXT("http://www.dialogsite.example/qq.php?key=1"));
                    Common.qqLink = Common.HttpGetConnectToServerForQQ(Common.TEXT("http://www.dialogsite.example/qq.php?key=2"));
                }
            };
            worker.RunWorkerCompleted += (_,e) =>
            {
                // Runs on the UI thread after the fetch; the text box shows the label even when
                // the number is still empty because the fetch failed.
                this.AboutQQTextBox.Text = Common.TEXT("QQ群号: ")+Common.qqNumber;
            };
            worker.RunWorkerAsync();
        }

        private void QQButton_Click(object sender, RoutedEventArgs e)
        {
            String url;
            try
            {
                url = Common.qqLink;
                BLL.openSiteByDefaultBrowser(url);
            }catch{
                DialogError de=new DialogError(902,Common.TEXT("打开QQ链接错误"));
                de.Show();
            }
        }

        private void x_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed; the empty catch ignores
            // that and any other failure.
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // The number is read as stored at click time, so it reflects the fetch only once that
            // has finished.
            Clipboard.SetDataObject(Common.qqNumber);
            DialogTip dt = new DialogTip(Common.TEXT("复制到剪切板"), Common.TEXT("已将QQ群号")+Common.qqNumber + Common.TEXT("复制到剪切板"));
            dt.OKButton.Visibility = Visibility.Hidden;
            dt.CancelButton.Content = Common.TEXT("确定");
            dt.Show();
        }
    }
}
