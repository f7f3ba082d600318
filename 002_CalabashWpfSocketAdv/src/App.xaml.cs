using System.Windows;

namespace CalabashWpfSocketAdv
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The window receives the raw command-line arguments: the OBS process id and the
            // scene GUID.
            MainWindow wnd = new MainWindow(e.Args);
            wnd.Show();
        }
    }
}
