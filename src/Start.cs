/*
 * Starts a set of SServer instances on consecutive loopback ports from 5000 and keeps them and the
 * search callback in static fields. The public Init runs each server's Listen on a thread-pool
 * thread, while Begin uses the private Init, which calls Listen directly on the calling thread.
 */
namespace SelbeBex.Server
{
    using SelbeBex.Common;
    using System;
    using System.Net;
    using System.Threading;

    public class Start
    {
        public static SServer.Search search;
        public static SServer[] Server;
        public static int Num;

        public void Init(int num, OutInit outInit, SServer.Search search)
        {
            Start.search = search;
            outInit();
            Num = num;
            Server = new SServer[Num];
            for (int i = 0; i < Num; i++)
            {
                // Server i listens on port 5000 + i, so num = 3 gives ports 5000, 5001 and 5002.
                Server[i] = new SServer(IPAddress.Loopback, 5000 + i);
                Console.Write("        第" + (i + 1) + "服务程序正在启动[端口:" + (5000 + i) + "]...");
                ThreadPool.QueueUserWorkItem(setUP, Server[i]);
                Function.WriteInfo("[OK]");
            }
        }

        private static void Init(int num)
        {
            SelbeBex.Search.Program.Init();
            search = SelbeBex.Search.Program.Do;
            Num = num;
            Server = new SServer[Num];
            for (int i = 0; i < Num; i++)
            {
                Server[i] = new SServer(IPAddress.Loopback, 5000 + i);
                Console.Write("        第" + (i + 1) + "服务程序正在启动[端口:" + (5000 + i) + "]...");
                Server[i].Listen(search);
                Function.WriteInfo("[OK]");
            }
        }

        /// <summary>
        /// Receives the SServer as the work item's state and blocks its pool thread in Listen,
        /// using the search callback that Init stored.
        /// </summary>
        private static void setUP(object obj)
        {

            SServer server = (SServer)obj;
            server.Listen(search);

        }
        public static void Begin()
        {
            Init(1);
        }

        public delegate void OutInit();

    }
}
