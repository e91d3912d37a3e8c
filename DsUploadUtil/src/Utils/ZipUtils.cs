using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DsUploadUtil.Utils
{
    public class ZipUtils
    {
        /// <summary>
        /// Packs the files, each under its own name, into zipPath; false when one is missing or
        /// the zip cannot be written. keepFolders true keeps each file's folder path in the zip.
        /// </summary>
        public static bool CompressMulti(List<string> files, string zipPath, bool keepFolders)
        {
            try
            {
                using (var zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    foreach (var file in files)
                    {
                        var name = keepFolders ? ZipEntry.CleanName(file) : Path.GetFileName(file);
                        zip.PutNextEntry(new ZipEntry(name) { DateTime = File.GetLastWriteTime(file) });
                        using (var fs = File.OpenRead(file))
                        {
                            fs.CopyTo(zip);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
