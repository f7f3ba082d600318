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
            // The main window receives the raw command-line arguments. No StartupUri is set in
            // App.xaml, so this window is the only one opened at launch.
            MainWindow wnd = new MainWindow(e.Args);
            wnd.Show();
        }
    }
}
