/*
 * Sends one UTF-8 text message over a new TCP connection to the endpoint given at construction and
 * returns the whole reply as text. Each call opens and closes its own connection, so calls share
 * no open socket.
 */
namespace SelbeBex.Server
{
    using SelbeBex.Common;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    public class SClient
    {
        private TcpClient _client;
        private readonly IPEndPoint _endPoint;

        public SClient(IPAddress address, int port)
        {
            _endPoint = new IPEndPoint(address, port);
        }

        public string ConnectToServer(string msg)
        {
            // Stays empty when a SocketException is caught, so the caller gets an empty string
            // instead of an exception in that case.
            string data = "";
            try
            {
                _client = new TcpClient();
                _client.Connect(_endPoint);
                byte[] buffer = Encoding.UTF8.GetBytes(msg);
                using (NetworkStream stream = _client.GetStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                    // The server closes the connection after its reply, so the reply is read to
                    // the end.
                    MemoryStream reply = new MemoryStream();
                    stream.CopyTo(reply);
                    data = Encoding.UTF8.GetString(reply.ToArray());
                }
                return data;
            }
            catch (SocketException error)
            {
                Function.WriteError(error.Message);
            }
            finally
            {
                // Runs after either return, so the connection is closed whether or not the
                // exchange succeeded.
                if (_client != null)
                {
                    _client.Close();
                }
            }
            return data;
        }
    }
}
