using System;

namespace EduOfficeUpdateTool.Utils
{
    public class CompareUtil
    {
        /// <summary>
        /// Compares one index.txt line (id:versionId:version:file:md5:code) with what is installed.
        /// 1: the line is for id/versionId and its version is newer than versionCode; 2: it is for
        /// them but not newer; 0: it is for something else; -1: the line cannot be read.
        /// </summary>
        public static int CompareVersion(string line, string id, string versionId, string versionCode, string splitMark, ref string err)
        {
            try
            {
                var arr = line.Split(Convert.ToChar(splitMark));
                if (arr[0] != id || arr[1] != versionId)
                    return 0;
                var newParts = arr[2].Split('.');
                var oldParts = string.IsNullOrEmpty(versionCode) ? new string[0] : versionCode.Split('.');
                for (var i = 0; i < Math.Max(newParts.Length, oldParts.Length); i++)
                {
                    var n = i < newParts.Length ? long.Parse(newParts[i]) : 0;
                    var o = i < oldParts.Length ? long.Parse(oldParts[i]) : 0;
                    if (n != o)
                        return n > o ? 1 : 2;
                }
                return 2;
            }
            catch (Exception e)
            {
                err = e.Message;
                return -1;
            }
        }
    }
}
