// Replacement for the Windows Script Host object library (a COM library that cannot be referenced
// here): desktop shortcuts through the WScript.Shell ProgID, late-bound.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Unlike the Windows Script Host interop interface, where these shortcut properties can also
    /// be read and members such as Arguments and IconLocation exist, this stub only lets the four
    /// properties be set.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { set; }
        string WorkingDirectory { set; }
        int WindowStyle { set; }
        string Description { set; }
        void Save();
    }

    public class WshShell
    {
        private object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public object CreateShortcut(string path)
        {
            return new WshShortcut(shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path }));
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private object shortcut;

        internal WshShortcut(object shortcut)
        {
            this.shortcut = shortcut;
        }

        private void set(string name, object value)
        {
            shortcut.GetType().InvokeMember(name, BindingFlags.SetProperty, null, shortcut, new object[] { value });
        }

        public string TargetPath { set { set("TargetPath", value); } }
        public string WorkingDirectory { set { set("WorkingDirectory", value); } }
        public int WindowStyle { set { set("WindowStyle", value); } }
        public string Description { set { set("Description", value); } }

        public void Save()
        {
            shortcut.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
        }
    }
}
