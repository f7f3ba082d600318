using Newtonsoft.Json;

using OBSToolsLibs;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CalabashTools;

namespace PluginInfo
{
    /// <summary>
    /// 本地存储
    /// </summary>
    public class LocalPlugin : IComparable
    {
        /// <summary>
        /// 插件名
        /// </summary>
        public string name;
        /// <summary>
        /// 地址
        /// </summary>
        public string path;
        /// <summary>
        /// 平台
        /// </summary>
        public int platform;
        /// <summary>
        /// 包大小
        /// </summary>
        public long size;

        public ServerPlugin.Bit bit;
        public string md5;
        public List<string> fileList = new List<string>();
        public bool isTop = false;

        public long updateTimestamp;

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
        public static LocalPlugin Generate(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                return serializer.Deserialize(new JsonTextReader(sr), typeof(LocalPlugin)) as LocalPlugin;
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
            LocalPlugin other = obj as LocalPlugin;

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

            if (this.updateTimestamp < other.updateTimestamp)
            {
                return 1;
            }
            else if (this.updateTimestamp == other.updateTimestamp)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
    }

    public class LocalPluginList
    {
        /// <summary>
        /// 存储所有插件。
        /// </summary>
        public List<LocalPlugin> list = new List<LocalPlugin>();

        public void sort()
        {
            list.Sort();
        }

        /// <summary>
        /// 转为Json
        /// </summary>
        /// <returns>Json文本</returns>
        public string ToJson()
        {
            sort();
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 从Json中还原
        /// </summary>
        /// <param name="json">目标Json文本</param>
        /// <returns>类本体，或为空</returns>
        public static LocalPluginList Generate(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                LocalPluginList result = serializer.Deserialize(new JsonTextReader(sr), typeof(LocalPluginList)) as LocalPluginList;
                if (result != null)
                {
                    result.list.RemoveAll(item => item == null);
                }
                return result;
            }
            catch (Exception e)
            {
#if DEBUG
                Common.showError(e);
#endif
                return null;
            }
        }

        /// <summary>
        /// 数量
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            if (list == null)
                return 0;

            return list.Count();
        }

        /// <summary>
        /// 寻址
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public LocalPlugin IndexOf(int index)
        {
            if (list == null)
                return null;

            if (index < 0 || list.Count() <= index)
                return null;

            return list[index];
        }

        /// <summary>
        /// 根据平台进行过滤
        /// </summary>
        /// <param name="platform">目标</param>
        /// <returns></returns>
        public LocalPluginList FilterPlatform(int platform)
        {
            LocalPluginList result = new LocalPluginList();

            foreach (var item in list)
            {
                if (item.platform == platform)
                {
                    result.list.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// 安全的添加
        /// </summary>
        /// <param name="plugin"></param>
        public void Add(LocalPlugin plugin)
        {
            foreach (var item in list)
            {
                if (item.name == plugin.name && item.bit == plugin.bit)
                {
                    ///查重
                    return;
                }
            }

            list.Add(plugin);
        }
    }
}
