using System;
using System.IO.Ports;
using NModbus;
using NModbus.Serial;

namespace FA450Config.Model
{
    /// <summary>
    /// Switches a DP500 hand-held into and out of the mode in which it passes the sensor's Modbus
    /// traffic through, over the port that is already open. The port stays open: the sensor talks
    /// over it next.
    /// </summary>
    public class DP500Com : IDisposable
    {
        public const byte DP500_MODBUS_ID =            247;
        public const ushort MOD_ADR_DP500_SENSOR_MODE = 0xFA00; //1: pass the sensor's traffic through, 0: off

        private readonly SerialPort _port;
        private readonly IModbusMaster _master;

        public DP500Com(SerialPort port)
        {
            _port = port;
            _master = new ModbusFactory().CreateRtuMaster(new SerialPortAdapter(port));
        }

        public void SetUdSensorMode()
        {
            _master.WriteMultipleRegisters(DP500_MODBUS_ID, MOD_ADR_DP500_SENSOR_MODE, new ushort[] { 1 });
        }

        public void ResetUdSensorMode()
        {
            _master.WriteMultipleRegisters(DP500_MODBUS_ID, MOD_ADR_DP500_SENSOR_MODE, new ushort[] { 0 });
        }

        /// <summary>
        /// Hands the line over clean: drops what the DP500 left in the input. The master is not
        /// disposed, since that would close the shared port.
        /// </summary>
        public void Dispose()
        {
            if (_port.IsOpen) _port.DiscardInBuffer();
        }
    }
}
