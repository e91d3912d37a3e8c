using System;
using ICSharpCode.SharpZipLib.Zip;

namespace EduOfficeUpdateTool.Utils
{
    public class ZipUtils
    {
        /// <summary>
        /// Unpacks zipPath into dir; 0 on success, 1 with the reason in err otherwise.
        /// </summary>
        public static int UnZipFile(string zipPath, string dir, ref string err)
        {
            try
            {
                new FastZip().ExtractZip(zipPath, dir, null);
                return 0;
            }
            catch (Exception e)
            {
                err = e.Message;
                return 1;
            }
        }
    }
}
