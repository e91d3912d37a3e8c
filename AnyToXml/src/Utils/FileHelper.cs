/*
 * Provides file-system helpers. It checks a file's MD5 against an expected hex string and creates
 * the folders on a path. It copies one file, a folder's files or a whole folder tree, and reads
 * the last line before the first empty one in a text file. Paths are split and joined on
 * backslashes only. FileToXmlFile calls CreateFilePath before saving, and CopyFile and CopyDir
 * build on CreateDirPath and CopyFiles.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AnyToXml.Utils
{
    public class FileHelper
    {
        /// <summary>
        /// 判断文件的MD5值是否与指定的code相同
        /// </summary>
        public static bool IsValidFile(string filepath, string code)
        {
            bool isEqual = false;
            // Returns true only when the MD5 of the file's bytes, as uppercase hex without dashes,
            // equals code exactly. Hash bytes 0A and 1B become "0A1B", so a lowercase code never
            // matches. Any exception, such as a missing file, returns false.
            MD5CryptoServiceProvider md5Csp =
                 new MD5CryptoServiceProvider();
            try
            {
                FileStream fs = new
                 FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byte[] hash = md5Csp.ComputeHash(fs);
                fs.Close();
                string byte2String = BitConverter.ToString(hash).Replace("-", "");
                if (byte2String == code)
                {
                    isEqual = true;
                }
            }
            catch (Exception)
            {
            }
            return isEqual;
        }

        /// <summary>
        /// 创建文件路径
        /// </summary>
        public static bool CreateFilePath(string filepath)
        {
            bool ret = false;
            try
            {
                // Takes everything before the last backslash as the folder. C:\out\a\b.xml gives
                // C:\out\a, which is created level by level as C:\, C:\out\ and then C:\out\a\. A
                // path with no backslash makes Substring throw, and the method returns false.
                string dirPath = filepath.Substring(0, filepath.LastIndexOf('\\'));
                // If a file already has the folder's name, nothing is created and the result is
                // still true.
                if (File.Exists(dirPath))
                {
                    ret = true;
                }
                else
                {
                    string[] dirs = dirPath.Split(new char[] { '\\' });
                    dirPath = "";
                    foreach (var dir in dirs)
                    {
                        dirPath = dirPath + dir + "\\";
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }
                    }
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Like CreateFilePath, but treats the whole argument as a folder path and creates each
        /// missing level in turn. Exceptions give false.
        /// </summary>
        public static bool CreateDirPath(string dirpath)
        {
            bool ret = false;
            try
            {
                if (File.Exists(dirpath))
                {
                    ret = true;
                }
                else
                {
                    string[] dirPath = dirpath.Split(new char[] { '\\' });
                    string tmpPath = "";
                    foreach (var dir in dirPath)
                    {
                        tmpPath = tmpPath + dir + "\\";
                        if (!Directory.Exists(tmpPath))
                        {
                            Directory.CreateDirectory(tmpPath);
                        }
                    }
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        public static bool CopyFile(string strSourceFilePath, string strDestinationFilePath)
        {
            try
            {
                if (!File.Exists(strSourceFilePath))
                {
                    return false;//源文件路径不存在
                }
                // strDestinationFilePath is a folder, and the source file name is appended to it.
                // D:\in\a.txt copied to E:\bak lands at E:\bak\a.txt, overwriting any existing
                // file. Every failure returns false without detail.
                if (!CreateDirPath(strDestinationFilePath))
                {
                    return false;//创建路径失败
                }
                string strDestinationFileNameAndPath = strDestinationFilePath +
                    (strDestinationFilePath.EndsWith("\\") ? "" : "\\") +
                    strSourceFilePath.Substring(strSourceFilePath.LastIndexOf("\\") + 1);
                File.Copy(strSourceFilePath, strDestinationFileNameAndPath, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取文件的最后一行
        /// </summary>
        public static int ReadLastLine(string filePath, ref string lastLine, ref string errorMessage)
        {
            // A missing file is reported as ErrorNullParameters (1), not ErrorFileNotExists.
            if (!File.Exists(filePath))
            {
                errorMessage = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }

            int ret = (int)EnumErrorCode.ErrorSucc;
            FileStream fs = null;
            StreamReader sr = null;
            string strLine = string.Empty;
            try
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs, Encoding.UTF8);
                // Stops at end of file or at the first empty line, so for lines a, b, empty, c the
                // result is b. If the first line is empty, lastLine keeps the caller's value.
                while (!string.IsNullOrEmpty(strLine = sr.ReadLine()))
                {
                    lastLine = strLine;
                }
            }
            catch (Exception e)
            {
                ret = (int)EnumErrorCode.ErrorOther;
                // The exception text is appended to errorMessage after a carriage return rather
                // than replacing it.
                errorMessage += "\r" + e.Message;
            }
            finally
            {
                if (sr != null) { sr.Dispose(); }
                if (fs != null) { fs.Close(); }
            }
            return ret;
        }

        /// <summary>
        /// 复制文件夹下的全部文件到指定的文件夹下
        /// </summary>
        public static bool CopyFiles(string SourceDir, string DestDir)
        {
            // Copies only the files directly in SourceDir, overwriting existing ones. The
            // destination name is the file path with SourceDir's length cut off, so with SourceDir
            // C:\s\ the file C:\s\x.txt goes to DestDir\x.txt. Exceptions are not caught here;
            // otherwise the result is true.
            string[] Files = Directory.GetFiles(SourceDir);
            for (int j = 0; j < Files.Length; j++)
            {
                File.Copy(Files[j], DestDir + (DestDir.EndsWith("\\") ? "" : "\\") + Files[j].Substring(SourceDir.Length), true);
            }
            return true;//复制完成返回true      
        }

        /// <summary>
        /// 复制文件夹（及文件夹下所有子文件夹和文件）
        /// </summary>
        public static bool CopyDir(string SourceDir, string DestDir)
        {
            // Returns false if SourceDir does not exist. Files are copied before recursing into
            // each subfolder, whose source and target paths are passed with a trailing backslash.
            // One failing subfolder makes the overall result false, but the rest are still copied.
            DirectoryInfo sourceDirInfo = new DirectoryInfo(SourceDir);
            DirectoryInfo destDirInfo = new DirectoryInfo(DestDir);
            if (sourceDirInfo.Exists)
            {
                if (!destDirInfo.Exists)
                {
                    destDirInfo.Create();
                }
                if (CopyFiles(SourceDir, DestDir))//先处理文件，再处理子目录
                {
                    string[] Dirs = Directory.GetDirectories(SourceDir);
                    bool result = true;//先声明一个结果变量
                    for (int j = 0; j < Dirs.Length; j++)
                    {
                        if (!CopyDir(Dirs[j] + "\\", DestDir + (DestDir.EndsWith("\\") ? "" : "\\") + Dirs[j].Substring(SourceDir.Length) + "\\"))        //递归处理
                        {
                            result = false;
                        }
                    }
                    return result;
                }
            }
            return false;
        }
    }
}
