/*
 * Shows a waiting animation, then loads an image from an http, https or file address on a
 * background thread and shows either that image or an error image. Go stores the address and
 * starts the thread. The thread's Start call fetches and decodes the bitmap, retries on
 * exceptions, and posts the result to the UI thread. ImageQueue_OnComplete sets the visible image,
 * fades resultImage in and calls Stop, which pauses the waiting storyboard and collapses the
 * placeholder image.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalabashAdv
{
    /// <summary>
    /// ImageLoading.xaml 的交互逻辑
    /// </summary>
    public partial class ImageLoading : System.Windows.Controls.UserControl
    {
        #region Property

        /// <summary>
        /// 动画故事板
        /// </summary>
        private Storyboard story;

        /// <summary>
        /// 图片地址
        /// </summary>
        private string url;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public ImageLoading()
        {
            InitializeComponent();
            // The storyboard comes from the control's resources; Image_Loaded starts it and Stop
            // pauses it, both against the image element.
            story = Resources["waiting"] as Storyboard;
        }

        public void Go(string url)
        {
            // The address reaches the thread through this field, since Run takes no arguments.
            this.url = url;
            // A background thread does not keep the process alive when the application exits.
            var thread = new Thread(Run) { Name = "下载图片", IsBackground = true };
            thread.Start();
        }

        private void Run()
        {
            Start(image, url);
        }

        #endregion

        #region Public method

        /// <summary>
        /// 显示等待图
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true makes the storyboard controllable, which the Pause call in Stop needs
            // in order to act on it.
            story.Begin(image, true);
        }

        /// <summary>
        /// 关闭等待图
        /// </summary>
        public void Stop()
        {
            // Posting through the Dispatcher lets Stop be called from any thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                story.Pause(image);
                image.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// 异步加载图片
        /// </summary>
        /// <param name="tryTimes">重试次数限制</param>
        public void Start(Image i, string url, int tryTimes = 1)
        {
            //获取图片
            BitmapImage bi = null;
            try
            {
                //抽象化后用于不明类型路径
                var uri = new Uri(url);
                //网络请求
                if ("http".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase) || "https".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase))
                {
                    using (var wc = new WebClient())
                    using (var ms = new MemoryStream(wc.DownloadData(uri)))
                    {
                        bi = new BitmapImage();
                        bi.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so the bitmap stays usable
                        // after the using block disposes the stream.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.StreamSource = ms;
                        bi.EndInit();
                    }
                }

                //本地请求
                if ("file".Equals(uri.Scheme, StringComparison.CurrentCultureIgnoreCase))
                {
                    using (var fileStream = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read))
                    {
                        bi = new BitmapImage();
                        bi.BeginInit();
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.StreamSource = fileStream;
                        bi.EndInit();
                    }
                }

                //返回值
                if (bi != null)
                {
                    if (bi.CanFreeze)
                    {
                        // Freezing lets the bitmap, which was created on this worker thread, be
                        // used on the UI thread.
                        bi.Freeze();
                    }
                }
                // Controls may only be touched on the UI thread, so the result is posted through
                // the Dispatcher; an address of another scheme gives no image and shows the error.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    ImageQueue_OnComplete(i, url, bi);
                }));
            }
            catch (Exception)
            {
                // Retries run synchronously on the same thread. With the default tryTimes of 1,
                // failures at 1 and 2 trigger another attempt, and a failure at 3 posts a null
                // bitmap, so there are at most three attempts.
                if (tryTimes < 3)
                {
                    tryTimes++;
                    Start(i, url, tryTimes);
                }
                else
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        ImageQueue_OnComplete(i, url, null);
                    }));
                }
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// 加载图片失败或成功后的回调
        /// </summary>
        /// <param name="url">请求的url</param>
        /// <param name="bitmap">获得的图片</param>
        private void ImageQueue_OnComplete(Image i, string url, BitmapImage bitmap)
        {
            if (bitmap == null)
            {
                errorImage.Visibility = Visibility.Visible;
            }
            else
            {
                resultImage.Source = bitmap;
                resultImage.Visibility = Visibility.Visible;
            }
            #region 图片渐变
            // The fade runs in both branches and targets resultImage, animating its Opacity from 0
            // to 1 over 500 milliseconds.
            var sb = new Storyboard();
            var da = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(500)));
            Storyboard.SetTarget(da, resultImage);
            Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
            sb.Children.Add(da);
            sb.Begin();
            #endregion
            // This callback already runs on the UI thread, so the work Stop posts runs after the
            // callback returns.
            Stop();
        }

        #endregion
    }
}
