// Stand-in for the NModbus package (not served here): the data part of a Modbus message.
namespace NModbus.Data
{
    /// <summary>
    /// Data carried by a Modbus message, as it goes on the wire.
    /// </summary>
    public interface IModbusMessageDataCollection
    {
        /// <summary>The data in network (big-endian) byte order.</summary>
        byte[] NetworkBytes { get; }

        /// <summary>The number of bytes in <see cref="NetworkBytes"/>.</summary>
        byte ByteCount { get; }
    }
}
