/*
 * Holds the published plugin entries and converts them to and from JSON. Generate rebuilds the
 * list from JSON and drops null entries. ToJson sorts the entries, swaps the entry whose
 * folderName is "DanmuGraphicsCapture" into the first slot, upper-cases the md5 of each local
 * package, and serializes only entries that have packages or a go-URL. generatePluginName fills in
 * missing pluginName values from the packages' file lists. The lookup and filter methods return
 * the same plugin objects rather than copies.
 */
using Newtonsoft.Json;

using OBSToolsLibs;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PluginInfo
{
    public class ServerPluginList
    {
        /// <summary>
        /// 存储所有插件。
        /// </summary>
        public  List<ServerPlugin> list = new List<ServerPlugin>();

        /// <summary>
        ///  如果没有添加的插件名,就自动生成一个
        /// </summary>
        public void generatePluginName()
        {
            // A null list leaves every name untouched.
            if (this.list == null)
            {
                return;
            }

            for (int i = 0; i < this.list.Count(); i++)
            {
                ServerPlugin serverPlugin = this.list[i];
                if (serverPlugin == null)
                {
                    continue;
                }
                // A pluginName that is already set is kept; only null or empty names are derived.
                if (!string.IsNullOrEmpty(serverPlugin.pluginName))
                {
                    continue;
                }

                // The name comes from the first top-level .dll found (no backslash in the path),
                // with ".dll" removed. Once named, the later local packages are not searched.
                for (int j = 0; j < serverPlugin.localPluginList.Count() && string.IsNullOrEmpty(serverPlugin.pluginName); j++)
                {
                    LocalPlugin localPlugin = serverPlugin.localPluginList[j];
                    for (int k = 0; k < localPlugin.fileList.Count(); k++)
                    {
                        string file = localPlugin.fileList[k];
                        if (!file.Contains(Common.TEXT("\\")) && file.EndsWith(Common.TEXT(".dll")))
                        {
                            // Replace strips every ".dll" in the name, e.g. "obs-foo.dll" becomes
                            // "obs-foo".
                            serverPlugin.pluginName = file.Replace(Common.TEXT(".dll"), "");
                            break;
                        }
                    }
                }
            }
        }

        public void sort()
        {
            // Order comes from ServerPlugin.CompareTo: an entry with isTop set comes before one
            // without it, and otherwise updateDate strings sort descending, e.g. "B" before "A".
            this.list.Sort();
        }

        /// <summary>
        /// 转为Json
        /// </summary>
        /// <returns>Json文本</returns>
        public string ToJson()
        {
            // With no list there is nothing to publish, so an empty string is returned instead of
            // JSON.
            if (list == null)
            {
                return "";
            }

            // The sort runs before the swap, so the named entry ends up first whatever its isTop
            // flag or date, and the entry it displaces takes its old slot rather than moving to
            // second.
            sort();

            for (int i = 0; i < this.list.Count; i++)
            {
                // Only the first entry with this folder name is moved, because the loop stops
                // after one swap.
                if (this.list[i].folderName.Equals("DanmuGraphicsCapture"))
                {
                    ServerPlugin serverPlugin = this.list[i];
                    this.list[i] = this.list[0];
                    this.list[0] = serverPlugin;
                    break;
                }
            }


            // A separate list is serialized, so entries without packages or a go-URL are left out
            // of the JSON but stay in this.list.
            ServerPluginList temp = new ServerPluginList();
            for (int i = 0; i < this.list.Count(); i++)
            {
                if (list[i] != null && (list[i].localPluginList.Count() > 0 || list[i].isGoUrl))
                {
                    //把md5扶正
                    for (int j = 0; j < list[i].localPluginList.Count(); j++)
                    {
                        // The md5 is rewritten on the shared LocalPlugin objects, so the
                        // upper-case text stays in memory after serialization.
                        list[i].localPluginList[j].md5 = list[i].localPluginList[j].md5.ToUpper();
                    }

                    temp.list.Add(list[i]);
                }
            }
            return JsonConvert.SerializeObject(temp);
        }

        /// <summary>
        /// 从Json中还原
        /// </summary>
        /// <param name="json">目标Json文本</param>
        /// <returns>类本体，或为空</returns>
        public static ServerPluginList Generate(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                ServerPluginList result = serializer.Deserialize(new JsonTextReader(sr), typeof(ServerPluginList)) as ServerPluginList;
                if (result != null)
                {
                    // Null items in the JSON array are removed, so sorting and lookups see only
                    // real entries.
                    result.list.RemoveAll(item => item == null);
                }
                return result;
            }
            catch (Exception e)
            {
                // Unlike the other Generate methods, this one shows the error in every build, not
                // only in DEBUG builds.
                Common.showError(e);
                return null;
            }
        }

        /// <summary>
        /// 数量
        /// </summary>
        /// <returns>大小</returns>
        public int Count()
        {
            if (list == null)
                return 0;

            return list.Count();
        }

        /// <summary>
        /// 根据Index查找
        /// </summary>
        /// <param name="index">目标</param>
        /// <returns>ServerPlugin,如果不存在,返回空</returns>
        public ServerPlugin GetServerPluginByIndex(int index)
        {
            if (list == null)
                return null;
            // Out-of-range indexes, including negatives, give null rather than an exception.
            if (index < 0 || list.Count() <= index)
                return null;

            return list[index];
        }

        /// <summary>
        /// 根据名字查找
        /// </summary>
        /// <param name="name">目标</param>
        /// <returns></returns>
        public ServerPlugin GetServerPluginByName(string name)
        {
            if (list == null)
                return null;

            if (string.IsNullOrEmpty(name))
                return null;

            foreach (var item in list)
            {
                // The == comparison is an exact, case-sensitive match, and the first match in the
                // current list order is returned.
                if (item.name == name)
                {
                    //找到可用插件
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据平台进行过滤
        /// </summary>
        /// <param name="platform">目标</param>
        /// <returns></returns>
        public ServerPluginList FilterPlatform(int platform)
        {
            ServerPluginList result = new ServerPluginList();

            foreach (var item in list)
            {
                // Keeps plugins whose platform list holds platform; the result shares the same
                // plugin objects.
                if (item.platformList.Contains(platform))
                {
                    result.list.Add(item);
                }
            }

            return result;
        }
    }

}
