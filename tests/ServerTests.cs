namespace SelbeBex.Tests
{
    using SelbeBex.Search;
    using SelbeBex.Server;
    using System.Net;
    using System.Threading;
    using Xunit;

    // Every test that binds port 5000 stays in this class, so they never run at once.
    public class ServerTests
    {
        // Asks until the listener has bound its port and answers.
        private static string Ask(int port, string keys)
        {
            string reply = "";
            for (int i = 0; i < 50 && reply == ""; i++)
            {
                Thread.Sleep(100);
                reply = new SClient(IPAddress.Loopback, port).ConnectToServer(keys);
            }
            return reply;
        }

        [Fact]
        public void BeiginAnswersOnPort5000()
        {
            Thread thread = new Thread(Start.Beigin) { IsBackground = true };
            thread.Start();
            Assert.Equal("Cherry pie with a lattice top", Ask(5000, "cherry"));
            Start.Server[0].StopListening();
            Assert.True(thread.Join(5000));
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
    }
}
