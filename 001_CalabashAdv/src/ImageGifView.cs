/*
 * A MediaElement that plays one media file and loops it unless IsOncePlay is set. ImgSource,
 * ImgWidth, ImgHeight and IsOncePlay must be set before the control loads, because the Loaded
 * handler reads them, starts playback in manual mode and, when looping, hooks MediaEnded to rewind
 * and play again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalabashAdv
{
    public class ImageGifView : MediaElement
    {
        #region // 参数

        public string ImgSource { get; set; }
        public double ImgWidth { get; set; }
        public double ImgHeight { get; set; }

        public bool IsOncePlay { get; set; }

        #endregion

        #region //构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public ImageGifView()
        {
            this.Loaded += ImageGifView_Loaded;
        }

        #endregion

        #region //事件

        void ImageGifView_Loaded(object sender, RoutedEventArgs e)
        {
            // With no ImgSource the control stays empty; ImgSource must be an absolute URI or file
            // path, since it is parsed with UriKind.Absolute.
            if (string.IsNullOrEmpty(ImgSource))
            {
                return;
            }
            this.Source = new Uri(ImgSource, UriKind.Absolute);
            this.Width = ImgWidth;
            this.Height = ImgHeight;
            // Manual mode is required for the Play call here and for the restart after MediaEnded.
            this.LoadedBehavior = MediaState.Manual;
            this.Stretch = System.Windows.Media.Stretch.Uniform;
            this.Play();
            if (!IsOncePlay)
            {
                this.MediaEnded += this.ImageGifView_MediaEnded;
            }
        }

        void ImageGifView_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement me = (MediaElement)sender;
            // Each time playback ends, it restarts from 1 ms, so the media loops without end.
            me.Position = TimeSpan.FromMilliseconds(1);
            me.Play();
        }

        #endregion
    }
}
