/*
 * Runs the program's model classes against the simulated device. A Sensor opens its own TCP link,
 * and ModbusEvrato reads and writes identity, network, offset and process registers. The static
 * unit and value name tables are checked both ways, and DP500Com sets and clears a register over a
 * serial port that is already open. Each Evrato test builds its Sensor on a master from a fresh
 * Sim, seeds or inspects sim.Device registers directly, and compares them with what the model
 * returns.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using FA450_ModBusLib;
using FA450Config.Model;
using FA450Sim;
using ModbusLib;
using Xunit;

namespace FA450.Tests
{
    /// <summary>
    /// The program's model classes: the sensor's TCP link, the Evrato registers, the unit and value
    /// names, and the DP500 switch.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void Sensor_ConnectModbusMaster_ReadsOverTcp()
        {
            using var sim = new Sim();
            using var client = new TcpClient();
            // The port is the one Sim's TCP server reports; ConnectModbusMaster connects the given
            // TcpClient to it and builds MBMaster.
            var sensor = new Sensor { Client = client, IpAddr = "127.0.0.1", Port = (ushort)sim.StartTcp() };

            sensor.ConnectModbusMaster();

            Assert.True(sensor.IsEthernetEnabled);
            // The code signature is the device preset's, so a real request went over the
            // connection.
            Assert.Equal(0x71482155u, sensor.GetCodeSignature());
            // MBMaster is created by the Sensor, not through Sim's owned list, so Sim's Dispose
            // does not release it and the test disposes it itself.
            sensor.MBMaster.Dispose();
        }

        [Fact]
        public void Evrato_IdentityRegisters()
        {
            using var sim = new Sim();
            Device dev = sim.Device;
            var evrato = new ModbusEvrato(new Sensor { MBMaster = sim.TcpMaster() });
            // String fields take 8 registers each, so the material number starts right after the
            // Evrato serial at 4008.
            dev.SetString(4000, "EV-0001");
            dev.SetString(4008, "MAT-42");
            dev.SetU32(4016, 5550001);
            // A version is one 32-bit value with the major number in the high word and the minor
            // in the low word, shown with two minor digits: 0x00030001 reads as "3.01".
            dev.SetU32(4018, 0x00030001);
            dev.SetU32(4020, 0x00010002);
            // Dates are seconds since 1 January 1970; 1730764800 reads back as 5 November 2024.
            dev.SetU32(4022, 1730764800);
            dev.SetU32(4024, 1741910400);
            // Runtime is in seconds: 90061 = 86400 + 3600 + 60 + 1, one day, hour, minute and
            // second.
            dev.SetU32(4026, 90061);

            // The numeric serial at 4016 comes back as its decimal text.
            Assert.Equal(new[] { "EV-0001", "MAT-42", "5550001", "3.01", "1.02" }, new[]
            {
                evrato.GetSerialEvrato(), evrato.GetMaterialNumber(), evrato.GetSerial(), evrato.GetSoftwareVersion(), evrato.GetHardwareVersion()
            });
            Assert.Equal((new DateTime(2024, 11, 5), new DateTime(2025, 3, 14)), (evrato.GetProductionDate(), evrato.GetCalibrationDate()));
            Assert.Equal(new TimeSpan(1, 1, 1, 1), evrato.GetRuntime());

            evrato.SetSerialEvrato("EV-0002");
            evrato.SetMaterialNumber("MAT-43");
            // Both setters write the whole 8-register field, so the read back has no leftover
            // characters of the old text.
            Assert.Equal(("EV-0002", "MAT-43"), (dev.GetString(4000, 8), dev.GetString(4008, 8)));
        }

        [Fact]
        public void Evrato_IpSettingsHostNameAndAdopt()
        {
            using var sim = new Sim();
            var evrato = new ModbusEvrato(new Sensor { MBMaster = sim.TcpMaster() });

            Assert.Equal(IPAddress.Parse("192.168.1.50"), evrato.GetIpSettings().IpAddress);
            evrato.SetIpSettings(new IpSettings
            {
                IpAddress = IPAddress.Parse("10.1.2.3"), SubnetMask = IPAddress.Parse("255.255.255.0"),
                StdGateway = IPAddress.Parse("10.1.2.1"), DnsServer = IPAddress.Parse("10.1.2.1")
            });
            Assert.Equal(0x0302010Au, sim.Device.GetU32(3206));
            Assert.Equal("fa500", evrato.GetHostName());
            evrato.SetHostName("evrato-1");
            // The host name field spans 8 registers from 3214.
            Assert.Equal("evrato-1", sim.Device.GetString(3214, 8));

            evrato.AdoptIpSettings();
            // AdoptIpSettings writes the command value 0xFF00 to 3298, the same value the driver's
            // ApplyIpSettingsAfterReset writes.
            Assert.Equal(0xFF00, sim.Device.GetU16(3298));
        }

        [Fact]
        public void Evrato_SixOffsets()
        {
            using var sim = new Sim();
            var evrato = new ModbusEvrato(new Sensor { MBMaster = sim.TcpMaster() });
            // Each entry pairs a setter and getter with its float register; the six registers sit
            // two apart from 4030 to 4040.
            var offsets = new (Action<float> Set, Func<float> Get, int Address)[]
            {
                (evrato.SetTemperatureOffset, evrato.GetTemperatureOffset, 4030),
                (evrato.SetTemperatureOffsetFactory, evrato.GetTemperatureOffsetFactory, 4032),
                (evrato.SetHumidityOffset, evrato.GetHumidityOffset, 4034),
                (evrato.SetHumidityOffsetFactory, evrato.GetHumidityOffsetFactory, 4036),
                (evrato.SetPressureOffset, evrato.GetPressureOffset, 4038),
                (evrato.SetPressureOffsetFactory, evrato.GetPressureOffsetFactory, 4040)
            };

            // Address / 8 gives each register a different value (4030 gives 503.75), so a setter
            // that hit a neighbouring register fails the next check.
            foreach (var o in offsets) o.Set(o.Address / 8f);
            foreach (var o in offsets) Assert.Equal(o.Address / 8f, sim.Device.GetFloat(o.Address));
            // Negated addresses written straight into the device test the getters apart from the
            // setters.
            foreach (var o in offsets) sim.Device.SetFloat(o.Address, -o.Address);
            foreach (var o in offsets) Assert.Equal(-o.Address, o.Get());
        }

        [Fact]
        public void Evrato_ProcessData()
        {
            using var sim = new Sim();
            var evrato = new ModbusEvrato(new Sensor { MBMaster = sim.TcpMaster() });
            // The four process values are consecutive floats from 4100, in the order temperature,
            // humidity, dew point, pressure.
            sim.Device.SetFloat(4100, 21.5f);
            sim.Device.SetFloat(4102, 45f);
            sim.Device.SetFloat(4104, 9.06f);
            sim.Device.SetFloat(4106, 1013.25f);

            EvratoProcessData p = evrato.GetProcessData();

            Assert.Equal((21.5f, 45f, 9.06f, 1013.25f), (p.Temperature, p.RelativeHumidity, p.DewPoint, p.Pressure));
        }

        [Fact]
        public void UnitsValuesAndBusValue_MapNamesAndIndexesBothWays()
        {
            // Every unit number read from the device is written back as the same number.
            for (uint unit = 1; unit <= 12; unit++) Assert.Equal(unit, SSUnits.getUnitIndex(SSUnits.getUnitName(unit)));
            // Numbers outside 1 to 12 give an empty name, and an unknown name gives index 0 rather
            // than an error.
            Assert.Equal(("", "", 0u), (SSUnits.getUnitName(0), SSUnits.getUnitName(13), SSUnits.getUnitIndex("K")));
            // Value indexes run 0 to 8; 9 and -1 have no name.
            Assert.Equal(new[] { "Temperature", "Saturation pressure", "", "" }, new[]
            {
                ValIdx.getValName(0), ValIdx.getValName(8), ValIdx.getValName(9), ValIdx.getValName(-1)
            });
            // Lookup is exact: "Dew point" with a space is not found and gives -1.
            Assert.Equal(new[] { 3, -1 }, new[] { ValIdx.getValIdx("Dewpoint"), ValIdx.getValIdx("Dew point") });

            // BusValue turns a value index and a unit number into their names: 4 and 11 become
            // "Abs. humidity" and "g/kg", and the next check maps them back.
            var bus = new BusValue(4, 11);
            Assert.Equal(("Abs. humidity", "g/kg"), (bus.SelectedValue, bus.SelectedUnit));
            Assert.Equal((4, 11u), (ValIdx.getValIdx(bus.SelectedValue), SSUnits.getUnitIndex(bus.SelectedUnit)));
        }

        [Fact]
        public void DP500Com_SwitchesOverTheOpenPortAndLeavesItOpen()
        {
            using var sim = new Sim();
            SerialPort port = sim.OpenPty();

            // DP500Com gets the already opened port; disposing it must leave that port open.
            using (var dp500 = new DP500Com(port))
            {
                dp500.SetUdSensorMode();
                Assert.Equal(1, sim.Device.GetU16(0xFA00));
                dp500.ResetUdSensorMode();
            }

            // After ResetUdSensorMode the register is back to 0.
            Assert.Equal(0, sim.Device.GetU16(0xFA00));
            // Writes holds (address, register count) pairs, so setting and resetting were each one
            // single-register write to 0xFA00.
            Assert.Equal(new (ushort, ushort)[] { (0xFA00, 1), (0xFA00, 1) }, sim.Device.Writes);
            Assert.True(port.IsOpen);
            // A new RTU master on the same port still reads the preset serial, so the port stays
            // usable after DP500Com is gone.
            Assert.Equal("12345678", new FA450_ModBus(sim.RtuMaster(port)) { SlaveId = 1 }.getSerial());
        }
    }
}
