using System.Windows;

namespace InstallOBS.Startup
{
    /// <summary>
    /// Shown while the installer starts. Its title must differ from the install window's, which
    /// the single-instance check looks for.
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            TitleTextBlock.Text = Setting.ProductName;
        }

        /// <summary>
        /// 启动进度文字
        /// </summary>
        public string Message
        {
            set { MessageTextBlock.Text = value; }
        }
    }
}
