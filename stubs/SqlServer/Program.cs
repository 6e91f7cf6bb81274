// SQL Server stand-in: starts the TDS endpoint of TdsServer.cs on 127.0.0.1 until stdin closes or
// the process is stopped. Not SQL Server.
//   mono SqlServer.exe --port PORT --data DIR [--seed CATALOG=file.sql ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            var seeds = new List<string[]>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--seed": seeds.Add(args[i + 1].Split(new[] { '=' }, 2)); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (data == null)
            {
                Console.Error.WriteLine("usage: SqlServer.exe --port PORT --data DIR [--seed CATALOG=file.sql ...]");
                return 2;
            }
            var server = new TdsServer(data, port);
            server.Start();
            foreach (var seed in seeds) server.Seed(seed[0], seed[1]);
            Console.WriteLine("Listening on 127.0.0.1:" + server.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
