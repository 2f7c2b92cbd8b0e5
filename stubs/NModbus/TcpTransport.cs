// Stand-in for the NModbus package (not served here): Modbus TCP framing over a TcpClient.
using System;
using System.IO;
using System.Net.Sockets;

namespace NModbus
{
    /// <summary>
    /// Sends protocol data units behind an MBAP header and reads the answers by the header's length.
    /// </summary>
    internal sealed class TcpTransport : ModbusTransport
    {
        private const int HeaderLength = 7;

        private readonly TcpClient _client;
        private ushort _transactionId;

        /// <summary>
        /// Creates the transport over a connected client, whose stream it takes at each request.
        /// </summary>
        public TcpTransport(TcpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Sends the request with the next transaction id and returns the answer's PDU.
        /// </summary>
        public override byte[] SendReceive(byte slaveAddress, byte[] pdu)
        {
            CheckNotDisposed();
            NetworkStream stream = _client.GetStream();
            stream.ReadTimeout = ReadTimeout;
            stream.WriteTimeout = WriteTimeout;
            try
            {
                DiscardPending(stream);
                _transactionId++;
                ushort transactionId = _transactionId;

                var frame = new byte[HeaderLength + pdu.Length];
                frame[0] = (byte)(transactionId >> 8);
                frame[1] = (byte)transactionId;
                frame[4] = (byte)((pdu.Length + 1) >> 8);
                frame[5] = (byte)(pdu.Length + 1);
                frame[6] = slaveAddress;
                Buffer.BlockCopy(pdu, 0, frame, HeaderLength, pdu.Length);
                stream.Write(frame, 0, frame.Length);

                var header = new byte[HeaderLength];
                ReadExactly(stream, header, HeaderLength);
                int answerId = (header[0] << 8) | header[1];
                int protocolId = (header[2] << 8) | header[3];
                int length = (header[4] << 8) | header[5];
                if (protocolId != 0 || length < 2 || length > 254)
                {
                    throw new IOException("The answer has a malformed MBAP header.");
                }

                var answer = new byte[length - 1];
                ReadExactly(stream, answer, answer.Length);
                if (answerId != transactionId)
                {
                    throw new IOException(string.Format(
                        "The answer has transaction id {0} instead of {1}.", answerId, transactionId));
                }

                if (header[6] != slaveAddress)
                {
                    throw new IOException(string.Format(
                        "The answer came from unit {0} instead of unit {1}.", header[6], slaveAddress));
                }

                return answer;
            }
            catch (IOException ex) when (IsSocketTimeout(ex))
            {
                throw new TimeoutException("The slave did not answer in time.", ex);
            }
        }

        /// <summary>Sends the request's PDU to its slave address and returns the answer's PDU.</summary>
        public override byte[] SendReceiveCustom(IModbusMessage request)
        {
            return SendReceive(request.SlaveAddress, request.ProtocolDataUnit);
        }

        /// <summary>Closes the client's stream, and with it the connection.</summary>
        protected override void DisposeLink()
        {
            try
            {
                _client.GetStream().Dispose();
            }
            catch (InvalidOperationException)
            {
                // Not connected, or the client was closed already (ObjectDisposedException derives
                // from InvalidOperationException): there is no stream to close.
            }
        }

        private static void DiscardPending(NetworkStream stream)
        {
            var scrap = new byte[256];
            while (stream.DataAvailable)
            {
                if (stream.Read(scrap, 0, scrap.Length) <= 0)
                {
                    break;
                }
            }
        }

        private static void ReadExactly(NetworkStream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new IOException("The connection was closed before the answer was complete.");
                }

                offset += read;
            }
        }

        private static bool IsSocketTimeout(IOException ex)
        {
            var socketException = ex.InnerException as SocketException;
            return socketException != null && socketException.SocketErrorCode == SocketError.TimedOut;
        }
    }
}
