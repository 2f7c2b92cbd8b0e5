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
            sim.Device.SetU32(16, 0x71482190);

            Assert.Equal(0x71482155u, sensor.GetCodeSignature());
            Assert.Equal(0x71482190u, sensor.GetCodeSigApp());
            Assert.Equal("12345678", sensor.getSerial());
            Assert.Equal("4711", sensor.getProductionCode());
            Assert.Equal("1.05", sensor.getHwVersion());
            Assert.Equal("2.19", sensor.getSwVersion());
            Assert.Equal(new DateTime(2024, 11, 5), sensor.getProductionDate());
            Assert.Equal(new DateTime(2025, 3, 14), sensor.getCalDate());
            Assert.Equal("03020154", sensor.getPartNum());
            Assert.Equal(17002u, sensor.getAtexNum());
            Assert.Equal("1d 1h 1m 1s", sensor.getRTCount());
            Assert.Equal(90061u, sensor.getRTCountRaw());
            Assert.Equal(3u, sensor.getOption());
        }

        [Fact]
        public void ActualData_TakesFourteenFloatsInRegisterOrder()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort _);
            for (int i = 0; i < 14; i++) sim.Device.SetFloat(1000 + 2 * i, i + 0.5f);

            ActualData d = sensor.getActualData();

            Assert.Equal(Enumerable.Range(0, 14).Select(i => i + 0.5f), new[]
            {
                d.Temp, d.TempFahren, d.RelHum, d.DewPoint, d.DewPointFahren, d.AbsHum, d.AbsHumMg,
                d.HumGrade, d.VapRatio, d.SatPres, d.PartPres, d.AtmDP, d.AtmDpFahren, d.Pressure
            });
        }

        [Fact]
        public void ConnectionMode_SendsFunction100AndSwallowsNotImplemented()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort port);

            sensor.setConnectionMode(1);

            // The master threw after sending; the stand-in's answer (exception 1 to function 100
            // from slave 1) is left on the line.
            var answer = new byte[3];
            for (int n = 0; n < answer.Length;) n += port.Read(answer, n, answer.Length - n);
            Assert.Equal(new byte[] { 1, 100 | 0x80, 1 }, answer);
        }
    }
}
