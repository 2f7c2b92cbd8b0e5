// Stand-in for the NModbus package (not served here): the master's interfaces, as this program
// calls them.
using System;

namespace NModbus
{
    /// <summary>
    /// A Modbus master: reads and writes holding registers of a slave over its transport.
    /// </summary>
    public interface IModbusMaster : IDisposable
    {
        IModbusTransport Transport { get; }

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);

        TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new();
    }

    /// <summary>
    /// The link under a master; timeouts in milliseconds.
    /// </summary>
    public interface IModbusTransport : IDisposable
    {
        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        int Retries { get; set; }
    }

    /// <summary>
    /// A Modbus request or response.
    /// </summary>
    public interface IModbusMessage
    {
        byte FunctionCode { get; set; }

        byte SlaveAddress { get; set; }

        /// <summary>Slave address followed by the protocol data unit.</summary>
        byte[] MessageFrame { get; }

        /// <summary>Function code followed by the data.</summary>
        byte[] ProtocolDataUnit { get; }

        ushort TransactionId { get; set; }

        /// <summary>Fills the message from a received frame (slave address first).</summary>
        void Initialize(byte[] frame);
    }
}
