/*
 * Checks FA450_ModBus's settings and production calls over Modbus TCP with slave id 0. Each
 * setter's result is inspected in the simulated device's registers, and each getter is checked
 * against values written straight into the device or read back after a setter. xUnit creates a new
 * instance per test, so every test gets its own Sim, preset device and TCP connection, and Dispose
 * releases them. Device.Locate turns the driver's address constants into register numbers, and
 * Writes records each write as an address with a register count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using FA450_ModBusLib;
using FA450Sim;
using HumCalibration;
using ModbusLib;
using Xunit;
using static FA450_ModBusLib.FA450_ModBus;

namespace FA450.Tests
{
    /// <summary>
    /// The driver's settings jobs over Modbus TCP against the stand-in: what lands in the device's
    /// registers and what the getters read from them.
    /// </summary>
    public class TcpSettingsTests : IDisposable
    {
        private readonly Sim _sim = new Sim();
        private readonly Device _dev;
        private readonly FA450_ModBus _sensor;

        public TcpSettingsTests()
        {
            _dev = _sim.Device;
            // The sensor's master is owned by _sim, so disposing _sim also closes the connection.
            _sensor = _sim.TcpSensor();
        }

        public void Dispose()
        {
            _sim.Dispose();
        }

        [Fact]
        public void RawActualDataAndPressureRaw_ReadTheRawBlock()
        {
            // Only the filtered counts and two floats are seeded; the other raw values checked
            // below come from the preset.
            _dev.SetU32(61010, 11);
            _dev.SetU32(61014, 33);
            _dev.SetFloat(61016, 44.5f);
            _dev.SetFloat(61024, 0.875f);

            RawActualData r = _sensor.getRawActualData();
            // Counts are 32-bit values; CntRFilter is at 61010 and CntMFilter at 61014.
            Assert.Equal(new uint[] { 123456, 234567, 1000000, 11, 33 }, new[] { r.CntR, r.CntS, r.CntM, r.CntRFilter, r.CntMFilter });
            Assert.Equal(new[] { 12345.6f, 23456.7f, 44.5f, 0.875f, 21.47f }, new[] { r.FreqR, r.FreqS, r.RelHumRaw, r.CapRatio, r.RawTemp });
            // getCntRS reads the same count as the raw block.
            CntRs cnt = _sensor.getCntRS();
            Assert.Equal(234567u, cnt.CntS);

            Pressure p = _sensor.getPressureRaw();
            Assert.Equal(new[] { 1013.25f, 1012.8f, 22.0f }, new[] { p.SystemAbsolute, p.AmbientAbsolute, p.AmbientTemperature });
        }

        [Fact]
        public void Rs485_SetAndGetWithWordOrders()
        {
            Rs485Setting preset = _sensor.getRs485();
            // The RS-485 block is six single registers from 2000: ID, baud code, parity, stop
            // bits, word-order marker and enable flag.
            Assert.Equal((1, 4, 1, 0, 0xABCD, true), (preset.ID, preset.Baud, preset.Par, preset.Stop, preset.WordOrder, preset.Enable));

            _sensor.setRs485(new Rs485Setting { ID = 7, Baud = 2, Par = 0, Stop = 1, WordOrder = 0xBADC, Enable = false });
            // An Enable of false is written as 0.
            Assert.Equal(new ushort[] { 7, 2, 0, 1, 0xBADC, 0 }, _dev.GetRegisters(2000, 6));
            Rs485Setting back = _sensor.getRs485();
            Assert.Equal((7, 2, 0, 1, 0xBADC, false), (back.ID, back.Baud, back.Par, back.Stop, back.WordOrder, back.Enable));

            _dev.SetU16(2499, 0xABCD);
            // getMbWordOrder reads the configured marker just stored at 2004 (BADC), while
            // getMbWordOrderAct reads 2499, set here to ABCD.
            Assert.Equal(eMbWordOrder.BADC, _sensor.getMbWordOrder());
            Assert.Equal(eMbWordOrder.ABCD, _sensor.getMbWordOrderAct());
        }

        [Fact]
        public void AnalogSettings_BothChannels()
        {
            // Each channel block holds index and error index as single registers, then the two
            // scale floats; channel 2 sits 100 registers after channel 1.
            _sensor.setAnaSettings(eAnalogChannel.Ch1, new AnaSetDat { Index = 1, ErrorIndex = 2, ScaleLow = 0f, ScaleHigh = 100f });
            _sensor.setAnaSettings(eAnalogChannel.Ch2, new AnaSetDat { Index = 3, ErrorIndex = 1, ScaleLow = -60f, ScaleHigh = 20f });

            Assert.Equal(new ushort[] { 1, 2 }, _dev.GetRegisters(2006, 2));
            // ScaleHigh is at 2010, so ScaleLow takes 2008 and 2009.
            Assert.Equal(100f, _dev.GetFloat(2010));
            Assert.Equal(new ushort[] { 3, 1 }, _dev.GetRegisters(2106, 2));
            Assert.Equal(-60f, _dev.GetFloat(2108));
            AnaSetDat ch2 = _sensor.getAnaSettings(eAnalogChannel.Ch2);
            Assert.Equal((3, 1, -60f, 20f), (ch2.Index, ch2.ErrorIndex, ch2.ScaleLow, ch2.ScaleHigh));
            Assert.Equal(100f, _sensor.getAnaSettings(eAnalogChannel.Ch1).ScaleHigh);
        }

        [Fact]
        public void AnalogCalibration_ValuesTestCurrentAndQuit()
        {
            // The constructor takes CurrentLow, CurrentLowIs, CurrentHigh and CurrentHighIs in
            // that order, as the read back of channel 2 shows.
            _sensor.SetAnalogCalVal(eAnalogChannel.Ch1, new Analog4_20Calibration(4f, 4.02f, 20f, 19.97f));
            _sensor.SetAnalogCalVal(eAnalogChannel.Ch2, new Analog4_20Calibration(4f, 3.98f, 20f, 20.03f));
            // Channel 1's CurrentLowIs is at 62110 and channel 2's CurrentHighIs at 62214, so the
            // two calibration blocks are 100 registers apart.
            Assert.Equal(4.02f, _dev.GetFloat(62110));
            Assert.Equal(20.03f, _dev.GetFloat(62214));
            Analog4_20Calibration ch2 = _sensor.GetAnalogCalVal(eAnalogChannel.Ch2);
            Assert.Equal((4f, 3.98f, 20f, 20.03f), (ch2.CurrentLow, ch2.CurrentLowIs, ch2.CurrentHigh, ch2.CurrentHighIs));
            Assert.Equal(19.97f, _sensor.GetAnalogCalVal(eAnalogChannel.Ch1).CurrentHighIs);

            _sensor.SetAnalogCalCurrent(eAnalogChannel.Ch2, 20f);
            _sensor.SetAnalogTestCurrent(eAnalogChannel.Ch1, 12f);
            _sensor.SetAnalogTestCurrent(eAnalogChannel.Ch2, 8f);
            // A nonzero value goes in first so that the zero checked below proves QuitAnalog wrote
            // it.
            _dev.SetU32(62204, 5);
            _sensor.QuitAnalog(eAnalogChannel.Ch2);
            // Channel 2's calibration current lands at 62200, and each channel's test current in
            // the second register of its block, 62102 and 62202.
            Assert.Equal(20f, _dev.GetFloat(62200));
            Assert.Equal(12f, _dev.GetFloat(62102));
            Assert.Equal(8f, _dev.GetFloat(62202));
            Assert.Equal(0u, _dev.GetU32(62204));
        }

        [Fact]
        public void AnalogCalibration_SecureRegistersOfBothChannels()
        {
            // The preset device reports a fresh analog calibration; after the writes below the
            // same call reports false.
            Assert.True(_sensor.AnalogCalibrationIsNew());
            // ANACALHIGH is stored as 2 at 60500.
            _sensor.AnalogCalSet(AnalogCalState.ANACALHIGH);
            _sensor.AnalogCalValLowSet(eAnalogChannel.Ch1, 4.1f);
            _sensor.AnalogCalValHighSet(eAnalogChannel.Ch1, 19.9f);
            _sensor.AnalogCalValLowSet(eAnalogChannel.Ch2, 3.9f);
            _sensor.AnalogCalValHighSet(eAnalogChannel.Ch2, 20.1f);
            _sensor.AnalogTest(12f);
            _sensor.AnalogMbTimeout(30);

            Assert.Equal(2u, _dev.GetU32(60500));
            // The test current is at 60504, channel 1's low and high values at 60508 and 60512,
            // and channel 2's at 60516 and 60518; the timeout sits between them at 60514 as a
            // 32-bit value.
            Assert.Equal(new[] { 12f, 4.1f, 19.9f, 3.9f, 20.1f }, new[] { 60504, 60508, 60512, 60516, 60518 }.Select(a => _dev.GetFloat(a)));
            Assert.Equal(30u, _dev.GetU32(60514));
            Assert.False(_sensor.AnalogCalibrationIsNew());
            Assert.Equal(new[] { 4.1f, 19.9f, 3.9f, 20.1f }, new[]
            {
                _sensor.AnalogCalValLowGet(eAnalogChannel.Ch1), _sensor.AnalogCalValHighGet(eAnalogChannel.Ch1),
                _sensor.AnalogCalValLowGet(eAnalogChannel.Ch2), _sensor.AnalogCalValHighGet(eAnalogChannel.Ch2)
            });
        }

        [Fact]
        public void CalibrationPoints_SortedByFrostPointAndReadBack()
        {
            // Kept so that the end can check that the calibration calls leave the transport's read
            // timeout as it was.
            int timeout = _sensor.MBMaster.Transport.ReadTimeout;
            // Given in frost-point order 10, -40, -10; the constructor takes temperature, frost
            // point, then CntM, CntR, CntS and relative humidity, as the read back of the last
            // point shows.
            _sensor.setCalVal(new List<CalibrationPoint>
            {
                new CalibrationPoint(20f, 10f, 1003, 1001, 1002, 45f),
                new CalibrationPoint(21f, -40f, 2003, 2001, 2002, 0.8f),
                new CalibrationPoint(22f, -10f, 3003, 3001, 3002, 9f)
            });
            // The temperature-compensation point has a block of its own; it must leave the points be.
            _sensor.setTempCompVal(new CalibrationPoint(-20f, -30f, 2900, 900, 1900, 50f), true);

            // The block is a point count followed by 12 registers per point: temperature at +1,
            // CntR, CntS and CntM at +3, +5 and +7, frost point at +9 and humidity at +11.
            int cal = Device.Locate(MOD_ADR_CALVAL);
            Assert.Equal(3, _dev.GetU16(cal));
            // The first stored point is the -40 one, so the points were sorted by frost point
            // before they were written.
            Assert.Equal(21f, _dev.GetFloat(cal + 1));
            Assert.Equal(new uint[] { 2001, 2002, 2003 }, new[] { _dev.GetU32(cal + 3), _dev.GetU32(cal + 5), _dev.GetU32(cal + 7) });
            Assert.Equal(-40f, _dev.GetFloat(cal + 9));
            Assert.Equal(0.8f, _dev.GetFloat(cal + 11));
            // The second point starts at +13, so its frost point is at 13 + 8 = 21.
            Assert.Equal(-10f, _dev.GetFloat(cal + 21));

            List<CalibrationPoint> back = _sensor.getCalVal();
            Assert.Equal(new[] { -40f, -10f, 10f }, back.Select(p => p.FrostP));
            // The temperatures moved with their points: 21, 22, 20.
            Assert.Equal(new[] { 21f, 22f, 20f }, back.Select(p => p.Temp));
            CalibrationPoint last = back[2];
            Assert.Equal((1001u, 1002u, 1003u, 45.0), (last.CntR, last.CntS, last.CntM, last.RelHum));
            Assert.Equal(timeout, _sensor.MBMaster.Transport.ReadTimeout);
        }

        [Fact]
        public void TempCompensationPoint_SetAndGet()
        {
            _sensor.setTempCompVal(new CalibrationPoint(-20f, -30f, 2900, 900, 1900, 50f), true);

            int tc = Device.Locate(MOD_ADR_CALTEMPVAL);
            // The enable flag is written as a 32-bit 1, with the temperature following at tc + 2.
            Assert.Equal(1u, _dev.GetU32(tc));
            Assert.Equal(-20f, _dev.GetFloat(tc + 2));
            // The counts follow in the order CntR, CntS, CntM, each as 32 bits.
            Assert.Equal(new uint[] { 900, 1900, 2900 }, new[] { _dev.GetU32(tc + 4), _dev.GetU32(tc + 6), _dev.GetU32(tc + 8) });
            Assert.Equal(50f, _dev.GetFloat(tc + 12));
            var back = new CalibrationPoint();
            // getTempCompVal fills the point passed by reference and returns true for the enabled
            // point just written.
            Assert.True(_sensor.getTempCompVal(ref back));
            Assert.Equal((-20f, -30f, 900u, 1900u, 2900u, 50.0), (back.Temp, back.FrostP, back.CntR, back.CntS, back.CntM, back.RelHum));
        }

        [Fact]
        public void FilterGrades_SetAndGetBothStages()
        {
            // Grades are single registers; each stage takes five registers: its grade, then the
            // boundary and hysteresis floats.
            var set = new FilterSet { InputFilterGrade = 8, Filter2StageGrade = 3 };
            set.Filter2Stage[0] = new S2StageFilter { FilterGrade = 4, Boundary = 1.5f, Hysteresis = 0.25f };
            set.Filter2Stage[1] = new S2StageFilter { FilterGrade = 16, Boundary = 3.5f, Hysteresis = 0.5f };
            _sensor.SetInputFilterGrade(set);

            // Input grade 8 is at 62500, stage grade 3 at 62501 and the first stage's grade 4 at
            // 62502.
            Assert.Equal(new ushort[] { 8, 3, 4 }, _dev.GetRegisters(62500, 3));
            Assert.Equal(1.5f, _dev.GetFloat(62503));
            // The second stage's grade is at 62502 + 5 = 62507.
            Assert.Equal(16, _dev.GetU16(62507));
            Assert.Equal(0.5f, _dev.GetFloat(62510));
            FilterSet back = _sensor.GetInputFilterGrade();
            Assert.Equal((8, 3), (back.InputFilterGrade, back.Filter2StageGrade));
            Assert.Equal(set.Filter2Stage, back.Filter2Stage);
        }

        [Fact]
        public void Boundary_AndExtendedBoundary()
        {
            // AutoCalEnable is left unset, and the read back shows it stays false.
            _sensor.setBoundary(new BoundarySet
            {
                BoundaryEnable = true, AutoCalReloadEnable = true, UpperBoundary = 90f, LowerBoundary = 10f,
                AutoCalOffset = 1f, AutoCalResetVal = 2f, BoundaryRandomOffset = 3f, AutoCalBndLow = 4f, BoundaryRandomDeviation = 5f
            });
            _sensor.setBoundaryExtended(new BoundaryExtendedSet { AutoCalDelay = 7200 });
            int bnd = Device.Locate(MOD_ADR_BOUNDARY);
            // The two enable flags land in the first two registers as 0x0100 and 1.
            Assert.Equal(new ushort[] { 0x0100, 1 }, _dev.GetRegisters(bnd, 2));
            Assert.Equal(90f, _dev.GetFloat(bnd + 2));
            // The seven floats follow from bnd + 2 in declaration order, two registers each, so
            // the last one is at bnd + 14.
            Assert.Equal(5f, _dev.GetFloat(bnd + 14));
            BoundarySet b = _sensor.getBoundary();
            Assert.Equal((false, true, true), (b.AutoCalEnable, b.BoundaryEnable, b.AutoCalReloadEnable));
            Assert.Equal(new[] { 90f, 10f, 1f, 2f, 3f, 4f, 5f }, new[]
            {
                b.UpperBoundary, b.LowerBoundary, b.AutoCalOffset, b.AutoCalResetVal, b.BoundaryRandomOffset, b.AutoCalBndLow, b.BoundaryRandomDeviation
            });
            // The extended block is separate and holds AutoCalDelay as a 32-bit value at its
            // start.
            Assert.Equal(7200u, _dev.GetU32(Device.Locate(MOD_ADR_BOUNDARY_EXT)));
            Assert.Equal(7200u, _sensor.getBoundaryExtended().AutoCalDelay);
        }

        [Fact]
        public void AutoCalibration_OffsetTempCompAndStability()
        {
            _sensor.setAutcalOffset(new AutoCal { Temperature = 25f, Offset = -1.5f });
            int offset = Device.Locate(MOD_ADR_AUTOCALOFFSET);
            // Temperature is written first, then Offset.
            Assert.Equal((25f, -1.5f), (_dev.GetFloat(offset), _dev.GetFloat(offset + 2)));
            // The actual offset and temperature come from 61022 and 61030 in the raw block, not
            // from the values just written.
            _dev.SetFloat(61022, 0.75f);
            _dev.SetFloat(61030, 23f);
            AutoCal act = _sensor.getActAutoCalOffset();
            Assert.Equal((0.75f, 23f), (act.Offset, act.Temperature));

            _sensor.setAutoCalTempComp(new AutoCalTempComp { Enable = true, TempLow = 15f, FactorLow = 0.3f, TempHigh = 45f, FactorHigh = 0.9f });
            _sensor.setAutoCalStability(new AutoCalStability { Enable = true, Prescaler = 60, TemperatureDeviation = 0.5f });
            // Enable is one register, then TempLow, FactorLow, TempHigh and FactorHigh as floats
            // from comp + 1, so FactorHigh lands at comp + 7.
            int comp = Device.Locate(MOD_ADR_AUTOTEMPCOMP);
            Assert.Equal(1, _dev.GetU16(comp));
            Assert.Equal((15f, 0.9f), (_dev.GetFloat(comp + 1), _dev.GetFloat(comp + 7)));
            AutoCalTempComp tc = _sensor.getAutoCalTempComp();
            Assert.Equal((true, 15f, 0.3f, 45f, 0.9f), (tc.Enable, tc.TempLow, tc.FactorLow, tc.TempHigh, tc.FactorHigh));

            int stability = Device.Locate(MOD_ADR_AUTOTEMPCOMPSTABILITY);
            // Enable and prescaler are single registers, and the temperature deviation float
            // follows at stability + 2.
            Assert.Equal(new ushort[] { 1, 60 }, _dev.GetRegisters(stability, 2));
            Assert.Equal(0.5f, _dev.GetFloat(stability + 2));
            AutoCalStability st = _sensor.getAutoCalStability();
            Assert.Equal((true, (ushort)60, 0.5f), (st.Enable, st.Prescaler, st.TemperatureDeviation));
        }

        [Fact]
        public void SystemAndInternalPressure_SetAndGet()
        {
            _sensor.setSysPresSet(new PresSet { SysPresExtEnable = true, SysPres = 1500f, RefPres = 1013.25f });
            // The external-pressure flag is a 32-bit value at 2012, followed by the system and
            // reference pressure floats.
            Assert.Equal(1u, _dev.GetU32(2012));
            Assert.Equal((1500f, 1013.25f), (_dev.GetFloat(2014), _dev.GetFloat(2016)));
            PresSet sys = _sensor.getSysPresSet();
            Assert.Equal((true, 1500f, 1013.25f), (sys.SysPresExtEnable, sys.SysPres, sys.RefPres));

            _sensor.setInternalPressureSettings(new InternalPressure { Type = InternalPressure.ePressureType.Absolute, Offset = -2.5f });
            // Absolute is stored as 1 at 2036, with the offset float at 2038.
            Assert.Equal(1u, _dev.GetU32(2036));
            Assert.Equal(-2.5f, _dev.GetFloat(2038));
            InternalPressure ip = _sensor.getInternalPressureSettings();
            Assert.Equal((InternalPressure.ePressureType.Absolute, -2.5f), (ip.Type, ip.Offset));
        }

        [Fact]
        public void OnePointCalibration_ValueResetDateAndOffsetBlock()
        {
            _sensor.setOnePointCalib(35f);
            Assert.Equal(35f, _dev.GetFloat(2018));
            _sensor.resetOnePointCalib();
            // resetOnePointCalib writes NaN to the same register.
            Assert.True(float.IsNaN(_dev.GetFloat(2018)));
            // The resulting offset and count are a separate pair from 2020, seeded here directly.
            _dev.SetFloat(2020, 1.25f);
            _dev.SetU32(2022, 3);
            OnePointCalibration result = _sensor.getOnePointCalib();
            Assert.Equal((1.25f, 3), (result.relHumOffset, result.cnt));

            _sensor.setOnePointCalibDate(new DateTime(2025, 6, 1));
            // The date is written as seconds since 1 January 1970: 20240 days × 86400 =
            // 1748736000.
            Assert.Equal(1748736000u, _dev.GetU32(2450));
            Assert.Equal(new DateTime(2025, 6, 1), _sensor.getOnePointCalibDate());

            _sensor.setOnePointCalibration(new Offset { Cnt = 2, Temp = 20f, SensorDp = -10f, RefDp = -9.5f, RelHumOffset = 0.4f });
            // A count register comes first, then Temp, SensorDp, RefDp and RelHumOffset as floats
            // from one + 1, so RelHumOffset is at one + 7.
            int one = Device.Locate(MOD_ADR_ONEPOINTCALIB);
            Assert.Equal(2, _dev.GetU16(one));
            Assert.Equal((20f, 0.4f), (_dev.GetFloat(one + 1), _dev.GetFloat(one + 7)));
            Offset o = _sensor.getOnePointCalibration();
            Assert.Equal(((ushort)2, 20f, -10f, -9.5f, 0.4f), (o.Cnt, o.Temp, o.SensorDp, o.RefDp, o.RelHumOffset));
        }

        [Fact]
        public void Location_SetAndGet()
        {
            Assert.Equal("Lab 1", _sensor.GetLocation());
            _sensor.SetLocation("Hall 3/B");
            // The location field is 8 registers from 2024.
            Assert.Equal("Hall 3/B", _dev.GetString(2024, 8));
            Assert.Equal("Hall 3/B", _sensor.GetLocation());
        }

        [Fact]
        public void NextCalibration_DateAndRuntime()
        {
            _sensor.setNextCalDate(new DateTime(2026, 3, 14));
            // 1773446400 is 20526 days × 86400 seconds after 1 January 1970.
            Assert.Equal(1773446400u, _dev.GetU32(2032));
            Assert.Equal(new DateTime(2026, 3, 14), _sensor.getNextCalDate());

            var now = new DateTime(2025, 1, 1, 8, 0, 0);
            _sensor.setNextCalDateRT(now.AddDays(10), now);
            // The stored value is the preset runtime counter plus the seconds until the date:
            // 90061 + 10 × 86400.
            Assert.Equal(90061u + 864000u, _dev.GetU32(2034));
        }

        [Fact]
        public void DisplayAlarmAndUnitSettings_SetAndGet()
        {
            _sensor.SetDispSet(new DisplaySet { Rotate = true, BlValue = 80, DimEnable = false, DimTimeout = 120 });
            // Rotate, backlight, dimming flag and timeout are single registers from 2060; the
            // language follows at 2064.
            Assert.Equal(new ushort[] { 1, 80, 0, 120 }, _dev.GetRegisters(2060, 4));
            DisplaySet d = _sensor.GetDispSet();
            Assert.Equal((true, (ushort)80, false, (ushort)120), (d.Rotate, d.BlValue, d.DimEnable, d.DimTimeout));
            _sensor.setLanguage(2);
            Assert.Equal(2, _dev.GetU16(2064));

            _sensor.SetAlarmSet(new AlarmSet { Enable = true, ValIdx = 7, Value = 30.5f, Hyst = 1.5f, Lim = 2 }, eAlarmChannel.Ch2);
            // Channel 2's alarm block starts at 2170: enable and value index, then the value and
            // hysteresis floats, then the limit at 2176.
            Assert.Equal(new ushort[] { 1, 7 }, _dev.GetRegisters(2170, 2));
            Assert.Equal((30.5f, 1.5f), (_dev.GetFloat(2172), _dev.GetFloat(2174)));
            Assert.Equal(2, _dev.GetU16(2176));
            // Channel 1's seven registers from 2070 stay zero, so the channel argument chose the
            // block.
            Assert.Equal(new ushort[7], _dev.GetRegisters(2070, 7));
            AlarmSet a = _sensor.GetAlarmSet(eAlarmChannel.Ch2);
            Assert.Equal((true, (ushort)7, 30.5f, 1.5f, (ushort)2), (a.Enable, a.ValIdx, a.Value, a.Hyst, a.Lim));
            // The parameterless overload reads a disabled alarm.
            Assert.False(_sensor.GetAlarmSet().Enable);

            _sensor.SetUnitSet(new UnitSet { Temp = 1, Pres = 2, AbsHum = 3 });
            // Each unit index is a 32-bit value, although UnitSet holds ushort fields.
            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { _dev.GetU32(2080), _dev.GetU32(2082), _dev.GetU32(2084) });
            UnitSet u = _sensor.GetUnitSet();
            Assert.Equal(((ushort)1, (ushort)2, (ushort)3), (u.Temp, u.Pres, u.AbsHum));
        }

        [Fact]
        public void MBus_DataWithHexIdAndManufacturerCode_AndValues()
        {
            // With the preset M-Bus block, the ID shows as eight zeros and the manufacturer as
            // "Unknown".
            MBusDat none = _sensor.GetMBusSet();
            Assert.Equal(("00000000", "Unknown"), (none.Id, none.Mfc));

            _sensor.SetMBusSet(new MBusDat { PrimAdr = 5, Id = "12345678", Medium = 9, Baudrate = 2, Mfc = "ZAL" });
            // Five 32-bit values are written from 3000: address, the ID parsed as hex digits,
            // medium, baud code and the manufacturer as three 5-bit letters with A = 1. Z, A and L
            // give 26 × 1024 + 1 × 32 + 12 = 26668.
            Assert.Equal(new uint[] { 5, 0x12345678, 9, 2, 26 * 1024 + 1 * 32 + 12 }, Enumerable.Range(0, 5).Select(i => _dev.GetU32(3000 + 2 * i)));
            MBusDat m = _sensor.GetMBusSet();
            Assert.Equal(((byte)5, "12345678", (byte)9, (byte)2, "ZAL"), (m.PrimAdr, m.Id, m.Medium, m.Baudrate, m.Mfc));

            var values = new List<MBusVal> { new MBusVal(3, 1), new MBusVal(0, 8) };
            _sensor.SetMBusValSet(values);
            // The value list starts with its count, 2, then two 32-bit values per entry.
            Assert.Equal(new uint[] { 2, 3, 1, 0, 8 }, Enumerable.Range(0, 5).Select(i => _dev.GetU32(3010 + 2 * i)));
            Assert.Equal(values, _sensor.GetMBusValSet());
        }

        [Fact]
        public void Profibus_DataAndValues()
        {
            _sensor.SetProfiSet(new ProfiDat { StatAddr = 126 });
            Assert.Equal(126u, _dev.GetU32(3400));
            Assert.Equal(126, _sensor.GetProfiSet().StatAddr);

            var values = new List<ProfiVal> { new ProfiVal(2, 3), new ProfiVal(7, 8) };
            _sensor.SetProfiValSet(values);
            // The Profibus list uses the same layout from 3402: the count, then pairs.
            Assert.Equal(new uint[] { 2, 2, 3, 7, 8 }, Enumerable.Range(0, 5).Select(i => _dev.GetU32(3402 + 2 * i)));
            Assert.Equal(values, _sensor.GetProfiValSet());
        }

        [Fact]
        public void IpSettings_BlockSingleAddressesAndActual()
        {
            IpSettings preset = _sensor.GetIpSettings();
            Assert.False(preset.Dhcp);
            Assert.Equal(new[] { "192.168.1.50", "255.255.255.0", "192.168.1.1", "192.168.1.1" },
                new[] { preset.IpAddress, preset.SubnetMask, preset.StdGateway, preset.DnsServer }.Select(a => a.ToString()));

            _sensor.SetIpSettings(new IpSettings
            {
                Dhcp = true, IpAddress = IPAddress.Parse("10.0.0.7"), SubnetMask = IPAddress.Parse("255.255.0.0"),
                StdGateway = IPAddress.Parse("10.0.0.1"), DnsServer = IPAddress.Parse("10.0.0.2")
            });
            // The DHCP flag is at 3200 and the MAC at 3202 to 3205, so the IP address starts at
            // 3206.
            Assert.Equal(1u, _dev.GetU32(3200));
            Assert.Equal(0x0700000Au, _dev.GetU32(3206));
            Assert.Equal(0x0200000Au, _dev.GetU32(3212));
            Assert.Equal(IPAddress.Parse("255.255.0.0"), _sensor.GetIpSettings().SubnetMask);

            _sensor.SetEthernetDHCP(false);
            _sensor.SetIpAddress(IPAddress.Parse("10.0.0.8"));
            _sensor.SetMask(IPAddress.Parse("255.0.0.0"));
            _sensor.SetGateway(IPAddress.Parse("10.0.0.9"));
            _sensor.SetDns(IPAddress.Parse("10.0.0.10"));
            Assert.Equal(new uint[] { 0, 0x0800000A, 0x000000FF, 0x0900000A, 0x0A00000A }, new[] { 3200, 3206, 3208, 3210, 3212 }.Select(a => _dev.GetU32(a)));
            Assert.False(_sensor.GetEthernetDHCP());
            Assert.Equal(new[] { "10.0.0.8", "255.0.0.0", "10.0.0.9", "10.0.0.10" },
                new[] { _sensor.GetIpAddress(), _sensor.GetMask(), _sensor.GetGateway(), _sensor.GetDns() }.Select(a => a.ToString()));

            // The actual settings sit 100 registers after the configured ones; 0x3301A8C0 has
            // bytes C0, A8, 01, 33 from low to high, which is 192.168.1.51.
            _dev.SetU32(3300, 1);
            _dev.SetU32(3306, 0x3301A8C0);
            Assert.Equal(IPAddress.Parse("192.168.1.51"), _sensor.GetIpAddressActual());
            IpSettings actual = _sensor.GetIpSettingsActual();
            Assert.Equal((true, IPAddress.Parse("192.168.1.51")), (actual.Dhcp, actual.IpAddress));
        }

        [Fact]
        public void HostNameAndMacAddress_SetAndGet()
        {
            Assert.Equal("fa500", _sensor.GetHostName());
            _sensor.SetHostName("sensor-7");
            Assert.Equal("sensor-7", _dev.GetString(3214, 8));
            Assert.Equal("sensor-7", _sensor.GetHostName());
            // A 15-character name with the NUL the program appends fills the 8 registers and no more.
            _sensor.SetHostName("sensor-12345678\0");
            // The last recorded write covers 8 registers from 3214, so the NUL did not spill into
            // a ninth.
            Assert.Equal(((ushort)3214, (ushort)8), _dev.Writes[^1]);
            Assert.Equal("sensor-12345678", _sensor.GetHostName());
            // A shorter even-length name without a NUL, as setIpData passes it, ends the old one.
            _sensor.SetHostName("km-0");
            // The read back of "km-0" alone shows that nothing of the longer name survives after
            // it.
            Assert.Equal("km-0", _sensor.GetHostName());

            _dev.SetU32(3202, 0x02112233);
            _dev.SetU32(3204, 0x44550000);
            // The MAC is the first six bytes of the two 32-bit values taken high byte first; the
            // last two bytes are not used.
            Assert.Equal(PhysicalAddress.Parse("02-11-22-33-44-55"), _sensor.GetMacAddress());
            Assert.Equal(PhysicalAddress.Parse("02-11-22-33-44-55"), _sensor.GetIpSettings().MacAddress);

            _dev.ClearWrites();
            _sensor.SetMacAddress(PhysicalAddress.Parse("02-AA-BB-CC-DD-EE"));
            // Setting the MAC writes 60044 and then 60040, not 3202, and the getter then returns
            // the new address.
            Assert.Equal(new ushort[] { 60044, 60040 }, _dev.Writes.Select(w => w.Address));
            Assert.Equal(PhysicalAddress.Parse("02-AA-BB-CC-DD-EE"), _sensor.GetMacAddress());
            // SetMac takes the two raw 32-bit values in the same layout as 3202.
            _sensor.SetMac(new uint[] { 0x02010203, 0x04050000 });
            Assert.Equal(PhysicalAddress.Parse("02-01-02-03-04-05"), _sensor.GetMacAddress());
        }

        [Fact]
        public void ModbusTcpSettings_BlockAndSingleValues()
        {
            ModbusTcpSettings preset = _sensor.GetModbusTcpSettings();
            Assert.Equal((1u, 502u, eMbWordOrder.ABCD, 60u), (preset.Id, preset.Port, preset.WordOrder, preset.SocketTimeout));

            _sensor.SetModbusTcpSettings(new ModbusTcpSettings { Id = 3, Port = 5020, WordOrder = eMbWordOrder.BADC, SocketTimeout = 30 });
            // Eight registers from 3222: id and port as 32-bit values with the high word first,
            // the word order in one register followed by an unused one, then the socket timeout as
            // 32 bits.
            Assert.Equal(new ushort[] { 0, 3, 0, 5020, 0xBADC, 0, 0, 30 }, _dev.GetRegisters(3222, 8));
            ModbusTcpSettings back = _sensor.GetModbusTcpSettings();
            Assert.Equal((3u, 5020u, eMbWordOrder.BADC, 30u), (back.Id, back.Port, back.WordOrder, back.SocketTimeout));

            _sensor.SetMBTCPUI(4);
            _sensor.SetMBTCPPort(1502);
            // The single setters keep that layout; the word order is passed as the raw marker
            // value.
            _sensor.SetMBTWordOrder(0xABCD);
            _sensor.SetMBTC_SocketTimeout(90);
            Assert.Equal(new ushort[] { 0, 4, 0, 1502, 0xABCD, 0, 0, 90 }, _dev.GetRegisters(3222, 8));
            Assert.Equal((4u, 1502u, (ushort)0xABCD, 90u), (_sensor.GetMBTCPUI(), _sensor.GetMBTCPPort(), _sensor.GetMBTCWordOrder(), _sensor.GetMBTC_SocketTimeout()));
        }

        [Fact]
        public void ReloadIpSettings_WritesTheStoreCommands()
        {
            _sensor.ReloadIpSettings(false);
            // ReloadIpSettings writes 0x00FF to 3298, or 0xFFFF when its argument is true;
            // ApplyIpSettingsAfterReset writes 0xFF00.
            Assert.Equal(0x00FF, _dev.GetU16(3298));
            _sensor.ReloadIpSettings(true);
            Assert.Equal(0xFFFF, _dev.GetU16(3298));
            _sensor.ApplyIpSettingsAfterReset();
            Assert.Equal(0xFF00, _dev.GetU16(3298));
        }

        [Fact]
        public void IoLink_FieldsAndDefaults()
        {
            _sensor.SetIOLVendorID(0x043A);
            _sensor.SetIOLDeviceID(0x0A0B0C);
            // Vendor and device ID are 32-bit values at 59000 and 59002.
            Assert.Equal((0x043Au, 0x0A0B0Cu), (_dev.GetU32(59000), _dev.GetU32(59002)));
            Assert.Equal((0x043Au, 0x0A0B0Cu), (_sensor.GetIOLVendorID(), _sensor.GetIOLDeviceID()));

            // Each text field comes with its start register and its size in registers: 32
            // registers hold 64 characters, and the URI's 50 hold 100.
            var fields = new (Action<string> Set, Func<string> Get, int Address, int Size)[]
            {
                (_sensor.SetIOLVendorName, _sensor.GetIOLVendorName, 59004, 32),
                (_sensor.SetIOLVendorText, _sensor.GetIOLVendorText, 59036, 32),
                (_sensor.SetIOLProductName, _sensor.GetIOLProductName, 59068, 32),
                (_sensor.SetIOLProductID, _sensor.GetIOLProductID, 59100, 32),
                (_sensor.SetIOLProductText, _sensor.GetIOLProductText, 59132, 32),
                (_sensor.SetIOLProductURI, _sensor.GetIOLProductURI, 59164, 50)
            };
            foreach (var f in fields)
            {
                // 2 × Size − 11 'x' characters plus the five-digit address make 2 × Size − 6
                // characters, close to the field's capacity. The address makes each text
                // different, so swapped fields fail.
                string text = new string('x', 2 * f.Size - 11) + f.Address;
                f.Set(text);
                Assert.Equal(text, _dev.GetString(f.Address, f.Size));
            }
            // The texts are read back only after all six sets, so a set that overwrote a
            // neighbouring field shows here.
            foreach (var f in fields)
            {
                Assert.Equal(new string('x', 2 * f.Size - 11) + f.Address, f.Get());
            }

            _sensor.RestoreIOLDefaults();
            // Restoring defaults writes 0xFF00 to both 59214 and 59215.
            Assert.Equal(new ushort[] { 0xFF00, 0xFF00 }, _dev.GetRegisters(59214, 2));
        }

        [Fact]
        public void ProductionWrites_ReadBackThroughTheGetters()
        {
            // ResetRTCount zeroes the runtime counter, which then reads "0d 0h 0m 0s".
            _sensor.ResetRTCount();
            // The part number comes back zero-padded to eight digits.
            _sensor.setPartNum("3020155");
            _sensor.setAtexNum(17003);
            _sensor.setSerial("87654321");
            _sensor.setProductionCode("4712");
            _sensor.setHwVersion("1.06");
            _sensor.setProductionDate(new DateTime(2024, 12, 1));
            _sensor.setCalDate(new DateTime(2025, 4, 1));

            Assert.Equal(("0d 0h 0m 0s", "03020155", 17003u), (_sensor.getRTCount(), _sensor.getPartNum(), _sensor.getAtexNum()));
            Assert.Equal(("87654321", "4712", "1.06"), (_sensor.getSerial(), _sensor.getProductionCode(), _sensor.getHwVersion()));
            Assert.Equal((new DateTime(2024, 12, 1), new DateTime(2025, 4, 1)), (_sensor.getProductionDate(), _sensor.getCalDate()));
            // Every write in this test, the production data included, went to register 60000 or
            // higher.
            Assert.All(_dev.Writes, w => Assert.True(w.Address >= 60000));
        }
    }
}
