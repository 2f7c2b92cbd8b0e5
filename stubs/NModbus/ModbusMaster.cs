// Stand-in for the NModbus package (not served here): reads and writes holding registers.
using System;
using System.IO;

namespace NModbus
{
    /// <summary>
    /// A master over any transport: function codes 3 and 16, and messages built by the caller.
    /// </summary>
    internal class ModbusMaster : IModbusMaster
    {
        private const byte ReadHoldingRegistersCode = 3;
        private const byte WriteMultipleRegistersCode = 16;

        private readonly ModbusTransport _transport;
        private readonly object _sync = new object();

        /// <summary>
        /// Creates a master that owns <paramref name="transport"/>.
        /// </summary>
        public ModbusMaster(ModbusTransport transport)
        {
            _transport = transport;
        }

        /// <summary>The transport, whose timeouts and retries apply to every request.</summary>
        public IModbusTransport Transport
        {
            get { return _transport; }
        }

        /// <summary>Reads 1 to 125 holding registers (function code 3).</summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Unlike NModbus, which throws ArgumentException when numberOfPoints is 0 or over 125,
            // this stub does not check the count and sends whatever it is given.
            byte[] request =
            {
                ReadHoldingRegistersCode,
                (byte)(startAddress >> 8),
                (byte)startAddress,
                (byte)(numberOfPoints >> 8),
                (byte)numberOfPoints,
            };

            return Execute(() =>
            {
                byte[] answer = _transport.SendReceive(slaveAddress, request);
                CheckFunctionCode(slaveAddress, ReadHoldingRegistersCode, answer);
                if (answer.Length != 2 + (2 * numberOfPoints) || answer[1] != 2 * numberOfPoints)
                {
                    throw new IOException(string.Format(
                        "The answer to reading {0} registers has the wrong length.", numberOfPoints));
                }

                var registers = new ushort[numberOfPoints];
                for (int i = 0; i < registers.Length; i++)
                {
                    registers[i] = (ushort)((answer[2 + (2 * i)] << 8) | answer[3 + (2 * i)]);
                }

                return registers;
            });
        }

        /// <summary>Writes 1 to 123 holding registers (function code 16).</summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            // Unlike NModbus, this stub does not check data first. A null array fails here with
            // NullReferenceException, where NModbus throws ArgumentNullException. An empty array,
            // or one longer than 123 registers, is sent as it is, where NModbus throws
            // ArgumentException.
            var request = new byte[6 + (2 * data.Length)];
            request[0] = WriteMultipleRegistersCode;
            request[1] = (byte)(startAddress >> 8);
            request[2] = (byte)startAddress;
            request[3] = (byte)(data.Length >> 8);
            request[4] = (byte)data.Length;
            request[5] = (byte)(2 * data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                request[6 + (2 * i)] = (byte)(data[i] >> 8);
                request[7 + (2 * i)] = (byte)data[i];
            }

            Execute(() =>
            {
                byte[] answer = _transport.SendReceive(slaveAddress, request);
                CheckFunctionCode(slaveAddress, WriteMultipleRegistersCode, answer);
                if (answer.Length != 5 || answer[1] != request[1] || answer[2] != request[2]
                    || answer[3] != request[3] || answer[4] != request[4])
                {
                    throw new IOException("The answer to writing registers does not echo the request.");
                }

                return true;
            });
        }

        /// <summary>
        /// Sends a message built by the caller and returns the answer as a <typeparamref name="TResponse"/>
        /// initialized from the slave address and the answer's PDU.
        /// </summary>
        public TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request)
            where TResponse : IModbusMessage, new()
        {
            return Execute(() =>
            {
                byte[] answer = _transport.SendReceiveCustom(request);
                CheckFunctionCode(request.SlaveAddress, request.FunctionCode, answer);
                var frame = new byte[answer.Length + 1];
                frame[0] = request.SlaveAddress;
                Buffer.BlockCopy(answer, 0, frame, 1, answer.Length);
                var response = new TResponse();
                response.Initialize(frame);
                return response;
            });
        }

        /// <summary>Disposes the transport and the link under it.</summary>
        public void Dispose()
        {
            _transport.Dispose();
        }

        private static void CheckFunctionCode(byte slaveAddress, byte functionCode, byte[] answer)
        {
            if (answer.Length >= 2 && answer[0] == (functionCode | 0x80))
            {
                throw new SlaveException(slaveAddress, functionCode, answer[1]);
            }

            if (answer.Length < 1 || answer[0] != functionCode)
            {
                throw new IOException(string.Format(
                    "The answer does not have function code {0}.", functionCode));
            }
        }

        private T Execute<T>(Func<T> exchange)
        {
            lock (_sync)
            {
                int attempt = 0;
                while (true)
                {
                    try
                    {
                        return exchange();
                    }
                    catch (Exception ex) when ((ex is TimeoutException || ex is IOException) && attempt < _transport.Retries)
                    {
                        attempt++;
                    }
                }
            }
        }
    }
}
