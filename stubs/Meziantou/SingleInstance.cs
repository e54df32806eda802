// Stand-in for the SingleInstance class of the Meziantou.Framework package (not served by the
// package registry here). The first start holds a named mutex and listens on a named pipe; a
// second start finds the mutex and sends its arguments through the pipe to the first one.
#nullable disable
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Meziantou.Framework
{
    public sealed class SingleInstanceEventArgs : EventArgs
    {
        public SingleInstanceEventArgs(string[] arguments)
        {
            Arguments = arguments;
        }

        public string[] Arguments { get; }
    }

    public sealed class SingleInstance : IDisposable
    {
        private readonly string _name;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private Mutex _mutex;

        public SingleInstance(Guid applicationId)
        {
            // Per session, like the mutex (no "Global\" prefix): each logged-on user has a first instance.
            _name = "SingleInstance-" + applicationId.ToString("N") + "-" + Process.GetCurrentProcess().SessionId;
        }

        /// <summary>
        /// Raised on a background thread with the arguments a second start sent.
        /// </summary>
        public event EventHandler<SingleInstanceEventArgs> NewInstance;

        /// <summary>
        /// True for the first instance, which from then on listens for the others.
        /// </summary>
        public bool StartApplication()
        {
            var mutex = new Mutex(false, _name, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            Task.Run(() => ListenAsync(_stop.Token));
            return true;
        }

        public bool NotifyFirstInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _name, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new BinaryWriter(client, Encoding.UTF8))
                    {
                        writer.Write(args.Length);
                        foreach (string arg in args)
                        {
                            writer.Write(arg ?? string.Empty);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private async Task ListenAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                using (var server = new NamedPipeServerStream(_name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        await server.WaitForConnectionAsync(token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    string[] args;
                    try
                    {
                        var reader = new BinaryReader(server, Encoding.UTF8);
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                    }
                    catch (IOException)
                    {
                        // A start that broke off while sending is dropped.
                        continue;
                    }
                    NewInstance?.Invoke(this, new SingleInstanceEventArgs(args));
                }
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _mutex?.Dispose();
            _mutex = null;
        }
    }
}
