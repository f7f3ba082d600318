using CalabashAdv;

namespace CalabashWpfSocketAdv
{
    /// <summary>
    /// 系统参数: the ad host, read from the ad plugin's setting.ini.
    /// </summary>
    public class Settings
    {
        public string host = Setting.DefaultRequestListHost;

        /// <summary>
        /// [host] request_list_host, as the ad plugin reads it; missing or empty keeps the default.
        /// </summary>
        public void ReadSettings()
        {
            host = new Setting().ini.ReadString("host", "request_list_host", Setting.DefaultRequestListHost, "UTF-8");
            if (string.IsNullOrEmpty(host))
                host = Setting.DefaultRequestListHost;
        }
    }
}
