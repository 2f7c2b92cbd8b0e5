using System.Net.Sockets;
using FA450_ModBusLib;
using NModbus;

namespace FA450Config.Model
{
    /// <summary>
    /// The sensor the program talks to: over a serial port the view model sets MBMaster itself,
    /// over Ethernet ConnectModbusMaster builds a Modbus TCP master on Client.
    /// </summary>
    public class Sensor : FA450_ModBus
    {
        public TcpClient Client { get; set; }

        public string IpAddr { get; set; }

        public ushort Port { get; set; }

        public bool IsEthernetEnabled { get; set; }

        /// <summary>
        /// Connects Client to IpAddr:Port and makes a Modbus TCP master on it the sensor's master.
        /// </summary>
        public void ConnectModbusMaster()
        {
            Client.Connect(IpAddr, Port);
            MBMaster = new ModbusFactory().CreateMaster(Client);
            MBMaster.Transport.ReadTimeout = MB_RTU_READ_TO;
            MBMaster.Transport.WriteTimeout = MB_RTU_WRITE_TO;
            IsEthernetEnabled = true;
        }
    }
}
