/*
 * Computes one combined MD5 for a set of files. The two string overloads turn either relative
 * paths joined to a folder or full paths into FileInfo objects, and pass them to the FileInfo
 * overload. That overload sorts the files by full path, then joins each file's hash text in that
 * order, and hashes the joined text once more. Because of the sort, listing the same files in a
 * different order gives the same result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalabashTools;
using OBSToolsLibs;

namespace PluginInfo
{
    public class PluginBLL
    {

        /// <summary>
        /// 根据列出的文件的路径返回md5
        /// </summary>
        /// <param name="fileList">相对于目录的文件列表</param>
        /// <param name="folderPath">文件所在的目录地址</param>
        /// <returns>md5</returns>
        public static string GetMd5(List<string> fileList, string folderPath)
        {
            List<FileInfo> files = new List<FileInfo>();
            foreach (var item in fileList)
            {
                // Path.Combine joins each relative entry to the folder; an entry that is itself a
                // rooted path replaces the folder.
                files.Add(new FileInfo(Path.Combine(folderPath, item)));
            }

            return GetMd5(files);
        }

        /// <summary>
        /// 根据列出的文件的地址返回md5
        /// </summary>
        /// <param name="fileList">文件地址列表</param>
        /// <returns>md5</returns>
        public static string GetMd5(List<string> fileList)
        {
            List<FileInfo> files = new List<FileInfo>();
            foreach (var item in fileList)
            {
                FileInfo file = new FileInfo(item);
                if (file == null)
                {
                    continue;
                }

                files.Add(file);
            }

            return GetMd5(files);
        }

        /// <summary>
        /// 根据列出的文件返回MD5
        /// </summary>
        /// <param name="fileList">文件列表</param>
        /// <returns>md5</returns>
        public static string GetMd5(List<FileInfo> fileList)
        {
            string md5 = "";
            FileInfo swapFile = null;
            int length = fileList.Count;
            // 排序
            for (; length > 0; length--)
            {
                // Bubble sort on FullName that reorders the caller's list in place; each pass
                // carries the largest remaining name to the end, e.g. [b.dll, a.dll] becomes
                // [a.dll, b.dll].
                for (int i = 0; i < length - 1; ++i)
                {
                    if (fileList[i].FullName.CompareTo(fileList[i + 1].FullName) > 0) //以文件名来排序
                    {
                        swapFile = fileList[i];
                        fileList[i] = fileList[i + 1];
                        fileList[i + 1] = swapFile;
                    }
                }
            }

            for (int i = 0; i < fileList.Count(); i++)
            {
                FileInfo file = fileList[i];
                if (file == null)
                {
                    continue;
                }
                string path = file.FullName;
                // The per-file hash texts are joined in sorted order, e.g. hashA + hashB, and only
                // this joined string is hashed for the result.
                md5 += MD5.Md5File(path);
                Log.Write("md5: " + path + ":" + MD5.Md5File(path));
            }

            Log.Write("md5 final: " + md5 + ":" + MD5String.md5(md5));

            // An empty file list hashes the empty string, so it still returns a value rather than
            // failing.
            return MD5String.md5(md5);
        }
    }
}
