/*
 * STAND-IN for Microsoft Office's interop assemblies (Microsoft.Office.Core,
 * Microsoft.Office.Interop.Word, Microsoft.Office.Interop.PowerPoint): Office is not on this
 * machine. It holds only what DsUploadUtil.UploadUtil uses. A document or presentation keeps its
 * content as text and SaveAs writes that content to the given path, so an upload has a real file.
 */
using System.IO;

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
    public class Document
    {
        public string Content;

        public Document(string content)
        {
            Content = content;
        }

        public void SaveAs(string fileName)
        {
            File.WriteAllText(fileName, Content);
        }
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

        public Presentation(string content)
        {
            Content = content;
        }

        public void SaveAs(string fileName, PpSaveAsFileType fileFormat, Microsoft.Office.Core.MsoTriState embedTrueTypeFonts)
        {
            File.WriteAllText(fileName, Content);
        }
    }
}
