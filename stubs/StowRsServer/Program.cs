// Stand-in for a DICOMweb server's STOW-RS endpoint: starts StowRsListener from the command line.
using System;
using System.Threading;

namespace StowRsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("Usage: StowRsServer <port> <storage folder> [<user> <password>]");
                return 2;
            }
            using (StowRsListener listener = new StowRsListener(int.Parse(args[0]), args[1], args.Length == 4 ? args[2] : null, args.Length == 4 ? args[3] : null))
            {
                listener.Start();
                Console.WriteLine("STOW-RS: POST http://127.0.0.1:" + args[0] + "/<base>/studies; press Enter to stop");
                // at the end of the input (started in the background) it serves until it is ended
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
