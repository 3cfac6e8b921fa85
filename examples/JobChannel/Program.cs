// An example of signalling a job process with DocumentCaptureCore.JobChannel, run in two shells:
//   mono JobChannelExample.exe server [port]   registers the server channel, sets IsRunning, adds a handler under
//                                              the channel's URL and waits until Enter; it says when the handler runs.
//   mono JobChannelExample.exe client [port]   connects (TryConnect) and calls Start; exit code 1 when no server
//                                              is waiting.
// port defaults to "Example".
namespace JobChannelExample
{
    using System;
    using DocumentCaptureCore;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            string port = args.Length > 1 ? args[1] : "Example";
            if (mode == "server")
            {
                return RunServer(port);
            }
            if (mode == "client")
            {
                return RunClient(port);
            }
            Console.Error.WriteLine("usage: JobChannelExample.exe server|client [port]");
            return 2;
        }

        private static int RunServer(string port)
        {
            using (JobChannelServer server = new JobChannelServer())
            {
                if (!server.CreateServer(port))
                {
                    Console.Error.WriteLine("Could not register the server on port " + port + ".");
                    return 1;
                }
                // The server's own proxy: Start fires the handler added under its URL.
                JobChannel channel = JobChannel.CreateObject(port);
                if (channel == null)
                {
                    Console.Error.WriteLine("Could not reach the server's own channel.");
                    return 1;
                }
                channel.IsRunning = true;
                ChannelMethods.AddMethod(channel.ChannelName, delegate
                {
                    Console.WriteLine("Handler ran: a client called Start.");
                });
                Console.WriteLine("Waiting on " + channel.ChannelName + " (Enter ends).");
                Console.ReadLine();
                ChannelMethods.RemoveMethod(channel.ChannelName);
            }
            return 0;
        }

        private static int RunClient(string port)
        {
            using (JobChannelClient client = new JobChannelClient())
            {
                JobChannel channel = client.TryConnect(port) ? JobChannel.CreateObject(port) : null;
                if (channel == null)
                {
                    Console.Error.WriteLine("No server is waiting on port " + port + ".");
                    return 1;
                }
                channel.Start();
                Console.WriteLine("Connected to port " + port + " and called Start.");
            }
            return 0;
        }
    }
}
