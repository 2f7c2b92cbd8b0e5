// Stand-in for the NModbus package (not served here): creates RTU and TCP masters.
using System;
using System.Net.Sockets;

namespace NModbus
{
    /// <summary>
    /// Creates Modbus masters.
    /// </summary>
    public class ModbusFactory
    {
        /// <summary>
        /// Creates a factory.
        /// </summary>
        public ModbusFactory()
        {
        }

        /// <summary>
        /// Creates an RTU master over a stream resource. The resource is used only while a request
        /// runs, so it may be opened or reconfigured later; disposing the master disposes it.
        /// </summary>
        /// <param name="streamResource">The stream, usually a <c>SerialPortAdapter</c>.</param>
        public IModbusMaster CreateRtuMaster(IStreamResource streamResource)
        {
            return new ModbusMaster(new RtuTransport(streamResource));
        }

        /// <summary>
        /// Creates a Modbus TCP master over a connected client; disposing the master closes the
        /// client's stream.
        /// </summary>
        /// <param name="client">The connected client.</param>
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusMaster(new TcpTransport(client));
        }
    }
}
