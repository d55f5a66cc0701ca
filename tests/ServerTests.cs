/*
 * Runs the search servers through Start on fixed local ports and queries them with SClient, or
 * stands up a plain TcpListener as the peer. The client yields an empty string when no reply
 * comes, so Ask polls until a listener answers, and tests that start servers stop them before
 * ending.
 */
namespace SelbeBex.Tests
{
    using SelbeBex.Search;
    using SelbeBex.Server;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    // Every test that binds port 5000 stays in this class, so they never run at once.
    public class ServerTests
    {
        // Asks until the listener has bound its port and answers.
        private static string Ask(int port, string keys)
        {
            string reply = "";
            // Up to 50 tries, 100 ms apart, give the server about five seconds to bind; an empty
            // reply counts as not ready.
            for (int i = 0; i < 50 && reply == ""; i++)
            {
                Thread.Sleep(100);
                reply = new SClient(IPAddress.Loopback, port).ConnectToServer(keys);
            }
            return reply;
        }

        [Fact]
        public void BeginAnswersOnPort5000()
        {
            // Begin blocks while it listens, so it runs on a background thread that cannot keep
            // the test process alive.
            Thread thread = new Thread(Start.Begin) { IsBackground = true };
            thread.Start();
            Assert.Equal("Cherry pie with a lattice top", Ask(5000, "cherry"));
            // A client that resets the connection before its reply leaves the server answering.
            TcpClient gone = new TcpClient();
            gone.Connect(IPAddress.Loopback, 5000);
            gone.GetStream().Write(new byte[] { (byte)'p', (byte)'i', (byte)'e' }, 0, 3);
            // Lingering with a zero timeout makes Close send a reset instead of a graceful close.
            gone.LingerState = new LingerOption(true, 0);
            gone.Close();
            Assert.Equal("Cherry pie with a lattice top", Ask(5000, "cherry"));
            // Stopping the only listener lets Begin return, and Join waits at most 5000 ms for
            // that.
            Start.Server[0].StopListening();
            Assert.True(thread.Join(5000));
        }

        [Fact]
        public void BeginReportsPortInUse()
        {
            // Holding port 5000 makes Begin fail to bind, and its message is caught by redirecting
            // standard error.
            TcpListener taken = new TcpListener(IPAddress.Loopback, 5000);
            taken.Start();
            StringWriter error = new StringWriter();
            TextWriter standardError = Console.Error;
            Console.SetError(error);
            try
            {
                Start.Begin();
            }
            finally
            {
                // Restored in finally so a throwing Begin leaves neither standard error redirected
                // nor the port held.
                Console.SetError(standardError);
                taken.Stop();
            }
            Assert.NotEqual("", error.ToString());
        }

        [Fact]
        public void InitAnswersOnEachPort()
        {
            new Start().Init(2, Program.Init, Program.Do);
            Assert.Equal("Banana bread with honey", Ask(5000, "banana"));
            Assert.Equal("Banana bread with honey", Ask(5001, "banana"));
            Start.Server[0].StopListening();
            Start.Server[1].StopListening();
        }

        [Fact]
        public void ClientReturnsEmptyWhenNothingListens()
        {
            Assert.Equal("", new SClient(IPAddress.Loopback, 4999).ConnectToServer("apple"));
        }

        [Fact]
        public void ClientReturnsReplySentInParts()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = peer.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[16], 0, 16);
                    stream.Write(new byte[] { (byte)'a', (byte)'b' }, 0, 2);
                    // The pause splits the reply into two writes, so the client must read past the
                    // first part to return abc.
                    Thread.Sleep(200);
                    stream.Write(new byte[] { (byte)'c' }, 0, 1);
                }
            });
            answer.Start();
            int port = ((IPEndPoint)peer.LocalEndpoint).Port;
            Assert.Equal("abc", new SClient(IPAddress.Loopback, port).ConnectToServer("q"));
            answer.Join();
            peer.Stop();
        }
    }
}
