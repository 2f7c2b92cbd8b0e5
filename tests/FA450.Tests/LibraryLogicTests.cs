using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using FA450_ModBusLib;
using FA450Config.Data;
using FAxxCommon;
using FAxxCommon.Data;
using HumCalibration;
using ModbusLib;
using Xunit;

namespace FA450.Tests
{
    /// <summary>
    /// The libraries' own logic, without a device.
    /// </summary>
    public class LibraryLogicTests
    {
        [Theory]
        [InlineData(-10f, -20f, 39.735f)] // both over ice
        [InlineData(30f, 20f, 55.096f)]   // both over cold water
        [InlineData(60f, 40f, 36.934f)]   // temperature over water, dew point over cold water
        [InlineData(20f, -5f, 17.223f)]   // dew point over ice
        public void CalcRelHum_PicksTheMagnusRowOfEachValue(float temp, float dp, float expected)
        {
            // Both values are rounded to two decimal places before comparing.
            Assert.Equal(expected, HumCalib.CalcRelHum(temp, dp), 2);
        }

        [Fact]
        public void SensorType_NamesKnownUnknownAndEvratoSignatures()
        {
            Assert.Equal("FA500", SensorType.getTypeName(0x71482155));
            Assert.Equal("unknown", SensorType.getTypeName(0x12345678));
            Assert.True(SensorType.IsEvrato(0x71482190));
            Assert.False(SensorType.IsEvrato(0x71482155));
            Assert.Equal(TypeDescription.CpuType.STM32L431, SensorType.GetCpuType(0x71482235));
            Assert.Throws<InvalidOperationException>(() => SensorType.GetCpuType(0x12345678));
        }

        [Fact]
        public void Options_FirstMatchAndExtraction()
        {
            // 0x2C sets the bits 4, 8 and 32; the first match is MBus, with mask 4.
            SensorOption first = FaOptions.FindFirstMatchingSensorOption(0x2C);
            Assert.Equal("MBus", first.Name);
            Assert.Equal(4u, first.BitMask);
            Assert.Equal("None", FaOptions.FindFirstMatchingSensorOption(0).Name);
            // 64 is no option's mask, so nothing matches.
            Assert.Null(FaOptions.FindFirstMatchingSensorOption(64));

            Assert.Equal(new[] { "Analog", "Ethernet", "Profibus" },
                OptionExtractor.FromUInt32(0x83).Select(o => o.Name).OrderBy(n => n));
            // This is empty, although FindFirstMatchingSensorOption(0) gives None.
            Assert.Empty(OptionExtractor.FromUInt32(0));
            Assert.True(OptionExtractor.HasOption(0x83, FaOptions.Profibus));
            // MBus's mask 4 is not in 0x83 (128 + 2 + 1).
            Assert.False(OptionExtractor.HasOption(0x83, FaOptions.MBus));
        }

        [Fact]
        public void AddressModels_ConvertBothWays()
        {
            var mac = new MacAddressModel(PhysicalAddress.Parse("02-11-22-33-44-55"));
            Assert.Equal("02-11-22-33-44-55", mac.AddressString);
            Assert.Equal(0x021122334455UL, mac.AddressULong);
            // 0x02 in the first octet sets the locally administered bit.
            Assert.True(mac.IsLocal());
            // Only the low 48 bits count; the 0xFFFF above them is dropped.
            Assert.Equal(mac.Address, MacAddressModel.ConvertToPhysicalAddress(0xFFFF021122334455UL));

            var ip = new IpAddressModel(IPAddress.Parse("192.168.1.50"));
            Assert.Equal("192.168.1.50", ip.AddressString);
            // Setting Bytes also updates Address and AddressString.
            ip.Bytes = new byte[] { 10, 0, 0, 1 };
            Assert.Equal(new byte[] { 10, 0, 0, 1 }, ip.Bytes);
            Assert.Equal(IPAddress.Parse("10.0.0.1"), ip.Address);
            Assert.Equal("10.0.0.1", ip.AddressString);
        }

        [Fact]
        public void SensorStatus_ReportsTheHighestPriorityFault()
        {
            Assert.Equal(SensorStat.ERR_NOERROR, SSensorState.getSensorStat(0));
            // 0x81 also sets 0x80, which on its own gives ERR_NextCalElapsed; the 0x01 bit
            // outranks it.
            Assert.Equal(SensorStat.ERR_NOT_CALIBRATED, SSensorState.getSensorStat(0x81));
            Assert.Equal(SensorStat.ERR_TEMP, SSensorState.getSensorStat(0x30));
            // The 0x10 bit outranks 0x80 in the same way.
            Assert.Equal(SensorStat.ERR_HUM_RANGE, SSensorState.getSensorStat(0x90));
            Assert.Equal(SensorStat.ERR_NextCalElapsed, SSensorState.getSensorStat(0x80));
            // The 0x100 bit maps to no fault.
            Assert.Equal(SensorStat.ERR_NOERROR, SSensorState.getSensorStat(0x100));

            var state = new SensorState("Internal", true, 0x04);
            // With mask 0x04, a status with that bit set (0x06) gives false and one without it
            // (0x02) gives true.
            Assert.False(state.SetState(0x06));
            Assert.True(state.SetState(0x02));
        }

        [Fact]
        public void SensorData_TakesActualDataInTheSelectedUnit()
        {
            var actual = new ActualData { Temp = 20f, TempFahren = 68f, DewPoint = 5f, DewPointFahren = 41f, RelHum = 37f };
            var data = new SensorData();
            data.ActualData = actual;
            Assert.Equal(20f, data.Temp);
            // FrostP takes DewPoint (5) or DewPointFahren (41), depending on the unit.
            Assert.Equal(5f, data.FrostP);
            Assert.Equal(37f, data.RelHum);

            data.TempUnitIdx = SensorData.eTempSet.Fahrenheit;
            // ActualData is set again after the unit change, and the values are checked only after
            // that.
            data.ActualData = actual;
            Assert.Equal(68f, data.Temp);
            Assert.Equal(41f, data.FrostP);
        }

        [Fact]
        public void CalPointSettings_SavedAndLoadedThroughSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var settings = new CalPointSettings
            {
                CalPointList = new ObservableCollection<SensorCalibrationPoint>
                {
                    new SensorCalibrationPoint(20.5f, 1000, 2000, 3000, -40f, 0.8f),
                    new SensorCalibrationPoint(21f, 1100, 2100, 3100, 10f, 45f)
                },
                TempCalPoint = new SensorCalibrationPoint(-20f, 900, 1900, 2900, -30f, 50f)
            };
            try
            {
                settings.Save(file);
                CalPointSettings loaded = CalPointSettings.Load(file, FileAccess.Read);
                Assert.Equal(2, loaded.CalPointList.Count);
                // CntS is the third constructor argument (2100) and FrostP the fifth (-40).
                Assert.Equal(2100u, loaded.CalPointList[1].CntS);
                Assert.Equal(-40f, loaded.CalPointList[0].FrostP);
                Assert.Equal(-20f, loaded.TempCalPoint.Temp);
            }
            finally
            {
                // Runs even when an assert fails, so the file is always deleted.
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData(eMbWordOrder.ABCD, 0x1234, 0x5678)]
        [InlineData(eMbWordOrder.CDAB, 0x5678, 0x1234)]
        [InlineData(eMbWordOrder.BADC, 0x5678, 0x1234)]
        public void WordOrder_LaysThirtyTwoBitValues(eMbWordOrder order, int first, int second)
        {
            var modbus = new CS_Modbus { WordOrder = order };
            ushort[] b = new ushort[4];
            int idx = 0;
            modbus.WrU32(ref b, ref idx, 0x12345678);
            modbus.WrFloat(ref b, ref idx, 21.5f);
            Assert.Equal(new ushort[] { (ushort)first, (ushort)second }, b.Take(2));

            idx = 0;
            Assert.Equal(0x12345678u, modbus.RdU32(b, ref idx));
            Assert.Equal(21.5f, modbus.RdFloat(b, ref idx));
            // Each value takes two registers, so the two reads move idx from 0 to 4.
            Assert.Equal(4, idx);
        }

        [Fact]
        public void Strings_AndDates_ConvertBothWays()
        {
            var modbus = new CS_Modbus();
            // Two characters go in each register, the first in the high byte; an odd length pads
            // the last low byte with 0.
            Assert.Equal(new ushort[] { 0x4C61, 0x6220, 0x3100 }, modbus.StringToRegister("Lab 1"));
            // An even length gets an extra zero register as a terminator.
            Assert.Equal(new ushort[] { 0x4142, 0x0000 }, modbus.StringToRegister("AB"));
            // Reading stops at the first zero byte, so the 0x5858 after it is ignored.
            Assert.Equal("Lab 1", modbus.RegisterToString(new ushort[] { 0x4C61, 0x6220, 0x3100, 0x5858 }));

            var date = new DateTime(2025, 3, 14, 15, 9, 26);
            // The date is taken as UTC: 1741910400 is midnight of that day, plus 15 × 3600 + 9 ×
            // 60 + 26 = 54566 seconds.
            Assert.Equal(1741964966UL, modbus.ToUnixtime(date));
            Assert.Equal(date, modbus.ToCSharpTime(1741964966));
        }
    }
}
