using System;
using System.Windows.Forms;

namespace EduOfficeUpdateTool
{
    internal static class Program
    {
        /// <summary>
        /// args: oss root url, school id, authorized version id, cloud path
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new EduOfficeUpdateToolForm(args));
        }
    }
}
