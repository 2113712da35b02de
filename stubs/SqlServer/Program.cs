// Stands in for SQL Server: the command line host, `<port> <script.sql> ...`, serving until killed.
using System;
using System.Linq;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            TdsServer server = TdsServer.Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
