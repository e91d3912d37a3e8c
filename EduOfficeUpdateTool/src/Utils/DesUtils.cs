using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EduOfficeUpdateTool.Utils
{
    public class DesUtils
    {
        /// <summary>
        /// DES (CBC, key and IV from the 8-byte key) of the UTF-8 text, as Base64.
        /// </summary>
        public static string DESEnCode(string text, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            using (var des = new DESCryptoServiceProvider { Key = keyBytes, IV = keyBytes })
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
