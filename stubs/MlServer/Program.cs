// Stands in for the Microscopy Lab ML web service: starts it on 127.0.0.1 at the port given by --port.
using System;
using System.Threading;

namespace MlServer
{
    public static class Program
    {
        /// <summary>The port of the program's settings (ServerPort and TrainServerPort).</summary>
        public const int DefaultPort = 8074;

        public static void Main(string[] args)
        {
            var port = DefaultPort;
            var index = Array.IndexOf(args, "--port");
            if (index >= 0 && index + 1 < args.Length)
            {
                port = int.Parse(args[index + 1]);
            }

            var server = new Server(port);
            server.Start();
            Console.WriteLine("ML server stand-in listening on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
