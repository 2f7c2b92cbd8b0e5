using System.Net;
using System.Net.NetworkInformation;

namespace ModbusLib
{
    /// <summary>
    /// The device's Modbus TCP server settings.
    /// </summary>
    public class ModbusTcpSettings
    {
        public uint Id { get; set; }
        public uint Port { get; set; }
        public eMbWordOrder WordOrder { get; set; }
        /// <summary>
        /// uint.MaxValue when the device has no socket timeout setting.
        /// </summary>
        public uint SocketTimeout { get; set; }
    }

    /// <summary>
    /// The device's IP settings.
    /// </summary>
    public class IpSettings
    {
        public bool Dhcp { get; set; }
        public PhysicalAddress MacAddress { get; set; }
        public IPAddress IpAddress { get; set; }
        public IPAddress SubnetMask { get; set; }
        public IPAddress StdGateway { get; set; }
        public IPAddress DnsServer { get; set; }
    }

    /// <summary>
    /// The raw counts of the reference and the sensor capacitor.
    /// </summary>
    public class CntRs
    {
        public uint CntR;
        public uint CntS;
    }
}
