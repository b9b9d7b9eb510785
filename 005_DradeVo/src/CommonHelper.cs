/*
 * Static helpers for an upload service: they pick an upload directory on the NTFS fixed drive with
 * the most free space, find a free TCP port, compute a file's MD5, and read a drive's free space.
 * PackageInfo holds one package's size and progress. The first three helpers do not throw. Any
 * exception is appended to a dated file in the application's log folder and replaced by a
 * fallback: the field is left unchanged, or the method returns 0 or null. uploadDir stays null
 * until GetValidDrive succeeds.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Drawing;
using System.IO.Pipes;
using System.Security.Principal;
using static System.Net.Mime.MediaTypeNames;

namespace DradeVo
{
    public class CommonHelper
    {
        public const string          UploadDir        = "opgames";//文件上传驱动器目录
        public static StreamWriter   sw;
        public static PackageInfo[]  Packages;
        public static string         icoName          = "ico.png";
        public static JArray         ja;
        /// <summary>
        /// Set only by GetValidDrive, to a path ending in a backslash.
        /// </summary>
        public static string         uploadDir;
        public static string         isNotifyClient   = "1";
        public static string         pipeServerName   = ".";
        public static string         mess;


        /// <summary>
        /// 查找可用的上传磁盘
        /// </summary>
        public static void GetValidDrive()
        {
            try
            {
                //将所有NTFS的固定盘符按照可用空间从大到小进行排列
                var allDrive = DriveInfo.GetDrives();
                // IsReady is checked first. The && short-circuits, so DriveFormat and free space
                // are never read on a drive that is not ready, where reading them throws.
                var validDrive = allDrive.Where(r => r.IsReady && r.DriveType == DriveType.Fixed && r.DriveFormat == "NTFS").OrderByDescending(x => x.AvailableFreeSpace);
                var selectedDrive = validDrive?.FirstOrDefault();
                if (selectedDrive != null)
                {
                    // Drive names already end in a separator. For example, "D:\" + "opgames" +
                    // "\\" gives "D:\opgames\".
                    uploadDir = selectedDrive.Name + UploadDir + "\\";
                }
                else
                {
                    // When no drive qualifies, uploadDir keeps its previous value.
                    File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "上传文件项返回任意盘符错\n");
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "GetValidDrive异常：" + ex + "\n");
            }
        }
        /// <summary>
        /// 查找可用的服务器端口
        /// </summary>
        /// <returns></returns>
        public static int GetAvailablePort(int startport)
        {
            try
            {
                // 获取端口   
                PortUtil port = new PortUtil();
                return port.GetUnusedPort(startport, PortType.Tcp);

            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "GetAvailablePort异常：" + ex + "\n");

                // 0 means no port was found, so callers must check for it before binding.
                return 0;
            }//startport为要起始的端口号 
        }

        /// <summary>获取文件MD5.
        /// </summary>
        /// <param name="filePath">文件路径.</param>
        public static string GetFileMd5(string filePath)
        {
            try
            {
                using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The hash covers the whole file, streamed from the start.
                byte[] retVal = md5.ComputeHash(fs);
                fs.Close();
                // Each byte becomes two hex digits joined by dashes. For example, 0xAB,0x01 gives
                // "AB-01", which becomes "ab01". An MD5 result is always 32 lowercase characters.
                return BitConverter.ToString(retVal).Replace("-", "").ToLower();
            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-log.txt", "GetFileMd5异常：" + ex + "\n");

                // Returns null for any failure, such as a missing or locked file.
                return null;
            }
        }

        /// <summary>
        /// 检查磁盘空间是否够用
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public static long GetAvailableFreeSpaceOnDisk(string drive)
        {
            try
            {
                // The constructor throws ArgumentException for a name it cannot read as a drive.
                // That case is caught below. Other exceptions still reach the caller.
                DriveInfo info = new DriveInfo(drive);
                if (info.IsReady == true)
                {
                    return info.AvailableFreeSpace;
                }
                else
                {
                    // A drive that is not ready reports 0, the same value as a full disk.
                    return 0;
                }
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Mutable progress record for one package. Its numeric counters start at zero. Size and
    /// uploaded bytes are held both as numbers and as separate string properties.
    /// </summary>
    public class PackageInfo
    {
        public double         PackageSize { get; set; } = 0;
        public string         GameName { get; set; }
        public double         Progress { get; set; } = 0;
        public string         PackageName { get; set; }
        public long           UplodedBytes { get; set; } = 0;
        public int            UploadedFiles { get; set; } = 0;
        public string         Version { get; set; }
        public string         PackageSizeMB { get; set; }
        public string         Icon { get; set; }
        public string         UplodedBytesMB { get; set; }
        public int            IsUploading { get; set; } = 0;
        public int            ExpStatus { get; set; } = 0;
        public string         UpFileInfo { get; set; }
        public string         UploadSpeed { get; set; }
        public string         OverTime { get; set; }
    }
}
