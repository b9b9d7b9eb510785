// Stand-in for H.Pipes' PipeClient<T> and its event arguments, over the framework's named pipes.
// On the wire each message is a 4-byte little-endian length followed by that many bytes from the formatter.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using H.Formatters;
using H.Pipes.Args;

namespace H.Pipes
{
    public class PipeClient<T>
    {
        private readonly string pipeName;
        private readonly IFormatter formatter;
        private NamedPipeClientStream stream;

        public event EventHandler<ConnectionMessageEventArgs<T>> MessageReceived;
        public event EventHandler<ConnectionEventArgs<T>> Disconnected;

        public PipeClient(string pipeName, IFormatter formatter)
        {
            this.pipeName = pipeName;
            this.formatter = formatter;
        }

        /// <summary>
        /// Completes once the server's pipe is joined (waiting for it to appear); messages are then read in
        /// the background until the server closes its end, which raises Disconnected.
        /// </summary>
        public Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                stream.Connect();
                Task.Run(ReadLoop);
            });
        }

        private void ReadLoop()
        {
            var header = new byte[4];
            while (ReadExactly(header))
            {
                var body = new byte[BitConverter.ToInt32(header, 0)];
                if (!ReadExactly(body))
                {
                    break;
                }
                MessageReceived?.Invoke(this, new ConnectionMessageEventArgs<T>(formatter.Deserialize<T>(body)));
            }
            Disconnected?.Invoke(this, new ConnectionEventArgs<T>());
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                try
                {
                    n = stream.Read(buffer, read, buffer.Length - read);
                }
                catch (IOException)
                {
                    return false;
                }
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

namespace H.Pipes.Args
{
    public class ConnectionEventArgs<T> : EventArgs
    {
    }

    public class ConnectionMessageEventArgs<T> : ConnectionEventArgs<T>
    {
        public T Message { get; }

        public ConnectionMessageEventArgs(T message)
        {
            Message = message;
        }
    }
}
