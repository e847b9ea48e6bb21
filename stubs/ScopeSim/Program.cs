// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The console program: ScopeSim.exe [port] [--idn "<*IDN? answer>"] [--log]
using System;
using System.Threading;

namespace ScopeSim
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5025;
            ScopeServer server = null;
            string idn = null;
            bool log = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--idn" && i + 1 < args.Length)
                    idn = args[++i];
                else if (args[i].StartsWith("--idn="))
                    idn = args[i].Substring(6);
                else if (args[i] == "--log")
                    log = true;
                else if (!int.TryParse(args[i], out port) || port < 0 || port > 65535)
                {
                    Console.Error.WriteLine("usage: ScopeSim.exe [port] [--idn \"<*IDN? answer>\"] [--log]");
                    return 2;
                }
            }
            server = new ScopeServer(port);
            server.Idn = idn ?? server.Idn;
            server.Log = log;
            server.Start();
            // The server binds to the loopback address only, so only programs on this machine can
            // connect, unlike the instrument, which accepts connections over the network.
            Console.WriteLine("ScopeSim listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
