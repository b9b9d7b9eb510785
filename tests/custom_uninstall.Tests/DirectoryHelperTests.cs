/*
 * Checks the DirectoryHelper behaviour the uninstaller's cleanup leans on. It covers root
 * detection and nesting that compares whole path segments rather than text prefixes. It also
 * covers copying a file that another stream still holds open for writing, and emptying a folder
 * with or without removing the folder itself.
 */
using opaccelerlib;

/// <summary>
/// The rules the uninstaller's folder cleanup rests on.
/// </summary>
public class DirectoryHelperTests
{
    [Fact]
    public void RootsAndNestedFoldersAreRecognisedButSiblingsWithACommonPrefixAreNot()
    {
        var root = Path.GetPathRoot(Path.GetTempPath());
        Assert.True(DirectoryHelper.IsRootPath(root));
        Assert.False(DirectoryHelper.IsRootPath(Path.Combine(root, "tmp")));

        var app = Path.Combine(Path.GetTempPath(), "app");
        Assert.True(DirectoryHelper.IsNested(app, Path.Combine(app, "vms")));
        // Argument order does not matter, and a trailing separator on either path is ignored.
        Assert.True(DirectoryHelper.IsNested(Path.Combine(app, "bin"), app + Path.DirectorySeparatorChar));
        // app + "data" shares app's text as a prefix but names a sibling folder, so nesting has to
        // be judged segment by segment.
        Assert.False(DirectoryHelper.IsNested(app, app + "data"));
    }

    [Fact]
    public void DeleteFolderCanKeepItsRootAndFileCopyReadsAFileStillOpenForWriting()
    {
        var dir = Directory.CreateTempSubdirectory("dirhelper").FullName;
        var log = Path.Combine(dir, "sub", "live.log");
        Directory.CreateDirectory(Path.GetDirectoryName(log));
        using (var writer = new FileStream(log, FileMode.Create, FileAccess.Write, FileShare.Read))
        {
            writer.Write([1, 2]);
            writer.Flush();
            // FileShare.Read on the writer is what lets the copy open the file while the writer
            // still holds it.
            Assert.True(DirectoryHelper.FileCopy(log, Path.Combine(dir, "copy.log"), out var msg), msg);
        }
        Assert.False(DirectoryHelper.FileCopy(Path.Combine(dir, "none"), Path.Combine(dir, "x"), out var missing));
        Assert.NotEmpty(missing);

        // With false, dir itself stays but the nested sub folder, its log and the copy all go.
        DirectoryHelper.DeleteFolder(dir, false);
        Assert.True(Directory.Exists(dir));
        Assert.Empty(Directory.EnumerateFileSystemEntries(dir));
        DirectoryHelper.DeleteFolder(dir);
        Assert.False(Directory.Exists(dir));
    }
}
