using System;
using System.IO;
using System.Security.Cryptography;

namespace update.Tools
{
    public static class LabMD5
    {
        /// <summary>
        /// Lower-case hex MD5 of the file; null with errMsg set when the file cannot be read.
        /// </summary>
        public static string GenerateFileMD5(string path, out string errMsg)
        {
            errMsg = "";
            try
            {
                using (var md5 = MD5.Create())
                using (var fs = File.OpenRead(path))
                {
                    return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return null;
            }
        }
    }
}
