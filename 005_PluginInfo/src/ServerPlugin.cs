using Newtonsoft.Json;
using OBSToolsLibs;

using System;
using System.Collections.Generic;
using System.IO;

namespace PluginInfo
{
    /// <summary>
    /// 外部插件
    /// </summary>
    public class ServerPlugin : IComparable
    {
        /// <summary>
        /// 文件地址
        /// </summary>
        public string file;
        /// <summary>
        /// 插件名
        /// </summary>
        public string name;
        /// <summary>
        /// 开发者
        /// </summary>
        public string developer;
        public List<int> platformList = new List<int>();
        public long size;
        public enum Bit
        {
            x86 = 1,
            x64 = 2,
            Any = 3
        };
        public Bit bit;
        public List<string> dlls = new List<string>();
        public string folderName = "";

        /// <summary>
        /// Bit的展示用
        /// </summary>
        /// <param name="bit">目标</param>
        /// <returns>描述</returns>
        public static string GetBitShow(Bit bit)
        {
            switch (bit)
            {
                case Bit.x86:
                    return Common.TEXT("32位");
                case Bit.x64:
                    return Common.TEXT("64位");
                case Bit.Any:
                    return Common.TEXT("全部");
                default:
                    return bit.ToString();
            }
        }

        /// <summary>
        /// 被绑定在本地文件
        /// </summary>
        public List<LocalPlugin> localPluginList = new List<LocalPlugin>();

        public string desc;
        public string versionName;
        public string updateDate;
        public string updateLog;
        public string updateLogOld;

        public List<string> imageList = new List<string>();

        public bool isTop = false;

        public long updateTimestamp;

        public string pluginName;
        public bool isGoUrl = false;
        public string goUrl = "";

        /// <summary>
        /// 从String添加平台
        /// </summary>
        /// <param name="s"></param>
        public void addPlatformListByString(string s)
        {
            int i = 0;
            int.TryParse(s, out i);
            if (i > 0)
            {
                this.platformList.Add(i);
            }
        }

        /// <summary>
        /// 转为Json
        /// </summary>
        /// <returns>Json</returns>
        public string ToJson()
        {
            updateTimestamp = Common.GetTimeStamp();
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 从Json中还原
        /// </summary>
        /// <param name="json">目标Json文本</param>
        /// <returns>类本体，或为空</returns>
        public static ServerPlugin Generate(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                return serializer.Deserialize(new JsonTextReader(sr), typeof(ServerPlugin)) as ServerPlugin;
            }
            catch (Exception e)
            {
#if DEBUG
                Common.showError(e);
#endif
                return null;
            }
        }

        public int CompareTo(object obj)
        {
            ServerPlugin other = obj as ServerPlugin;

            if (!other.isTop || !this.isTop)
            {
                if (other.isTop)
                {
                    return 1;
                }

                if (this.isTop)
                {
                    return -1;
                }
            }

            return this.updateDate.CompareTo(other.updateDate) * -1;
        }
    }
}
