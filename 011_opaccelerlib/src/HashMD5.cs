using System;
using System.IO;
using System.Security.Cryptography;

namespace opaccelerlib
{
  /// <summary>
  /// A file's MD5 as lowercase hex, the file opened with the given access and sharing (so one still held by a
  /// downloader can be read).
  /// </summary>
  public class HashMD5
  {
    public static HashMD5 Create() => new HashMD5();

    public string CalculateMD5(string path, FileAccess access, FileShare share)
    {
      using var file = new FileStream(path, FileMode.Open, access, share);
      return Convert.ToHexStringLower(MD5.HashData(file));
    }
  }
}
