// Stand-in for the desktop client that DradeVo notifies (FileStreamingHelper.NotifyClient): the client is not in this
// repository. Listens on DradeVo's named pipe "DradeVo" and prints every line it receives.
using System.IO.Pipes;

while (true)
{
    using var pipe = new NamedPipeServerStream("DradeVo", PipeDirection.In);
    Console.WriteLine("listening on pipe DradeVo");
    pipe.WaitForConnection();
    using var reader = new StreamReader(pipe);
    string line;
    while ((line = reader.ReadLine()) != null)
    {
        Console.WriteLine(line);
    }
}
