/*
 * Drives FA450_ModBus over Modbus RTU with slave id 1 on a pseudo-terminal served by the simulated
 * device. It covers the preset identity block, word-order detection from the marker register, the
 * fourteen measured values, and the request after a connection-mode call the device rejects.
 * Sim.RtuSensor opens the port at 19200 baud 8E1 and builds the master with 1000 ms timeouts and
 * no retries.
 */
using System;
using System.IO.Ports;
using System.Linq;
using FA450_ModBusLib;
using Xunit;

namespace FA450.Tests
{
    /// <summary>
    /// The driver over Modbus RTU on the stand-in's pseudo-terminal, as the program's serial link
    /// uses it.
    /// </summary>
    public class RtuLinkTests
    {
        [Fact]
        public void IdentityBlock_ReadsThePresetSensor()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort _);
            // Only the application signature at 16 is overwritten; the code signature stays the
            // preset value.
            sim.Device.SetU32(16, 0x71482190);

            Assert.Equal(0x71482155u, sensor.GetCodeSignature());
            Assert.Equal(0x71482190u, sensor.GetCodeSigApp());
            Assert.Equal("12345678", sensor.getSerial());
            Assert.Equal("4711", sensor.getProductionCode());
            Assert.Equal("1.05", sensor.getHwVersion());
            Assert.Equal("2.19", sensor.getSwVersion());
            Assert.Equal(new DateTime(2024, 11, 5), sensor.getProductionDate());
            Assert.Equal(new DateTime(2025, 3, 14), sensor.getCalDate());
            // The part number comes as eight digits with a leading zero.
            Assert.Equal("03020154", sensor.getPartNum());
            Assert.Equal(17002u, sensor.getAtexNum());
            // The raw runtime of 90061 seconds is formatted as days, hours, minutes and seconds.
            Assert.Equal("1d 1h 1m 1s", sensor.getRTCount());
            Assert.Equal(90061u, sensor.getRTCountRaw());
            Assert.Equal(3u, sensor.getOption());
        }

        [Theory]
        [InlineData(0xCDAB)]
        [InlineData(0xBADC)]
        public void SwappedWordOrder_ConnectsAsTheProgramDoes(int marker)
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort _);
            // Such a sensor lays 32-bit values with the low word first.
            sim.Device.SetRegisters(2499, (ushort)marker);
            // Low word first: 0x2155 then 0x7148 must combine to 0x71482155.
            sim.Device.SetRegisters(16, 0x2155, 0x7148);
            // 0x00BC614E is 12345678, so the serial is a 32-bit number shown in decimal.
            sim.Device.SetRegisters(2, 0x614E, 0x00BC);

            sensor.WordOrder = sensor.getMbWordOrderAct();

            Assert.Equal(0x71482155u, sensor.GetCodeSigApp());
            Assert.Equal("12345678", sensor.getSerial());
        }

        [Fact]
        public void ActualData_TakesFourteenFloatsInRegisterOrder()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort _);
            // Floats sit two registers apart from 1000; the values 0.5, 1.5 up to 13.5 all differ,
            // so a field read from the wrong slot fails.
            for (int i = 0; i < 14; i++) sim.Device.SetFloat(1000 + 2 * i, i + 0.5f);

            ActualData d = sensor.getActualData();

            Assert.Equal(Enumerable.Range(0, 14).Select(i => i + 0.5f), new[]
            {
                d.Temp, d.TempFahren, d.RelHum, d.DewPoint, d.DewPointFahren, d.AbsHum, d.AbsHumMg,
                d.HumGrade, d.VapRatio, d.SatPres, d.PartPres, d.AtmDP, d.AtmDpFahren, d.Pressure
            });
        }

        [Fact]
        public void ConnectionMode_IsSwallowedAndTheNextRequestGetsItsOwnAnswer()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort _);

            // The stand-in answers function 100 with exception 1; that answer must not be taken
            // for the answer of the identity read that follows, as on a CA5xx link.
            sensor.setConnectionMode(1);
            // The expected signature only comes back if the reply to function 100 was consumed
            // before this read.
            Assert.Equal(0x71482155u, sensor.GetCodeSigApp());
        }
    }
}
