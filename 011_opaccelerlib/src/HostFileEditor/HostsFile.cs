using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace opaccelerlib.HostFileEditor
{
  /// <summary>
  /// One line of the hosts file: "ip host… [# comment]" for an entry, written with a leading "# " when not
  /// Enabled; any other line (blank, commented out) has no IpAddress and is written back as it was read.
  /// </summary>
  public class HostsEntry
  {
    public bool Enabled { get; set; }
    public string IpAddress { get; set; }
    public string HostNames { get; set; }
    public string Comment { get; set; }

    internal string Line { get; set; }

    internal static HostsEntry Parse(string line)
    {
      var text = line.Trim();
      var hash = text.IndexOf('#');
      var comment = hash < 0 ? null : text[(hash + 1)..].Trim();
      var parts = (hash < 0 ? text : text[..hash]).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 2 || !IPAddress.TryParse(parts[0], out _))
        return new HostsEntry { Line = line };
      return new HostsEntry { Enabled = true, IpAddress = parts[0], HostNames = string.Join(' ', parts.Skip(1)), Comment = comment };
    }

    internal string Format()
    {
      if (IpAddress == null)
        return Line ?? "";
      return $"{(Enabled ? "" : "# ")}{IpAddress} {HostNames}{(string.IsNullOrEmpty(Comment) ? "" : " # " + Comment)}";
    }
  }

  /// <summary>
  /// The entries of a hosts file, in file order.
  /// </summary>
  public class HostsEntryList : List<HostsEntry>
  {
    public void Remove(IEnumerable<HostsEntry> entries)
    {
      foreach (var entry in entries.ToList())
        base.Remove(entry);
    }
  }

  /// <summary>
  /// The hosts file, read into Entries; Save writes Entries back, keeping the lines that are no entries.
  /// </summary>
  public class HostsFile
  {
    private static readonly Lazy<HostsFile> _instance = new Lazy<HostsFile>(() => new HostsFile(SystemPath));

    /// The system's hosts file.
    public static HostsFile Instance => _instance.Value;

    public static string SystemPath => OperatingSystem.IsWindows()
      ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts")
      : "/etc/hosts";

    public string FilePath { get; }
    public HostsEntryList Entries { get; } = new HostsEntryList();

    public HostsFile(string path)
    {
      FilePath = path;
      Refresh();
    }

    /// Reads the file again; a missing file reads as empty.
    public void Refresh()
    {
      Entries.Clear();
      if (File.Exists(FilePath))
        Entries.AddRange(File.ReadAllLines(FilePath).Select(HostsEntry.Parse));
    }

    public void Save()
    {
      File.WriteAllLines(FilePath, Entries.Select(e => e.Format()));
    }
  }
}
