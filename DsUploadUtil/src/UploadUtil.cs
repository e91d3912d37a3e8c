/*
 * Saves copies of Word documents or PowerPoint presentations to the temp folder, optionally zips
 * them, and passes the file path to a pluggable UploadBehavior. The document overloads save a copy
 * to <temp>\<guid>.docx or .pptx, so the open document stays where it is, and pass that path, plus a matching .zip path, to the path-based
 * overload. That overload zips when asked and calls the basic overload, which checks the file and
 * delegates to the behavior. The behavior must be set through the constructor or
 * SetUploadBehavior, or the basic overload returns 3. Codes: 0 success, 1 missing arguments, 2
 * file not found, 3 no behavior, 4 failure, 5 zip failure.
 */
using System;
using System.Collections.Generic;
using DsUploadUtil.Utils;
using Office = Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace DsUploadUtil
{
    public class UploadUtil
    {
        /// <summary>
        /// Strategy that performs the actual transfer; it may be null, in which case the basic
        /// overload returns 3.
        /// </summary>
        private DsUploadUtil.Behaviors.UploadBehavior _uploadBehavior;
        public UploadUtil()
        {
            this._uploadBehavior = null;
        }
        public UploadUtil(DsUploadUtil.Behaviors.UploadBehavior uploadBehavior)
        {
            this._uploadBehavior = uploadBehavior;
        }

        public void SetUploadBehavior(DsUploadUtil.Behaviors.UploadBehavior uploadBehavior)
        {
            this._uploadBehavior = uploadBehavior;
        }

        /// <summary>
        /// Every other overload ends here: it validates the inputs, then delegates to the behavior
        /// and folds any nonzero behavior result into 4.
        /// </summary>
        public int PerformUpload(string url, string filePath,
                        ref string errorMessage, ref string result,
                        string extraInfos = "", bool useCookie = false, string cookie = "")
        {
            // On codes 1 and 2 errorMessage is replaced outright, whereas exceptions below append
            // to it after a carriage return.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(filePath))
            {
                errorMessage = "ERROR_NULL_PARAMETERS";
                return 1;
            }
            if (!File.Exists(filePath))
            {
                errorMessage = "ERROR_FILE_NOT_EXISTS";
                return 2;
            }
            var ret = 0;
            try
            {
                // With no behavior the call returns 3 and errorMessage keeps whatever it held.
                if (this._uploadBehavior == null)
                {
                    return 3;
                }
                // extraInfos, useCookie and cookie pass through unchanged; HttpUpload returns 4
                // when extraInfos is empty, so callers using it must supply form data.
                var uploadRes = _uploadBehavior.Upload(url, filePath,
                    ref errorMessage, ref result,
                    extraInfos, useCookie, cookie);
                if (uploadRes != 0)
                {
                    ret = 4;
                }
            }
            catch (Exception e)
            {
                ret = 4;
                errorMessage = errorMessage + "\r" + e.Message;
            }
            return ret;
        }


        /// <summary>
        /// Short Word overload: it always saves to a fresh GUID-named .docx and passes an empty
        /// extraInfos down the chain.
        /// </summary>
        public int PerformUpload(Word.Document document, string url,
                        ref string errorMessage, ref string result,
                        bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (document == null || string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return 1;
            }

            int ret;
            var tempPath = Path.GetTempPath();
            // Adds a trailing backslash when missing, so the file name is joined as its own path
            // segment rather than glued onto the folder name.
            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
            var guid = Guid.NewGuid();
            // The document and zip paths share one stem, for example <temp>\<guid>.docx and
            // <temp>\<guid>.zip, so the zip sits next to the file it packs.
            var officeFilePath = tempPath + guid + ".docx";
            var officeZipPath = tempPath + guid + ".zip";
            try
            {
                // 保存文件
                ((IPersistFile)document).Save(officeFilePath, false);
                // 上传文件
                ret = PerformUpload(url, officeFilePath, officeZipPath,
                            ref errorMessage, ref result,
                            "", useCookie, cookie, createZip);
            }
            catch (Exception e)
            {
                // Exceptions from SaveAs or from the upload chain become code 4, with the message
                // appended after a carriage return.
                errorMessage = errorMessage + "\r" + e.Message;
                ret = 4;
            }
            return ret;
        }


        /// <summary>
        /// Same flow as the short Word overload, but it saves a .pptx in PowerPoint's default
        /// format.
        /// </summary>
        public int PerformUpload(PowerPoint.Presentation presentation, string url,
                        ref string errorMessage, ref string result,
                        bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (presentation == null || string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return 1;
            }

            int ret;
            var tempPath = Path.GetTempPath();
            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
            var guid = Guid.NewGuid();
            var officeFilePath = tempPath + guid + ".pptx";
            var officeZipPath = tempPath + guid + ".zip";
            try
            {
                // 保存文件
                presentation.SaveCopyAs(officeFilePath, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                // 上传文件
                ret = PerformUpload(url, officeFilePath, officeZipPath,
                            ref errorMessage, ref result,
                            "", useCookie, cookie, createZip);
            }
            catch (Exception e)
            {
                errorMessage = errorMessage + "\r" + e.Message;
                ret = 4;
            }
            return ret;
        }


        /// <summary>
        /// Guid-aware Word overload. An empty guid makes a fresh name and saves. A given guid
        /// reuses &lt;temp&gt;\&lt;guid&gt;.docx and saves over it only when createOfficeFile is
        /// true. Example: guid abc with createOfficeFile false and no &lt;temp&gt;\abc.docx returns
        /// 4 without uploading.
        /// </summary>
        public int PerformUpload(Word.Document document, string url,
                        ref string errorMessage, ref string result,
                        string guid = "", bool createOfficeFile = false,
                        string extraInfos = "", bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (document == null || string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return 1;
            }

            int ret;
            var tempPath = Path.GetTempPath();
            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
            // A non-empty guid makes the file name repeatable across calls, which is what lets the
            // branch below find a file saved by an earlier call.
            var fileGuid = string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid;
            var officeFilePath = tempPath + fileGuid + ".docx";
            var officeZipPath = tempPath + fileGuid + ".zip";
            try
            {
                // 保存文件
                if (string.IsNullOrEmpty(guid))
                {
                    ((IPersistFile)document).Save(officeFilePath, false);
                }
                else
                {
                    if (createOfficeFile)
                    {
                        ((IPersistFile)document).Save(officeFilePath, false);
                    }
                    else if (!File.Exists(officeFilePath))
                    {
                        // This code 4 leaves errorMessage unchanged, unlike the exception path.
                        return 4;
                    }
                }
                // 上传文件
                ret = PerformUpload(url, officeFilePath, officeZipPath,
                            ref errorMessage, ref result,
                            extraInfos, useCookie, cookie, createZip);
            }
            catch (Exception e)
            {
                errorMessage = errorMessage + "\r" + e.Message;
                ret = 4;
            }
            return ret;
        }


        /// <summary>
        /// PowerPoint counterpart of the guid-aware Word overload, with the same save-or-reuse
        /// rules applied to &lt;temp&gt;\&lt;guid&gt;.pptx.
        /// </summary>
        public int PerformUpload(PowerPoint.Presentation presentation, string url,
                        ref string errorMessage, ref string result,
                        string guid = "", bool createOfficeFile = false,
                        string extraInfos = "", bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (presentation == null || string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return 1;
            }

            int ret;
            var tempPath = Path.GetTempPath();
            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
            var fileGuid = string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid;
            var officeFilePath = tempPath + fileGuid + ".pptx";
            var officeZipPath = tempPath + fileGuid + ".zip";
            try
            {
                // 保存文件
                if (string.IsNullOrEmpty(guid))
                {
                    presentation.SaveCopyAs(officeFilePath, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                }
                else
                {
                    if (createOfficeFile)
                    {
                        presentation.SaveCopyAs(officeFilePath, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                    }
                    else if (!File.Exists(officeFilePath))
                    {
                        return 4;
                    }
                }
                // 上传文件
                ret = PerformUpload(url, officeFilePath, officeZipPath,
                            ref errorMessage, ref result,
                            extraInfos, useCookie, cookie, createZip);
            }
            catch (Exception e)
            {
                errorMessage = errorMessage + "\r" + e.Message;
                ret = 4;
            }
            return ret;
        }

        /// <summary>
        /// Path-based overload shared by every document overload. With createZip true it packs
        /// officeFilePath into officeZipPath and uploads the zip instead; otherwise it uploads
        /// officeFilePath as is. officeFilePath is not checked here, and the basic overload reports
        /// a missing file as 2.
        /// </summary>
        public int PerformUpload(string url, string officeFilePath, string officeZipPath, 
                        ref string errorMessage, ref string result,
                        string extraInfos = "", bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return 1;
            }
            int ret;
            var realPath = officeFilePath;
            try
            {
                // The loop body runs exactly once, since every path ends in break; break serves as
                // an early exit so that a zip failure skips the upload and returns 5.
                while (true)
                {
                    if (createZip)
                    {
                        // 创建压缩文件
                        var filesToZip = new List<string> { officeFilePath };
                        // A one-element file list is passed, and a false result from CompressMulti
                        // becomes code 5.
                        if (!ZipUtils.CompressMulti(filesToZip, officeZipPath, false))
                        {
                            ret = 5;
                            break;
                        }
                        // From here on the upload sends the zip, and the original document file
                        // itself is not sent.
                        realPath = officeZipPath;
                    }
                    // 上传文件
                    ret = PerformUpload(url, realPath,
                        ref errorMessage, ref result,
                        extraInfos, useCookie, cookie);
                    if (ret != 0)
                    {
                        break;
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                errorMessage = errorMessage + "\r" + e.Message;
                ret = 4;
            }
            return ret;
        }


        /// <summary>
        /// Returns the server's response text instead of a code, and an empty string on missing
        /// arguments, a missing reused file or an exception. The code from the upload chain is
        /// ignored, so a failed upload yields whatever text the behavior left in result; for
        /// HttpUpload that is the empty start value.
        /// </summary>
        public string PerformUpload(PowerPoint.Presentation presentation, string url, 
                        ref string errorMessage, 
                        string guid = "", bool createOfficeFile = false, 
                        string extraInfos = "", bool useCookie = false, string cookie = "", bool createZip = false)
        {
            if (presentation == null || string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + "\rERROR_NULL_PARAMETERS";
                return String.Empty;
            }
            var tempPath = Path.GetTempPath();
            tempPath += tempPath.EndsWith("\\") ? "" : "\\";
            var fileGuid = string.IsNullOrEmpty(guid) ? Guid.NewGuid().ToString() : guid;

            var officeFilePath = tempPath + fileGuid + ".pptx";
            var officeZipPath = tempPath + fileGuid + ".zip";

            string result;
            try
            {
                #region 保存文件
                // 保存文件
                if (string.IsNullOrEmpty(guid))
                {
                    presentation.SaveCopyAs(officeFilePath, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                }
                else
                {
                    if (createOfficeFile)
                    {
                        presentation.SaveCopyAs(officeFilePath, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                    }
                    else if (!File.Exists(officeFilePath))
                    {
                        return String.Empty;
                    }
                }
                #endregion

                // result must be definitely assigned before it can be passed by ref, and this
                // empty value is what comes back if the behavior never writes it.
                result = String.Empty;
                PerformUpload(url, officeFilePath, officeZipPath, 
                    ref errorMessage, ref result,
                    extraInfos, useCookie, cookie, createZip);
            }
            catch (Exception e)
            {
                errorMessage = errorMessage + "\r" + e.Message;
                return String.Empty;
            }
            return result;
        }
    }
}
