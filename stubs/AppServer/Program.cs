// Runs the application server stand-in on 127.0.0.1: dotnet run --project stubs/AppServer -- PORT
using System;
using System.Threading;

namespace AppServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            AppServer server = new AppServer(int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
