/*
 * Gathers Win32 window and menu interop together with process, registry and browser helpers that
 * the dialogs call. The dialogs strip their window menus by calling GetSystemMenu,
 * GetMenuItemCount and RemoveMenu in that order. Links go to openSiteByDefaultBrowser, which finds
 * the browser from the http open command in the registry. RunCmd runs a shell command without a
 * window and returns its standard output. taskkill and restart both build taskkill command lines
 * on top of RunCmd, so both end the current process by force.
 */
using Microsoft.Win32;
using OBSToolsLibs;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SelfBLL
{
    public class BLL
    {
        /// <summary>
        /// MF_BYPOSITION makes RemoveMenu read its position argument as a zero-based index.
        /// </summary>
        public const int MF_BYPOSITION = 0x400;
        public const int MF_DISABLED = 0x000002;

        public const uint WS_EX_LAYERED = 0x80000;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int GWL_STYLE = (-16);
        public const int GWL_EXSTYLE = (-20);//获取或设置扩展的窗口样式
        public const int LWA_ALPHA = 0;  //透明度

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hwnd, int revert);

        [DllImport("user32.dll")]
        public static extern int RemoveMenu(IntPtr hmenu, int npos, int wflags);

        [DllImport("user32.dll")]
        public static extern int GetMenuItemCount(IntPtr hmenu);

        [DllImport("user32", EntryPoint = "SetWindowLong")]
        public static extern uint SetWindowLong(IntPtr hwnd, int nIndex, uint dwNewLong);

        [DllImport("user32", EntryPoint = "GetWindowLong")]
        public static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32", EntryPoint = "SetLayeredWindowAttributes")]
        public static extern int SetLayeredWindowAttributes(IntPtr hwnd, int crKey, int bAlpha, int dwFlags);
        

        //检查自身实例数，是否一个实例正在运行
        public static Boolean AppInstance()
        {
            Process[] pcCollection = Process.GetProcesses();
            foreach (Process p in pcCollection)
            {
                // Returns true on the first other process that shares this process's name,
                // wherever it was started from; a single running copy gives false.
                if (p.ProcessName == Process.GetCurrentProcess().ProcessName && p.Id != Process.GetCurrentProcess().Id)
                {
                    return true;
                }
            }
            return false;
        }

        public static void openSiteByDefaultBrowser(String url)
        {
            Uri uri;
            // The URI is later wrapped in quotes as one command-line argument, so an absolute form
            // that holds a quote, backslash or whitespace is refused.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                || uri.AbsoluteUri.IndexOfAny(new char[] { '"', '\\', ' ', '\t', '\r', '\n' }) >= 0)
            {
                Common.showError(Common.TEXT("打开默认浏览器失败, 请手动打开链接")+url);
                return;
            }
            //获取浏览器文件地址
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\");
            String filePath = key.GetValue("").ToString();
            key.Close();
            // For a registry value of "C:\B\b.exe" %1, the extension match starts at 7, and +4
            // cuts at 11, which keeps only the opening quote; the quoted branch below uses +5 to
            // cut at 12 and keep both quotes. Unquoted, C:\B\b.exe %1 matches at 6, and +4 cuts at
            // 10.
            String browserExe = filePath.Substring(0, filePath.ToLower().IndexOf(Common.TEXT(".exe")) + 4);
            if (filePath.StartsWith("\""))
                browserExe = filePath.Substring(0, filePath.ToLower().IndexOf(Common.TEXT(".exe")) + 5);
            // The existence check uses that path without its quotes: C:\B\b.exe in both forms.
            if (File.Exists(browserExe.Trim('"')))
            {
                Process.Start(browserExe, "\"" + uri.AbsoluteUri + "\"");
            }
            else
            {
                Common.showError(Common.TEXT("打开默认浏览器失败, 请手动打开链接")+url);
            }
        }

        public static String RunCmd(String command)
        {
            Process p = new Process();
            p.StartInfo.FileName = Common.TEXT("cmd.exe");           //确定程序名
            p.StartInfo.Arguments = "/c " + command;    //确定程式命令行
            p.StartInfo.UseShellExecute = false;        //Shell的使用
            p.StartInfo.RedirectStandardInput = true;   //重定向输入
            p.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
            p.StartInfo.RedirectStandardError = true;   //重定向错误输出
            p.StartInfo.CreateNoWindow = true;          //设置置不显示示窗口
            p.Start();   //启动程序
            // Reading to the end before WaitForExit lets the child drain its output pipe; only
            // standard output is returned.
            String output = p.StandardOutput.ReadToEnd();            //从输出流取得命令执行结果
            p.WaitForExit();
            p.Close();
            return output;
        }

        public static void taskkill()
        {
            Int32 id = Process.GetCurrentProcess().Id;
            if (id > 0)
            {
                // taskkill with /f ends this process by force, so code placed after a call to this
                // method is not expected to run.
                RunCmd(Common.TEXT("taskkill /PID ") + id + Common.TEXT(" /f "));
            }
        }

        /// <summary>
        /// Starts the executable that sits beside this assembly, then force-kills every other
        /// process whose image name matches the current executable. The start must come first,
        /// because the kill ends this process.
        /// </summary>
        public static void restart() {
            // Only the last path segment of the main module, its image name, goes into the
            // taskkill filter, and the PID ne filter spares the instance just started from the
            // assembly's folder.
            String mainModuleFile = Process.GetCurrentProcess().MainModule.FileName;
            String[] mainModuleFileParts = mainModuleFile.Split(new char[] { '\\' });
            String path = Assembly.GetExecutingAssembly().Location;
            String folder = path.Substring(0, path.LastIndexOf(Common.TEXT("\\")));
            String filename = path.Substring(path.LastIndexOf(Common.TEXT("\\"))).Replace(Common.TEXT("\\"), "");
            //启动新程序
            Process started = Process.Start(Path.Combine(folder, Common.TEXT("OBSTools.exe")));
            //关掉自己
            RunCmd(Common.TEXT("taskkill /im ") + "\"" + mainModuleFileParts[mainModuleFileParts.Length - 1] + "\"" + Common.TEXT(" /fi \"PID ne ") + started.Id + "\"" + Common.TEXT(" /f"));
        }

        public static Boolean isInstalledOBSDanmu()
        {
            String packageAppPathsPathWithPath = Common.TEXT("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\OBSDanmu.exe");

            // Opens the key read-only under the local machine hive; a missing key, an empty
            // default value, or a path to a file that does not exist each give false.
            RegistryKey packageMachineRegistryKey = Registry.LocalMachine.OpenSubKey(packageAppPathsPathWithPath, false);
            if (packageMachineRegistryKey == null)
            {
                return false;
            }
            String path = Convert.ToString(packageMachineRegistryKey.GetValue(""));
            packageMachineRegistryKey.Close();
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            return true;
        }

        public static Boolean isOBSProcessRunning()
        {
            return Common.isProcessRunning(Common.TEXT("OBS"));
        }
        
    }
}
