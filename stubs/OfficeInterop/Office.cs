/*
 * STAND-IN for Microsoft Office's interop assemblies (Microsoft.Office.Core,
 * Microsoft.Office.Interop.Word, Microsoft.Office.Interop.PowerPoint): Office is not on this
 * machine. It holds only what DsUploadUtil.UploadUtil uses. A document or presentation keeps its
 * content as text and writes it to the given path, so an upload has a real file. As in Office,
 * SaveAs moves the open document to the new path (FullName), while PowerPoint's SaveCopyAs and a
 * Word document's IPersistFile.Save with remember false write a copy and leave it where it is.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }
}

namespace Microsoft.Office.Interop.Word
{
    public class Document : IPersistFile
    {
        public string Content;
        public string FullName;

        public Document(string content)
        {
            Content = content;
        }

        public void SaveAs(string fileName)
        {
            File.WriteAllText(fileName, Content);
            FullName = fileName;
        }

        void IPersistFile.Save(string fileName, bool remember)
        {
            File.WriteAllText(fileName, Content);
            if (remember)
                FullName = fileName;
        }

        void IPersistFile.GetClassID(out Guid classId) { throw new NotSupportedException(); }
        int IPersistFile.IsDirty() { throw new NotSupportedException(); }
        void IPersistFile.Load(string fileName, int mode) { throw new NotSupportedException(); }
        void IPersistFile.SaveCompleted(string fileName) { throw new NotSupportedException(); }
        void IPersistFile.GetCurFile(out string fileName) { throw new NotSupportedException(); }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
    }

    public class Presentation
    {
        public string Content;
        public string FullName;

        public Presentation(string content)
        {
            Content = content;
        }

        public void SaveAs(string fileName, PpSaveAsFileType fileFormat, Microsoft.Office.Core.MsoTriState embedTrueTypeFonts)
        {
            File.WriteAllText(fileName, Content);
            FullName = fileName;
        }

        public void SaveCopyAs(string fileName, PpSaveAsFileType fileFormat, Microsoft.Office.Core.MsoTriState embedTrueTypeFonts)
        {
            File.WriteAllText(fileName, Content);
        }
    }
}
