// Stand-in for the FA5xx sensor (a device these machines lack), used by the tests and for trying
// the program: serves the register memory over Modbus TCP on the loopback interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FA450Sim
{
    /// <summary>
    /// A Modbus TCP slave on a loopback address: answers every client, each on its own thread,
    /// from one <see cref="Device"/> until disposed.
    /// </summary>
    public sealed class TcpServer : IDisposable
    {
        private readonly Device _device;
        private readonly TcpListener _listener;
        private readonly Thread _acceptThread;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _lock = new object();
        private bool _disposed;

        /// <summary>
        /// Starts listening on <paramref name="address"/> and <paramref name="port"/> (0 picks a free
        /// port, see <see cref="Port"/>). Throws <see cref="ArgumentException"/> for a non-loopback address.
        /// </summary>
        public TcpServer(Device device, IPAddress address, int port)
        {
            if (!IPAddress.IsLoopback(address))
            {
                throw new ArgumentException($"{address} is not a loopback address.", nameof(address));
            }
            _device = device;
            _listener = new TcpListener(address, port);
            _listener.Start();
            var endPoint = (IPEndPoint)_listener.LocalEndpoint;
            Address = endPoint.Address;
            Port = endPoint.Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "FA450Sim TCP accept" };
            _acceptThread.Start();
        }

        /// <summary>The address listened on.</summary>
        public IPAddress Address { get; }

        /// <summary>The port listened on.</summary>
        public int Port { get; }

        /// <summary>Stops listening and closes every client connection.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _listener.Stop();
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
            _acceptThread.Join(1000);
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                lock (_lock)
                {
                    if (_disposed)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                }
                client.NoDelay = true;
                new Thread(() => Serve(client)) { IsBackground = true, Name = "FA450Sim TCP client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var header = new byte[7];
                while (true)
                {
                    stream.ReadExactly(header);
                    int protocol = header[2] << 8 | header[3];
                    int length = header[4] << 8 | header[5];
                    if (protocol != 0 || length < 2 || length > 254)
                    {
                        return;
                    }
                    var pdu = new byte[length - 1];
                    stream.ReadExactly(pdu);
                    byte[] answer = _device.Process(pdu);
                    var response = new byte[7 + answer.Length];
                    response[0] = header[0];
                    response[1] = header[1];
                    response[4] = (byte)((answer.Length + 1) >> 8);
                    response[5] = (byte)(answer.Length + 1);
                    response[6] = header[6];
                    answer.CopyTo(response, 7);
                    stream.Write(response);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The client went away or the server is being disposed.
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
