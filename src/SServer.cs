/*
 * Serves TCP clients on one address and port. Listen binds a listener and accepts clients on the
 * calling thread; for each one, ProcessClient reads one request, passes its text to the Search
 * callback and writes the returned text back before closing. StopListening ends the loop by
 * clearing the flag and stopping the listener, which wakes a blocked accept with an interrupted
 * SocketException. The lock object is static, so starting and stopping are serialized across every
 * instance.
 */
namespace SelbeBex.Server
{
    using SelbeBex.Common;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    public class SServer
    {
        private TcpListener _listener;
        private IPAddress _address;
        private int _port;
        private bool _onListening;
        private static readonly object SyncRoot = new object();

        public SServer(IPAddress address, int port)
        {
            _onListening = false;
            Address = address;
            Port = port;
        }

        private TcpListener Listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        private IPAddress Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public void Listen(Search search)
        {
            try
            {
                lock (SyncRoot)
                {
                    Listener = new TcpListener(Address, Port);
                    Listener.Start();
                    _onListening = true;
                }
                // Clients are handled one at a time here; the next accept waits until the current
                // client's reply is written and its connection is closed.
                while (_onListening)
                {
                    TcpClient client = Listener.AcceptTcpClient();
                    ProcessClient(client, search);
                }
            }
            catch (SocketException error)
            {
                // A failure to bind or accept is written out; the interruption that StopListening
                // causes in a blocked accept is not.
                if (error.SocketErrorCode != SocketError.Interrupted)
                {
                    Function.WriteError(error.Message);
                }
            }
            finally
            {
                // Once the loop ends, the listener is stopped, including when a SocketException ends
                // it.
                StopListening();
            }
        }

        public void StopListening()
        {
            // When the flag is already false this does nothing, so the call from Listen's finally
            // after an explicit stop does not stop the listener a second time.
            if (_onListening)
            {
                lock (SyncRoot)
                {
                    _onListening = false;
                    Listener.Stop();
                }
            }
        }

        /// <summary>
        /// Maps the text a client sent to the text that is sent back to it.
        /// </summary>
        public delegate string Search(string keys);
        private void ProcessClient(TcpClient client, Search search)
        {
            try
            {
                // Only one Read is made, so the request is whatever arrived in that read, up to
                // 0x5000 (20480) bytes.
                byte[] data = new byte[0x5000];
                StringBuilder sb = new StringBuilder();
                using (NetworkStream stream = client.GetStream())
                {
                    // The first read waits up to 600000 ms (ten minutes) for the client to send
                    // anything.
                    stream.ReadTimeout = 600000;
                    try
                    {
                        int num = stream.Read(data, 0, data.Length);
                        // A read of zero bytes means the client closed its side, and the callback
                        // is then given an empty string.
                        if (num > 0)
                        {
                            sb.Append(Encoding.UTF8.GetString(data, 0, num));
                            stream.ReadTimeout = 100000;
                        }
                    }
                    catch
                    {
                        // A failed or timed-out read ends the connection with no reply.
                        return;
                    }
                    string msg = search(sb.ToString());
                    data = Encoding.UTF8.GetBytes(msg);
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (IOException)
            {
                // A client that is gone before its reply is written ends only its own connection.
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }
        }

    }
}
