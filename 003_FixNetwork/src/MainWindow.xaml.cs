/*
 * Runs a three-step network repair from a WPF window: flushing the DNS cache, resetting Winsock,
 * then pinging a host the user typed. The start button swaps the input panel for a progress panel
 * and launches a BackgroundWorker. The worker runs each step as a hidden cmd.exe process or a ping
 * call, and sends row labels, bold titles and progress bar values back to the UI thread through
 * the Dispatcher. One isFixStop flag, shared by the UI handlers and the worker, blocks a second
 * run while one is active and lets Cancel or closing the window end the worker at its next
 * checkpoint. The Cancel button's text also serves as a switch between cancelling and going back
 * to the input panel.
 */
using CalabashTools;
using OBSToolsLibs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace FixNetwork
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Starts on the input panel with the progress panel hidden; the fix handler and the retry
        /// branch of the cancel handler swap these two panels.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            FirstViewStackPanel.Visibility = Visibility.Visible;
            FixViewStackPanel.Visibility = Visibility.Collapsed;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Status of one repair row. SetStateTextBlock maps each value to a label and a text
        /// colour, and any other value leaves the row unchanged.
        /// </summary>
        enum State
        {
            Queue = 1,       //  队列中
            Fixing = 2,       //  正在修复
            Success = 3,      // 修复成功
            Failed = 4        // 修复失败
        }

        /// <summary>
        /// True whenever no repair is running. The worker reads it between steps and returns early
        /// once it turns true, so Cancel only takes effect at the next checkpoint, not during a
        /// running command or ping.
        /// </summary>
        bool isFixStop = true;
        private void FirstViewFixButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while a run is already in progress.
            if (isFixStop == false)
            {
                return;
            }
            isFixStop = false;
            // The cancel handler compares against this exact text to know a run is active;
            // RunWorkerCompleted later replaces it with the retry text.
            FixViewCancelButton.Content = Common.TEXT("取消");

            FixViewTipGrid.Visibility = Visibility.Collapsed;

            // Resets all three rows to queued and normal weight before the worker starts, so a
            // repeated run doesn't show the previous results.
            SetStateTextBlock(FixViewLine1StateTextBlock, State.Queue);
            SetStateTextBlock(FixViewLine2StateTextBlock, State.Queue);
            SetStateTextBlock(FixViewLine3StateTextBlock, State.Queue);

            SetTitleTextBlock(FixViewLine1TitleTextBlock, false);
            SetTitleTextBlock(FixViewLine2TitleTextBlock, false);
            SetTitleTextBlock(FixViewLine3TitleTextBlock, false);
            var address = FirstViewAddressTextBox.Text.Trim();
            // An empty or whitespace-only entry falls back to a fixed host for the ping step.
            if (string.IsNullOrEmpty(address))
            {
                address = "www.default-host.example";
            }
            FirstViewStackPanel.Visibility = Visibility.Collapsed;
            FixViewStackPanel.Visibility = Visibility.Visible;
            FixViewTitleTextBlock.Text = Common.TEXT("正在修复，请稍后...");
            FixViewProgressBar.Value = 0;

            var bgWorker = new BackgroundWorker();
            // Runs on a pool thread, so every UI change below goes through the Dispatcher, either
            // directly or through the two Set helpers.
            bgWorker.DoWork += (o, workArgs) => {

                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }

                //延时1秒，让用户看到请稍等
                System.Threading.Thread.Sleep(1000);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
                {
                    //把进度条回到0
                    FixViewProgressBar.Value = 0;
                });
                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }

                // Bolds the row being worked on; it goes back to normal weight once the step ends.
                SetTitleTextBlock(FixViewLine1TitleTextBlock, true);

                //修复dns
                var flushDnsCommand = Common.TEXT("ipconfig /flushdns");
                var flushDnsProcess = new System.Diagnostics.Process();
                // Runs the command through a hidden cmd.exe with redirected streams. Appending
                // &exit makes the shell quit after the command, so WaitForExit returns.
                flushDnsProcess.StartInfo.FileName = Common.TEXT("cmd.exe");
                flushDnsProcess.StartInfo.UseShellExecute = false;
                flushDnsProcess.StartInfo.RedirectStandardInput = true;
                flushDnsProcess.StartInfo.RedirectStandardOutput = true;
                flushDnsProcess.StartInfo.RedirectStandardError = true;
                flushDnsProcess.StartInfo.CreateNoWindow = true;
                flushDnsProcess.Start();
                flushDnsProcess.StandardInput.WriteLine(flushDnsCommand + Common.TEXT("&exit"));
                flushDnsProcess.StandardInput.AutoFlush = true;

                // Reading standard output to the end before waiting keeps the child from blocking
                // on a full output pipe. The command's output and exit code are not checked, so
                // the row is marked successful whenever the process ends.
                flushDnsProcess.StandardOutput.ReadToEnd();
                flushDnsProcess.WaitForExit();
                flushDnsProcess.Close();


                SetStateTextBlock(FixViewLine1StateTextBlock, State.Success);

                SetTitleTextBlock(FixViewLine1TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine2TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine3TitleTextBlock, false);

                // Integer arithmetic: 100 * 1 / 3 evaluates to 33, and the later steps give 66 and
                // 100.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
                {
                    //进度条修改
                    FixViewProgressBar.Value = 100 * 1 / 3;
                });

                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }

                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }

                SetTitleTextBlock(FixViewLine2TitleTextBlock, true);

                //winsock reset
                var winsockResetCommand = Common.TEXT("netsh winsock reset");
                // Same hidden cmd.exe pattern as the DNS step, here used for the Winsock reset.
                var winsockResetProcess = new System.Diagnostics.Process();
                winsockResetProcess.StartInfo.FileName = Common.TEXT("cmd.exe");
                winsockResetProcess.StartInfo.UseShellExecute = false;
                winsockResetProcess.StartInfo.RedirectStandardInput = true;
                winsockResetProcess.StartInfo.RedirectStandardOutput = true;
                winsockResetProcess.StartInfo.RedirectStandardError = true;
                winsockResetProcess.StartInfo.CreateNoWindow = true;
                winsockResetProcess.Start();
                winsockResetProcess.StandardInput.WriteLine(winsockResetCommand + Common.TEXT("&exit"));
                winsockResetProcess.StandardInput.AutoFlush = true;
                
                winsockResetProcess.StandardOutput.ReadToEnd();
                winsockResetProcess.WaitForExit();
                winsockResetProcess.Close();

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
                {
                    //进度条修改
                    FixViewProgressBar.Value = 100 * 2 / 3;
                });

                SetStateTextBlock(FixViewLine2StateTextBlock, State.Success);

                SetTitleTextBlock(FixViewLine1TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine2TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine3TitleTextBlock, false);

                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }


                //ping
                SetTitleTextBlock(FixViewLine3TitleTextBlock, true);


                address = address.Replace("http://", "").Replace("ftp://", "").Replace("https://", "").Replace("rtmp://", "").Replace("file://", "");
                var tagIndex = address.IndexOf("/");
                if (tagIndex > 0)
                {
                    address = address.Substring(0, tagIndex);
                }

                SetTitleTextBlock(FixViewLine1TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine2TitleTextBlock, false);
                SetTitleTextBlock(FixViewLine3TitleTextBlock, false);
                
                // Only this step can end as failed; on failure the tip area with its help button
                // is shown. The progress bar still reaches 100 either way.
                if (CalabashTools.Network.NetworkPing(address))
                {
                    SetStateTextBlock(FixViewLine3StateTextBlock, State.Success);
                }
                else
                {
                    SetStateTextBlock(FixViewLine3StateTextBlock, State.Failed);

                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
                    {
                        FixViewTipGrid.Visibility = Visibility.Visible;
                        FixViewTipTextBlock.Text = Common.TEXT("修复失败, 无法连接到该地址, 点击按钮查看手动解决方法");
                    });
                }

                SetTitleTextBlock(FixViewLine3TitleTextBlock, false);

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
                {
                    //进度条修改
                    FixViewProgressBar.Value = 100 * 3 / 3;
                });


                //如果修复停止，直接退出
                if (isFixStop == true)
                {
                    isFixStop = true;
                    return;
                }

            };
            // Raised on the UI thread after DoWork returns, whether it finished or left at a
            // checkpoint. A cancelled run therefore also ends with the retry text and the
            // completed title. Resetting the flag lets the fix button start another run.
            bgWorker.RunWorkerCompleted += (o, completedArgs) => {
                FixViewCancelButton.Content = Common.TEXT("再次修复");
                FixViewTitleTextBlock.Text = Common.TEXT("修复完毕");

                isFixStop = true;
            };

            bgWorker.RunWorkerAsync();
        }

        //显示修复状态的文字和颜色
        private void SetStateTextBlock(TextBlock textBlock, State state)
        {
            // Queues the update on the UI thread so the worker can call this method. BeginInvoke
            // returns at once, so the change may appear after the caller has moved on.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
            {
                switch (state)
                {
                    case State.Queue:
                        textBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x57, 0x57, 0x57));
                        textBlock.Text = Common.TEXT("待修复");
                        break;

                    case State.Fixing:
                        textBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x38, 0x73, 0xc7));
                        textBlock.Text = Common.TEXT("修复中");
                        break;

                    case State.Success:
                        textBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x17, 0xa8, 0x2b));
                        textBlock.Text = Common.TEXT("已修复");
                        break;

                    case State.Failed:
                        textBlock.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0xc7, 0x38, 0x38));
                        textBlock.Text = Common.TEXT("失败");
                        break;

                    default:
                        break;
                }
            });
        }

        //显示的文字提示，是否需加粗
        private void SetTitleTextBlock(TextBlock textBlock, bool isBold)
        {
            // Sent to the UI thread in the same way as SetStateTextBlock, so the worker can call
            // it between steps.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate ()
            {
                if (isBold)
                {
                    textBlock.FontWeight = FontWeights.Bold;
                }
                else
                {
                    textBlock.FontWeight = FontWeights.Normal;
                }
            });
        }

        //鼠标按下事件，2017年10月17日
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left mouse button is down,
                // so presses of other buttons end up in the empty catch.
                DragMove();
            }
            catch (Exception)
            {

            }
        }

        //关闭窗口，2017年10月17日
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ExitSystem reports its own errors; this catch only keeps anything else from
                // escaping the click handler.
                ExitSystem();
            }
            catch
            {
            }
        }

        //退出软件
        public void ExitSystem()
        {
            try
            {
                //修复停止
                isFixStop = true;

                // The flag is set first so a running worker stops at its next checkpoint once the
                // window closes.
                Close();
            }
            catch (Exception e)
            {
                Common.showError(e);
            }
        }

        //修复取消按钮，2017年10月17日
        private void FixViewCancelButton_Click(object sender, RoutedEventArgs e)
        {
            //如果按钮是Cancel
            if (FixViewCancelButton.Content.ToString() == Common.TEXT("取消"))
            {
                //停止线程
                isFixStop = true;
                // Only raises the flag; the button text changes when RunWorkerCompleted fires
                // after the worker exits.
                return;
            }

            //如果按钮是Again
            if (FixViewCancelButton.Content.ToString() == Common.TEXT("再次修复"))
            {
                // Returns to the input panel; the rows keep their last status until the next run
                // resets them.
                FirstViewStackPanel.Visibility = Visibility.Visible;
                FixViewStackPanel.Visibility = Visibility.Collapsed;

                FixViewProgressBar.Value = 0;
            }
        }

        //查看手动解决方法，2017年10月17日
        private void FixViewTipButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed help page in the default browser, passing the address through
            // Encrypt.TEXT first.
            SelfBLL.BLL.openSiteByDefaultBrowser(CalabashTools.Encrypt.TEXT("https://www.baidu.com/s?wd=DNS%E8%A7%A3%E6%9E%90%E9%94%99%E8%AF%AF"));
        }
    }
}
