using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
    // Job 16: a server registers, a client in another process connects and starts it, the handler runs.
    // The server process is the example examples/JobChannel (JobChannelExample.exe beside this assembly).
    public class JobChannelTests
    {
        // One port for both tests: JobChannelClient registers the client type's URL once per AppDomain.
        private const string Port = "DocumentCaptureTests";
        private const int WaitMilliseconds = 20000;

        [Fact]
        public void ClientInAnotherProcessStartsTheServersHandler()
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(JobChannelTests).Assembly.Location), "JobChannelExample.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" server " + Port);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            BlockingCollection<string> lines = new BlockingCollection<string>();
            using (Process server = new Process { StartInfo = info })
            {
                server.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
                server.Start();
                server.BeginOutputReadLine();
                try
                {
                    Assert.True(WaitForLine(lines, "Waiting on"), "the server did not start");
                    using (JobChannelClient client = new JobChannelClient())
                    {
                        Assert.True(client.TryConnect(Port));
                        // Connecting again keeps the client's one channel.
                        Assert.True(client.TryConnect(Port));
                        JobChannel channel = JobChannel.CreateObject(Port);
                        Assert.NotNull(channel);
                        channel.Start();
                    }
                    Assert.True(WaitForLine(lines, "Handler ran"), "the server's handler did not run");
                }
                finally
                {
                    // Enter ends the server, which then unregisters its channel (and its socket).
                    server.StandardInput.Close();
                    if (!server.WaitForExit(5000))
                    {
                        server.Kill();
                    }
                }
            }
        }

        [Fact]
        public void ClientWithNoServerDoesNotConnect()
        {
            // CreateObject inside the using, so it goes through the client's channel, which Dispose unregisters.
            using (JobChannelClient client = new JobChannelClient())
            {
                Assert.False(client.TryConnect(Port));
                Assert.Null(JobChannel.CreateObject(Port));
            }
        }

        private static bool WaitForLine(BlockingCollection<string> lines, string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string line;
            while (lines.TryTake(out line, Math.Max(0, WaitMilliseconds - (int)watch.ElapsedMilliseconds)))
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
