/*
 * The update tool's log: one line with the time per call, in EduOfficeUpdateTool.log beside the
 * app data (AppData\DsCloudProduct1.0\).
 */
using System;
using System.IO;

namespace EduOfficeUpdateTool.Utils
{
    public class InfoLog
    {
        public static string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DsCloudProduct1.0\\EduOfficeUpdateTool.log";

        /// <summary>
        /// overwrite false appends the line; true starts the log anew.
        /// </summary>
        public static void Write(string msg, bool overwrite)
        {
            try
            {
                AnyToXml.Utils.FileHelper.CreateFilePath(LogPath);
                using (var sw = new StreamWriter(LogPath, !overwrite))
                {
                    sw.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, msg);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
