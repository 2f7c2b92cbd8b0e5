// Stand-in for the NModbus package (not served here): the master a serial line gets.
namespace NModbus
{
    /// <summary>
    /// A master over an RTU transport.
    /// </summary>
    internal sealed class ModbusSerialMaster : ModbusMaster, IModbusSerialMaster
    {
        /// <summary>
        /// Creates a master that owns <paramref name="transport"/>.
        /// </summary>
        public ModbusSerialMaster(RtuTransport transport)
            : base(transport)
        {
        }
    }
}
