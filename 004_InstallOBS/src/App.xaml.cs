/*
 * Shows a splash screen at startup, runs a short background loop that posts three "Loading"
 * messages to it, and then, back on the UI thread, decides which window to use. If a window with
 * the installer's title already exists, it sends that window a run message and closes the splash
 * without opening its own window. Otherwise it opens InstallWindow with the command-line
 * arguments. The static splash field is shared by the task, the continuation and the window's
 * Loaded handler.
 */
using CalabashTools;
using InstallOBS.Startup;
using OBSToolsLibs;
using SelfBLL;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using SplashScreen = InstallOBS.Startup.SplashScreen;

namespace InstallOBS
{
    /// <summary>
    ///     App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Set before the task starts, so both closures can read it.
        /// </summary>
        public static SplashScreen splashScreen;

        protected override void OnStartup(StartupEventArgs e)
        {
            splashScreen = new SplashScreen();
            splashScreen.Show();
            Task t = new Task(delegate
            {
                int i = 0;
                while (i < 3)
                {
                    // The task runs off the UI thread, so splash text is set through its
                    // dispatcher, with the count as it is now.
                    int n = i;
                    splashScreen.Dispatcher.BeginInvoke(new Action(
                        delegate
                        {
                            splashScreen.Message = "Loading:  Plugin " + n;
                        }));
                    i++;

                }

            });
            // Scheduled on the UI thread's synchronization context, so windows can be created and
            // closed here.
            t.ContinueWith(delegate
            {
                try
                {
                    // A null class name makes this match by window title only; a positive handle
                    // means another instance is open.
                    int hwnd = FindWindow(null, BaseConfig.InstallOBSWindowName);
                    if (hwnd > 0)
                    {
                        SendMessage(hwnd, BaseConfig.Message.WM_RUN_INSTALLOBS, 0, 0);
                        splashScreen.Close();
                        return;
                    }
                    InstallWindow mainWindow = new InstallWindow(e.Args);
                    // The splash stays up until the new window has loaded, rather than closing
                    // before it appears.
                    mainWindow.Loaded += (sender, args) => splashScreen.Close();
                    MainWindow = mainWindow;
                    mainWindow.Show();
                }
                catch (Exception exception)
                {
                    Common.showError(exception);
                    splashScreen.Close();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
            // The task was built cold, so nothing runs until this call, after the continuation is
            // attached.
            t.Start();
        }
    }
}
