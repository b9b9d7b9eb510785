using System;
using System.IO;
using Serilog;

namespace opaccelerlib
{
  /// <summary>
  /// Folder and file chores that must not stop at the first file in use: failures are logged or reported and
  /// the rest goes on.
  /// </summary>
  public static class DirectoryHelper
  {
    /// <summary>
    /// Deletes every file and subfolder of the folder and, with <paramref name="deleteRoot"/>, the folder
    /// itself; a file that cannot be deleted (in use, denied) is logged and left.
    /// </summary>
    public static void DeleteFolder(string path, bool deleteRoot = true)
    {
      if (!Directory.Exists(path)) return;
      foreach (var file in Directory.GetFiles(path))
      {
        try
        {
          File.SetAttributes(file, FileAttributes.Normal);
          File.Delete(file);
        }
        catch (Exception ex)
        {
          Log.Warning($"delete {file} failed: {ex.Message}");
        }
      }
      foreach (var dir in Directory.GetDirectories(path))
        DeleteFolder(dir, true);
      if (!deleteRoot) return;
      try
      {
        Directory.Delete(path, false);
      }
      catch (Exception ex)
      {
        Log.Warning($"delete {path} failed: {ex.Message}");
      }
    }

    /// <summary>
    /// True for a drive or file-system root ("C:\", "/"), relative paths taken from the current directory.
    /// </summary>
    public static bool IsRootPath(string path)
    {
      var full = Path.GetFullPath(path);
      return string.Equals(Trim(full), Trim(Path.GetPathRoot(full)), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when either folder is the other or lies inside it.
    /// </summary>
    public static bool IsNested(string path1, string path2)
    {
      var a = Trim(Path.GetFullPath(path1)) + Path.DirectorySeparatorChar;
      var b = Trim(Path.GetFullPath(path2)) + Path.DirectorySeparatorChar;
      return a.StartsWith(b, StringComparison.OrdinalIgnoreCase) || b.StartsWith(a, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies a file that another program may still be writing (a live log), overwriting the target; false
    /// with the reason in <paramref name="msg"/> when it cannot.
    /// </summary>
    public static bool FileCopy(string source, string target, out string msg)
    {
      try
      {
        using (var from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var to = new FileStream(target, FileMode.Create, FileAccess.Write))
          from.CopyTo(to);
        msg = "";
        return true;
      }
      catch (Exception ex)
      {
        msg = ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Deletes the file, trying again for up to <paramref name="timeout"/> ms while it is in use; true once it is gone.
    /// </summary>
    public static bool FileDel(string file, int timeout)
    {
      var end = DateTime.Now.AddMilliseconds(timeout);
      while (File.Exists(file))
      {
        try
        {
          File.Delete(file);
        }
        catch (Exception) when (DateTime.Now < end)
        {
          System.Threading.Thread.Sleep(100);
        }
        catch (Exception ex)
        {
          Log.Warning($"delete {file} failed: {ex.Message}");
          return false;
        }
      }
      return true;
    }

    private static string Trim(string path) => path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
  }
}
