using System;
using System.Diagnostics;

namespace EduOfficeUpdateTool.Utils
{
    public class DsProcess
    {
        /// <summary>
        /// Whether a process of that exe name (WinWord.exe or WinWord) runs.
        /// </summary>
        public static bool IsProcessRun(string exeName)
        {
            var name = exeName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? exeName.Substring(0, exeName.Length - 4) : exeName;
            foreach (var p in Process.GetProcesses())
            {
                if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Kills every process of that name; 0 when done, -1 when one could not be killed.
        /// </summary>
        public static int DsKillProcess(string name)
        {
            var ret = 0;
            foreach (var p in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase))
                        p.Kill();
                }
                catch (Exception)
                {
                    ret = -1;
                }
            }
            return ret;
        }
    }
}
