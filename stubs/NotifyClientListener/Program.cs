// Stand-in for the desktop client that DradeVo notifies (FileStreamingHelper.NotifyClient): the client is not in this
// repository. Listens on the named pipe (default "DradeVo", or args[0]) and prints every line it receives.
using System.IO.Pipes;

var pipeName = args.Length > 0 ? args[0] : "DradeVo";
while (true)
{
    using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In);
    Console.WriteLine("listening on pipe " + pipeName);
    pipe.WaitForConnection();
    using var reader = new StreamReader(pipe);
    string line;
    while ((line = reader.ReadLine()) != null)
    {
        Console.WriteLine(line);
    }
}
