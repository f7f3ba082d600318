/*
 * Static file-system helpers for writing bytes or text, listing files and subfolders, copying one
 * file or a whole folder tree, and replacing a file's text by regex. The methods share no state
 * and can be called in any order. They handle failure differently: Write returns false,
 * ListSubFiles returns null for a missing folder, getAllSubFolder returns null for an empty name,
 * CopyFolderWhole rethrows a plain Exception, and the rest let exceptions through.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CalabashAdv.Utils
{
    public class FileUtils
    {
        public static Boolean Write(string filePath, string content, string charset = "UTF-8")
        {
            // Encoding.GetEncoding runs outside the try, so an unknown charset name throws instead
            // of returning false.
            byte[] data = Encoding.GetEncoding(charset).GetBytes(content);
            return Write(filePath, data, charset);
        }
        public static Boolean Write(string filePath, byte[] data, string charset = "UTF-8")
        {
            FileStream fileStream;
            try
            {
                // FileMode.Create makes a new file or truncates an existing one, so old contents
                // are fully replaced. A missing directory or a locked file makes this throw, which
                // yields false.
                using (fileStream = new FileStream(filePath, FileMode.Create))
                {
                    fileStream.Write(data, 0, data.Length);
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        // 列出指定目录下的所有文件
        public static System.IO.FileInfo[] ListSubFiles(string folderName)
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(folderName);
            if (dir == null || dir.Exists == false)
            {
                // Only top-level files are returned. A missing folder gives null rather than an
                // empty array, so callers must check for null.
                return null;
            }
            return dir.GetFiles();
        }

        public static void Copy(string sourceFileName, string destFileName)
        {
            FileInfo fileinfo = new FileInfo(destFileName);

            if (!fileinfo.Directory.Exists)
            {
                fileinfo.Directory.Create();
            }
            // The existing destination is deleted before the source is checked, so a missing
            // source leaves no file at the destination and raises no error.
            if (fileinfo.Exists)
            {
                fileinfo.Delete();
            }
            if (File.Exists(sourceFileName))
            {
                File.Copy(sourceFileName, destFileName);
            }
        }

        /// <summary>
        /// 获取该文件下一级的所有文件夹
        /// </summary>
        /// <param name="folderFullName"></param>
        /// <returns></returns>
        public static DirectoryInfo[] getAllSubFolder(string folderFullName)
        {
            // A null or empty name gives null. A folder that does not exist is not checked for and
            // makes GetDirectories throw.
            if (string.IsNullOrEmpty(folderFullName))
            {
                return null;
            }
            //更目录
            DirectoryInfo folder = new DirectoryInfo(folderFullName);

            // 一级文件目录
            DirectoryInfo[] DirSub = folder.GetDirectories();

            return DirSub;
        }

        /// <summary>    
        /// 复制文件夹及文件    
        /// </summary>    
        /// <param name="sourceFolderFullName">原文件夹名</param>    
        /// <param name="targetFolderFullName">目标文件夹名</param>    
        public static void CopyFolderWhole(string sourceFolderFullName, string targetFolderFullName)
        {
            // The target gets a trailing separator so names can be appended by plain
            // concatenation: "D:\out" becomes "D:\out\", and file "a.txt" is copied to
            // "D:\out\a.txt". An empty target fails on index -1.
            try
            {
                //如果目标路径不是以文件夹形式结尾，则自动添加文件夹。    
                if (targetFolderFullName[targetFolderFullName.Length - 1] != Path.DirectorySeparatorChar)
                    targetFolderFullName += Path.DirectorySeparatorChar;
                //如果目标文件夹不存在，则创建。    
                if (!Directory.Exists(targetFolderFullName))
                {
                    Directory.CreateDirectory(targetFolderFullName);
                }
                //得到原文件根目录下的所有文件。		
                string[] fileList = Directory.GetFileSystemEntries(sourceFolderFullName);
                foreach (string file in fileList)
                {
                    //如果源文件为文件夹，则递归复制此文件。    
                    if (Directory.Exists(file))
                    {
                        // Subfolders recurse with the target extended by the folder's name, which
                        // keeps the tree shape. Files are copied with overwrite on.
                        CopyFolderWhole(file, targetFolderFullName + Path.GetFileName(file));
                    }
                    else
                    {
                        //创建目标文件。    
                        System.IO.File.Copy(file, targetFolderFullName + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including one raised by a nested call, is replaced by a new
                // Exception with no message and no inner exception.
                throw new Exception();
            }
        }

        public static void ReplaceFileContent(String filePath, String sourceString, String targetString)
        {
            String cfgContent = File.ReadAllText(filePath);
            // sourceString is a regular expression and targetString a replacement pattern, so
            // characters such as '.' or '$' have regex meaning. For example, pattern "port=\d+"
            // with "port=80" rewrites every match. The whole file is read into memory and written
            // back.
            String newCfgContent = Regex.Replace(cfgContent, sourceString, targetString);
            File.WriteAllText(filePath, newCfgContent);
        }
    }
}
