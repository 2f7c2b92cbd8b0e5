using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using FA450_ModBusLib;
using FA450Sim;
using NModbus;
using NModbus.Serial;

namespace FA450.Tests
{
    /// <summary>
    /// One test's stand-in sensor: the preset device, served in-process over TCP or a
    /// pseudo-terminal, and masters made on it the way the program makes them.
    /// </summary>
    internal sealed class Sim : IDisposable
    {
        private readonly List<IDisposable> _owned = new List<IDisposable>();

        public Sim()
        {
            Device.LoadPreset(Path.Combine(AppContext.BaseDirectory, "fa450.preset"));
        }

        public Device Device { get; } = new Device { Log = TextWriter.Null };

        /// <summary>
        /// Starts a TCP server on the loopback address and returns its port.
        /// </summary>
        public int StartTcp()
        {
            return Own(new TcpServer(Device, IPAddress.Loopback, 0)).Port;
        }

        /// <summary>
        /// A Modbus TCP master on a new connection, as the program's Ethernet link makes it.
        /// </summary>
        public IModbusMaster TcpMaster()
        {
            TcpClient client = Own(new TcpClient());
            client.Connect(IPAddress.Loopback, StartTcp());
            return Own(new ModbusFactory().CreateMaster(client));
        }

        /// <summary>
        /// The sensor over TCP with slave id 0, as the program's Ethernet link has it.
        /// </summary>
        public FA450_ModBus TcpSensor()
        {
            return new FA450_ModBus(TcpMaster());
        }

        /// <summary>
        /// A serial port on a new pseudo-terminal, opened at 19200 baud, 8E1.
        /// </summary>
        public SerialPort OpenPty()
        {
            RtuServer rtu = Own(RtuServer.OpenPty(Device));
            SerialPort port = Own(new SerialPort(rtu.PortName, 19200, Parity.Even, 8, StopBits.One));
            port.Open();
            return port;
        }

        /// <summary>
        /// An RTU master on the port with the program's serial timeouts and no retries.
        /// </summary>
        public IModbusMaster RtuMaster(SerialPort port)
        {
            IModbusMaster master = new ModbusFactory().CreateRtuMaster(new SerialPortAdapter(port));
            master.Transport.ReadTimeout = 1000;
            master.Transport.WriteTimeout = 1000;
            master.Transport.Retries = 0;
            return master;
        }

        /// <summary>
        /// The sensor over RTU on a pseudo-terminal, with Modbus id 1.
        /// </summary>
        public FA450_ModBus RtuSensor(out SerialPort port)
        {
            port = OpenPty();
            return new FA450_ModBus(RtuMaster(port)) { SlaveId = 1 };
        }

        public void Dispose()
        {
            for (int i = _owned.Count - 1; i >= 0; i--) _owned[i].Dispose();
        }

        private T Own<T>(T item) where T : IDisposable
        {
            _owned.Add(item);
            return item;
        }
    }
}
