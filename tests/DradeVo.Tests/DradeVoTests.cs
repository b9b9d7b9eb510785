using System.Security.Cryptography;
using System.Text;

namespace DradeVo.Tests;

public class DradeVoTests
{
    /// <summary>
    /// Random bytes, so a wrong offset or a mixed-up file fails the byte compare. Shared by all
    /// tests.
    /// </summary>
    static readonly byte[] A = RandomNumberGenerator.GetBytes(100_000), B = RandomNumberGenerator.GetBytes(300_000);

    // A name that climbs out of the upload folder (here `\\` is no separator, so it climbs with `/`).
    const string Outside = "/../x.bin";

    /// <summary>
    /// Lower-case hex MD5, sent in the fileMD5 field.
    /// </summary>
    static string Md5(byte[] data) => Convert.ToHexStringLower(MD5.HashData(data));

    static MultipartFormDataContent Upload(string fileName, byte[] data, string md5)
    {
        var form = new MultipartFormDataContent();
        form.Add(new StringContent("p"), "packageName");
        form.Add(new StringContent("1.0"), "version");
        form.Add(new StringContent(fileName), "fileName");
        form.Add(new StringContent(md5), "fileMD5");
        // The stored name comes from the fileName field, not from this part's file name.
        form.Add(new ByteArrayContent(data), "file", "f");
        return form;
    }

    static StringContent List(string game, double size) =>
        new($"[{{\"GameName\":\"{game}\",\"PackageName\":\"p\",\"Version\":\"1.0\",\"PackageSize\":{size}}}]", Encoding.UTF8, "application/json");

    [Fact]
    public async Task Start_WithPortAndFolder_ServesThatFolder()
    {
        using var server = new Server();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(server.Stored("a.bin"))));
        File.WriteAllBytes(server.Stored("a.bin"), new byte[1234]);

        // A file already in place gives its full length as the resume point.
        Assert.Equal(1234, await server.ResumePoint("a.bin"));
    }

    [Fact]
    public async Task Init_AnswersAndNotifiesTheClient()
    {
        using var server = new Server();
        using var listener = new Listener(server);

        var answer = await server.Post("init", null);

        Assert.StartsWith("{\"code\":1", answer);
        Assert.Contains("127.0.0.1]连接成功", answer);
        Assert.NotNull(listener.WaitFor(TimeSpan.FromSeconds(10), "{\"code\":1,"));
    }

    [Fact]
    public async Task Json_FileList_MakesPackageFolder_UnlessDiskTooSmall()
    {
        using var server = new Server();

        Assert.StartsWith("{\"code\":1", await server.Post("json", List("G", 1000)));
        // The list makes the folder <package>\<version> under the upload folder. It is deleted so
        // the refusal below can be checked.
        Assert.True(Directory.Exists(server.UploadDir + "\\p\\1.0"));

        Directory.Delete(server.UploadDir + "\\p\\1.0");
        // 1e18 bytes is more than any disk holds, so the list is refused and no folder is made.
        Assert.Contains("磁盘空间不足", await server.Post("json", List("G", 1e18)));
        Assert.False(Directory.Exists(server.UploadDir + "\\p\\1.0"));
    }

    [Fact]
    public async Task File_UploadsTwoFiles_OneResumedAfterInterruption()
    {
        using var server = new Server();
        await server.Post("json", List("G", A.Length + B.Length));

        Assert.StartsWith("{\"code\":1", await server.Post("file", Upload("a.bin", A, Md5(A))));

        // The upload is cut after about 150000 bytes and the server's resume point is read back.
        // The rest is then sent with the MD5 of the whole file.
        var point = await server.PostCut(Upload("b.bin", B, Md5(B)), 150_000, "b.bin");
        Assert.InRange(point, 1, B.Length - 1);
        Assert.StartsWith("{\"code\":1", await server.Post("file", Upload("b.bin", B[(int)point..], Md5(B))));

        Assert.Equal(A, File.ReadAllBytes(server.Stored("a.bin")));
        Assert.Equal(B, File.ReadAllBytes(server.Stored("b.bin")));
    }

    [Fact]
    public async Task File_RejectsWrongMd5()
    {
        using var server = new Server();

        // A wrong MD5 leaves no file behind, not even a partial one.
        Assert.Contains("校验失败", await server.Post("file", Upload("a.bin", A, Md5(B))));
        Assert.False(File.Exists(server.Stored("a.bin")));

    }

    [Fact]
    public async Task ResumePoint_StoredMissingAndOutsideTheFolder()
    {
        using var server = new Server();
        // A backslash in the name makes a subfolder.
        await server.Post("file", Upload("sub\\c.bin", A, Md5(A)));
        var outside = Path.GetFullPath(server.Stored(Outside));
        File.WriteAllBytes(outside, A);

        Assert.Equal(A.Length, await server.ResumePoint("sub\\c.bin"));
        Assert.Equal(0, await server.ResumePoint("missing.bin"));
        // A file outside the folder is not reported: 0, not its length.
        Assert.Equal(0, await server.ResumePoint(Outside));
    }

    [Fact]
    public async Task Watchdog_ReportsInterruptedUpload_NotFinishedOne()
    {
        using var server = new Server();
        using var listener = new Listener(server);
        await server.Post("json", List("Game1", B.Length));

        await server.Post("file", Upload("a.bin", A, Md5(A)));
        // A finished upload raises no code-0 notice. These waits of 11 and 20 seconds make this
        // test slow.
        Assert.Null(listener.WaitFor(TimeSpan.FromSeconds(11), "{\"code\":0,"));

        await server.PostCut(Upload("b.bin", B, Md5(B)), 150_000, "b.bin");
        var notice = listener.WaitFor(TimeSpan.FromSeconds(20), "{\"code\":0,");
        Assert.Contains("\"GameName\":\"Game1\"", notice);
        // The notice for the cut upload names the game from the list.
        Assert.Contains("\"ExpStatus\":2", notice);
    }
}
