using System;

namespace EduOfficeUpdateTool.Utils
{
    public class StringUtils
    {
        /// <summary>
        /// How many times c occurs in s (-1 when none or on error); rest is s without them.
        /// </summary>
        public static int GetCharLength(string s, char c, ref string rest)
        {
            try
            {
                rest = s.Replace(c.ToString(), "");
                var count = s.Length - rest.Length;
                return count > 0 ? count : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
