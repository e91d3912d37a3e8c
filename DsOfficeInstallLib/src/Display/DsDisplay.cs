/*
 * Writes one console line per install result: the scheme id, a success or failure word, and the
 * error message when one is given.
 */
using System;

namespace DsOfficeInstallLib.Display
{
    internal class DsDisplay : IDisplay
    {
        public void Display(string schemeId, bool installSucceded, string errMsg)
        {
            Console.WriteLine("学科=>{0}: 安装{1}{2}", schemeId, installSucceded ? "成功" : "失败",
                string.IsNullOrEmpty(errMsg) ? "" : ",信息如下=>" + errMsg);
        }
    }
}
