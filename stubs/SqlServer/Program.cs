// Stand-in for Microsoft SQL Server: starts the TDS server of Servidor.cs.
// Usage: mono SqlServer.exe <port, 0 for a free one> <data file, such as servidor.xml>
using System;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(int.Parse(args[0]), args[1]);
            Console.WriteLine(servidor.Porta);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
