using System.Windows;
using System.Windows.Controls;

namespace CalabashAdv
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Both windows receive the raw command-line arguments. No StartupUri is set in
            // App.xaml: the main window is shown here, and the ad selection window shows itself
            // once its login has succeeded.
            MainWindow wnd = new MainWindow(e.Args);
            wnd.Show();
            new SelectAdvWindow(e.Args);
        }
    }
}
