using System;

namespace FA450_ModBusLib
{
    /// <summary>Structure for define analog values for set/get functions</summary>
    public struct AnaSetDat
    {
        /// <summary>signal source index<br />
        /// <br />
        /// Minimum value : 0<br />
        /// Maximum value : 65535
        /// </summary>
        public int Index
        {
            // As a struct, this is copied on assignment. A changed copy has no effect on the value
            // it came from.
            get => _index;
            set => _index = value;
        }

        /// <summary>error value index<br />
        /// <br />
        /// Minimum value : 0<br />
        /// Maximum value : 65535
        /// </summary>
        public int ErrorIndex
        {
            get => _errorIndex;
            set => _errorIndex = value;
        }

        /// <summary>signal scale: low end value<br />
        /// <br />
        /// Minimum value : -1000<br />
        /// Minimum value : 1000
        /// </summary>
        public float ScaleLow
        {
            get => _scaleLow;
            set => _scaleLow = value;
        }

        /// <summary>signal scale: high end value<br />
        /// <br />
        /// Minimum value : -1000<br />
        /// Minimum value : 1000
        /// </summary>
        public float ScaleHigh
        {
            get => _scaleHigh;
            set => _scaleHigh = value;
        }

        #region private members

        private int _index;
        private int _errorIndex;
        private float _scaleLow;
        private float _scaleHigh;

        #endregion
    }

    /// <summary>
    /// Structure for two stage filter configuartion, part of FilterSet
    /// </summary>
    public struct S2StageFilter
    {
        /// <summary>
        /// This is one stage of the two-stage filter. FilterSet holds exactly two of them.
        /// </summary>
        public ushort FilterOn;
        public ushort FilterPct;
        public ushort FilterGrade;
        public float Boundary;
        public float Hysteresis;
    }

    /// <summary>
    /// Structure for define all configuration for filtering
    /// </summary>
    public class FilterSet
    {
        /// <remarks>
        /// Values over 1000 means that no setting is store on device.
        /// </remarks>
        public ushort InputFilterGrade;
        /// <summary>
        /// This is the grade of the two-stage filter, alongside InputFilterGrade.
        /// </summary>
        public ushort Filter2StageGrade;
        /// <summary>
        /// This always has two entries, one per filter stage. They are value types, so each element
        /// must be changed in place in the array.
        /// </summary>
        public S2StageFilter[] Filter2Stage = new S2StageFilter[2];
    }

    /// <summary>
    /// Structure for temperature compensation of internal dewpoint mirror (option).
    /// </summary>
    public class TempCompData
    {
        public bool Enable { get; set; }
        public float TempLow { get; set; }
        public float TempHigh { get; set; }
        public float TempCompOffset { get; set; }
        public uint free { get; set; }

        /// <summary>
        /// All values start at their defaults: disabled and zero.
        /// </summary>
        public TempCompData()
        {
        }
    }

    /// <summary>
    /// Structure for actual relative humidity, dewpoint, temperature, absolute humidity and others of sensor
    /// </summary>
    public class ActualData
    {
        /// <summary>
        /// Read input register 1000<br />
        /// <br />
        /// Temperature in degree celsius
        /// </summary>
        public float Temp;

        /// <summary>
        /// Read input register 1014<br />
        /// <br />
        /// Temperature in degree fahrenheit
        /// </summary>
        public float TempFahren;

        /// <summary>
        /// Read input register 1002<br />
        /// <br />
        /// measured relative humidity in %
        /// </summary>
        public float RelHum;

        /// <summary>
        /// Read input register 1004<br />
        /// <br />
        /// measured pressure dewpoint in degree celsius
        /// </summary>
        public float DewPoint;

        /// <summary>
        /// Read input register 1016<br />
        /// <br />
        /// measured pressure dewpoint in degree fahrenheit
        /// </summary>
        public float DewPointFahren;

        /// <summary>
        /// Read input register 1006<br />
        /// <br />
        /// absolute humidty in g/m3
        /// </summary>
        public float AbsHum;

        /// <summary>
        /// Read input register 1018<br />
        /// <br />
        /// absolute humidty in mg/cubic foot
        /// </summary>
        public float AbsHumMg;

        /// <summary>
        /// Read input register 1008<br />
        /// <br />
        /// actual valid range of humidity grade in %
        /// </summary>
        public float HumGrade;

        /// <summary>
        /// Read input register 1010<br />
        /// <br />
        /// water vapor ratio in g/kg
        /// </summary>
        public float VapRatio;

        /// <summary>
        /// Read input register 1022<br />
        /// <br />
        /// saturation pressure in mbar
        /// </summary>
        public float SatPres;

        /// <summary>
        /// Read input register 1024<br />
        /// <br />
        /// partial pressure in mbar
        /// </summary>
        public float PartPres;

        /// <summary>
        /// Read input register 1026<br />
        /// <br />
        /// pressure dewpoint in Celsius, relative pressure
        /// </summary>
        public float AtmDP;

        /// <summary>
        /// Read input register 1028<br />
        /// <br />
        /// pressure dewpoint in Fahrenheit, relative pressure
        /// </summary>
        public float AtmDpFahren;

        /// <summary>
        /// Read input register 1012<br />
        /// <br />
        /// Pressure in mbar
        /// </summary>
        public float Pressure;
    }

    /// <summary>
    /// Structure for actual raw data and all relevant parameters for calibration from the sensor
    /// </summary>
    public class RawActualData
    {
        /// <summary>
        /// Read input register 1050<br />
        /// <br />
        /// measured reference counter value
        /// </summary>
        public uint CntR;

        /// <summary>
        /// Read input register 1052<br />
        /// <br />
        /// measured reference frequency in kHz
        /// </summary>
        public float FreqR;

        /// <summary>
        /// Read input register 1054<br />
        /// <br />
        /// measured sense counter value
        /// </summary>
        public uint CntS;

        /// <summary>
        /// Read input register 1056<br />
        /// <br />
        /// measured sense frequency in kHz
        /// </summary>
        public float FreqS;

        /// <summary>
        /// Read input register 1058<br />
        /// <br />
        /// measured time counter value
        /// </summary>
        public uint CntM;

        /// <summary>
        /// Read input register 1061<br />
        /// <br />
        /// filtered measured reference counter value
        /// </summary>
        public uint CntRFilter;

        /// <summary>
        /// Read input register 1063<br />
        /// <br />
        /// filtered measured sense counter value
        /// </summary>
        public uint CntSFilter;

        /// <summary>
        /// Read input register 1065<br />
        /// <br />
        /// filtered measured time counter value
        /// </summary>
        public uint CntMFilter;

        /// <summary>
        /// Read input register 1101<br />
        /// <br />
        /// measured relative humidity in % without auto calibration offset
        /// </summary>
        public float RelHumRaw;

        /// <summary>
        /// Read input register 1103<br />
        /// <br />
        /// measured pressure dewpoint  in degree celsius without auto calibration offset
        /// </summary>
        public float DpRaw;

        /// <summary>
        /// Read input register 1070<br />
        /// <br />
        /// actual temperature-corrected partial pressure in mbar
        /// </summary>
        public float PartPresRaw;

        /// <summary>
        /// Read input register 1105<br />
        /// <br />
        /// actual autocalibration offset applied to sensor, read <ref>AutoCal</ref> how to set internal device parameter
        /// </summary>
        public float AutoCalOffsetAct; 

        /// <summary>
        /// Read input register 1066<br />
        /// <br />
        /// capacitance ratio of sensor
        /// </summary>
        public float CapRatio;

        /// <summary>
        /// Read input register 1068<br />
        /// <br />
        /// temperature of internal dewpoint mirror (undocumented)
        /// </summary>
        public float RawTemp;
    }

    /// <summary>
    /// Structure for boundary checker and auto calibration settings
    /// </summary>
    public class BoundarySet
    {
        /// <summary>
        /// Configuration relative humidity grade enable<br />
        /// <br />
        /// TRUE if enable
        /// </summary>
        public bool BoundaryEnable;
        /// <summary>
        /// Configuration for auto calibration active<br />
        /// <br />
        /// TRUE if enable
        /// </summary>
        public bool AutoCalEnable;
        /// <summary>
        /// This sits next to AutoCalEnable and is stored as one more boolean of the boundary setup.
        /// </summary>
        public bool AutoCalReloadEnable;
        /// <summary>
        /// Configuration relative humidity grade upper bound<br />
        /// <br />
        /// Minimum value: 0.0 % rF<br />
        /// Maximum value: 100.0 % rF<br />
        /// </summary>
        public float UpperBoundary;
        /// <summary>
        /// Configuration relative humidity grade lower bound<br />
        /// <br />
        /// Minimum value: 0.0 % rF<br />
        /// Maximum value: 100.0 % rF<br />
        /// </summary>
        public float LowerBoundary;
        /// <summary>
        /// This is the auto calibration offset, in the same % rF terms as the boundaries above.
        /// </summary>
        public float AutoCalOffset;
        public float AutoCalResetVal;
        public float BoundaryRandomOffset;
        /// <summary>
        /// Configuration auto calibration tolerance boundary<br />
        /// <br />
        /// Minimum value: 0.0 % rF<br />
        /// Maximum value: 100.0 % rF<br />
        /// </summary>
        public float AutoCalBndLow;
        public float BoundaryRandomDeviation;
    }

    /// <summary>
    /// Structure for extended boundary check
    /// </summary>
    public class BoundaryExtendedSet
    {
        /// <summary>
        /// Configuration auto calibration delay time<br />
        /// <br />
        /// Minimum value: 0 s<br />
        /// Maximum value: 65535 s
        /// </summary>
        public uint AutoCalDelay = 3600;
    }

    /// <summary>
    /// Structure with setup parameters for sensor offset adjustment
    /// </summary>
    public class Offset
    {
        /// <summary>
        /// Configuration offset index<br />
        /// <br />
        /// Minimum value: 0 <br />
        /// Maximum value: 59
        /// </summary>
        public ushort Cnt;

        /// <summary>
        /// Configuration reference temperature in degree celsius used for this specific offset setup<br />
        /// <br />
        /// Minimum value: -200.0 °C<br />
        /// Maximum value: 400.0 °C<br />
        /// </summary>
        public float Temp;

        /// <summary>
        /// Configuration internal sensor dewpoint in degree celsius used for this specific offset setup<br />
        /// <br />
        /// Minimum value: -100.0 °C<br />
        /// Maximum value: 95.0 °C<br />
        /// </summary>
        public float SensorDp;

        /// <summary>
        /// Configuration reference dewpoint value in degree celsius used for this specific offset setup<br />
        /// <br />
        /// Minimum value: -100.0 °C<br />
        /// Maximum value: 95 °C<br />
        /// </summary>
        public float RefDp;

        /// <summary>
        /// Configuration relative humidity offset<br />
        /// <br />
        /// Minimum value: -100.0 %<br />
        /// Maximum value: 100.0 %<br />
        /// </summary>
        public float RelHumOffset;
    }

    /// <summary>
    /// Structure with setup parameters for auto calibration
    /// </summary>
    public class AutoCal
    {
        /// <summary>
        /// Configuration auto calibration temperature<br />
        /// <br />
        /// Minimum value: -200.0 °C<br />
        /// Maximum value: 200 °C<br />
        /// </summary>
        public float Temperature;

        /// <summary>
        /// Configuration offset for relative humidity in percent<br />
        /// <br />
        /// Minimum value: -25.0 %<br />
        /// Maximum value:  25.0 %<br />
        /// </summary>
        public float Offset;
    }

    /// <summary>
    /// Structure with setup parameters for auto calibration temperature compensation
    /// </summary>
    public class AutoCalTempComp
    {
        /// <summary>
        /// Auto calibration temperature compensation enable
        /// </summary>
        public bool Enable;

        /// <summary>
        /// Low end reference temperature for interpolated temperature compensation<br />
        /// <br />
        /// Minimum value: -200.0 °C<br />
        /// Maximum value: 200 °C<br />
        /// </summary>
        public float TempLow = 20f;

        /// <summary>
        /// Faktor for low end temperaturecompensation for interpolation
        /// </summary>
        public float FactorLow = 0.2f;

        /// <summary>
        /// High end temperaturecompensation for interpolation <br />
        /// <br />
        /// Minimum value: -200.0 °C<br />
        /// Maximum value: 200 °C<br />
        /// </summary>
        public float TempHigh = 50f;

        /// <summary>
        /// Faktor for high end temperaturecompensation for interpolation
        /// </summary>
        public float FactorHigh = 1f;
    }

    /// <summary>
    /// Structure with setup parameters for auto calibration stability detection
    /// </summary>
    public class AutoCalStability
    {
        /// <summary>
        /// Auto calibration stability detection enable
        /// </summary>
        public bool Enable;
        /// <summary>
        /// Auto calibration stability detection prescaler in minutes<br />
        /// <br />
        /// Minimum value: 5 Minutes<br />
        /// Maximum value: 240 Minutes
        /// </summary>
        public ushort Prescaler = 36;

        /// <summary>
        /// Auto calibration stability detection temperature deviation in Kelvin<br />
        /// <br />
        /// Minimum value: 1 K<br />
        /// Maximum value: 10 K
        /// </summary>
        public float TemperatureDeviation = 2;
    }

    /// <summary>
    /// Structure with setup parameter for pressure.<br />
    /// Use this parameters for satudation pressure and value dewpoint temperature.
    /// </summary>
    public class PresSet
    {
        /// <summary>
        /// The defaults are the standard atmosphere of 1013.25 mbar for both values, with the
        /// external system pressure switched off.
        /// </summary>
        public PresSet()
        {
            SysPresExtEnable = false;
            SysPres = 1013.25f;
            RefPres = 1013.25f;
        }
        /// <summary>
        /// Enable use system pressure <paramref name="SysPres" /><br />
        /// <br />
        /// true when use <paramref name="SysPres" />
        /// </summary>
        public bool SysPresExtEnable { get; set; }

        /// <summary>
        /// System monitoring pressure in mbar<br />
        /// <br />
        /// Minimum: if(RefPres– 50 mbar) > 23.4mbar <br />
        /// &emsp;&emsp;&emsp;then 23.4mbar else(RefPres– 50 mbar)<br />
        /// Maximale: if(RefPres + 50 mbar) < 2000mbar<br />
        /// &emsp;&emsp;&emsp;then 2000mbar else(RefPres + 50 mbar)
        /// </summary>
        public float SysPres { get; set; }

        /// <summary>
        /// Device internal referece pressure<br />
        /// <br />
        /// Minimum: if(SysPres– 50 mbar) > 23.4mbar<br />
        /// &emsp;&emsp;&emsp;then 23.4mbar<br />
        /// &emsp;&emsp;&emsp;else(SysPres – 50 mbar)<br />
        /// Maximale: if(SysPres + 50 mbar) < 2000mbar<br />
        /// &emsp;&emsp;&emsp;then 2000mbar<br />
        /// &emsp;&emsp;&emsp;else(SysPres + 50 mbar)
        /// </summary>
        public float RefPres { get; set; }

    }

    /// <summary>
    /// Structure with setup parameters for internal pressure
    /// </summary>
    public class InternalPressure
    {
        /// <summary>
        /// The numeric values of this enum are the values exchanged with the device, so they must
        /// not be renumbered.
        /// </summary>
        public enum ePressureType { Relative = 0x0000, Absolute = 0x0001 };

        /// <summary>
        /// Type of the connected sensor<br />
        /// </summary>
        public ePressureType Type;

        /// <summary>
        /// This is the offset applied to the internal pressure reading.
        /// </summary>
        public float Offset;
    }
    
    /// <summary>
    /// Structure for one point calibration
    /// </summary>
    public class OnePointCalibration
    {
        /// <summary>
        /// This is the humidity offset for one calibration point, together with its point counter.
        /// </summary>
        public float relHumOffset { get; set; }
        public int cnt { get; set; }
    }

    /// <summary>
    /// Structure for setup display configuration
    /// </summary>
    public class DisplaySet
    {
        /// <summary>
        /// Configuration rotated screen<br />
        /// <br />
        /// TRUE if rotate screen. Set to upside down screen orientation.
        /// </summary>
        public bool Rotate;

        /// <summary>
        /// Configuration for backlight brightness<br />
        /// <br />
        /// Minimum value: 0 percent<br />
        /// Maximum value: 100 percent
        /// </summary>
        public ushort BlValue;

        /// <summary>
        /// Configuration for auto dim screen <br />
        /// <br />
        /// TRUE if enable auto dimming.
        /// </summary>
        public bool DimEnable;

        /// <summary>
        /// Configuration for auto dim screen timeout in seconds<br />
        /// <br />
        /// Minimum value: 0 seconds<br />
        /// Maximum value: 65535 seconds
        /// </summary>
        public ushort DimTimeout;
    }

    /// <summary>
    /// Structure for alarms with relay output (only applicable in FA500 relais version)
    /// </summary>
    public class AlarmSet
    {
        /// <summary>
        /// Configuration for alarm activation<br />
        /// <br />
        /// TRUE if use alarm.
        /// </summary>
        public bool Enable;

        /// <summary>
        /// Configuration for reference value<br />
        /// <br />
        /// Minimum value: 0<br />
        /// Maximum value: 11
        /// 
        /// /// <example>
        /// For example "Index = 5" means Suctionpressure, use <see cref="Pressure" /> function 
        /// to convert value to those unit that host system use.
        /// </example>
        /// </summary>
        /// <remarks>
        /// Device use this <see cref="ValIdx" /> like this:
        /// <list type="table">
        /// <listheader>
        /// <term>ValIdx</term>
        /// <term>Use valuie</term>
        /// </listheader>
        /// <item> 0
        /// <description>dewpoint temperature in degree celsius <see cref="TempIdx.Celsius" /> </description>
        /// </item>
        /// <item> 1
        /// <description>dewpoint temperature in degree fahrenheit <see cref="TempIdx.Fahrenheit" /> </description>
        /// </item>
        /// <item> 2
        /// <description>relative humidity <see cref="ActualData.RelHum" /></description>
        /// </item>
        /// <item> 3
        /// <description>absolute humidity <see cref="ActualData.AbsHum" /></description>
        /// </item>
        /// <item> 4
        /// <description>reserved, not used</description>
        /// </item>
        /// <item> 5
        /// <description>atmospheric (relativ) pressure dewpoint temperature in degree celsius <see cref="TempIdx.Celsius"/></description>
        /// </item>
        /// <item> 6
        /// <description>atmospheric (relativ) pressure dewpoint temperature in degree fahrenheit <see cref="TempIdx.Fahrenheit"/></description>
        /// </item>
        /// <item> 7
        /// <description>temperature in degree celsius <see cref="TempIdx.Celsius"/></description>
        /// </item>
        /// <item> 8
        /// <description>temperature in degree fahrenheit <see cref="TempIdx.Fahrenheit"/></description>
        /// </item>
        /// <item> 9
        /// <description>absolute humidity in milligram per cubic foot</description>
        /// </item>
        /// <item> 10
        /// <description>mixing ratio in grams per kg <see cref="ActualData.VapRatio" /></description>
        /// </item>
        /// <item> 11
        /// <description>pressure in mBar <see cref="PressInx.MBar" /></description>
        /// </item>
        /// </list>
        /// </remarks>
        public ushort ValIdx = 4;

        /// <summary>
        /// Configuration refernece value for alarm activate<br />
        /// <br />
        /// Minimum value: -273.15<br />
        /// Maximum value: 10.000
        /// </summary>
        public float Value = 20.0f;

        /// <summary>
        /// Configuration hysteresis value<br />
        /// <br />
        /// Minimum value: 0<br />
        /// Maximum value: 1 mal <paramref name="Value" />
        /// </summary>
        public float Hyst = 2.0f;
        /// <summary>
        /// This is an alarm limit setting with a default of 1.
        /// </summary>
        public ushort Lim = 1;
    }

    /// <summary>
    /// Structure for setup unit display
    /// </summary>
    public class UnitSet
    {
        /// <summary>
        /// unit for temperature <see cref="TempIdx" /><br />
        /// <br />
        /// Use <see cref="Temperature.FA_GetTempUnit" /> to find out how to use
        /// </summary>
        public ushort Temp;

        /// <summary>
        /// unit for pressure see <see cref="PressInx" /><br />
        /// <br />
        /// Use <see cref="Pressure.FA_GetPressUnit" /> to find out how to use
        /// </summary>
        public ushort Pres;

        /// <summary>
        /// unit for absolute humidity <see cref="AbsHumIdx" /><br />
        /// <br />
        /// Use <see cref="AbsHumidity.GetAbsHumUnit" /> to find out how to use
        /// </summary>
        public ushort AbsHum;
    }

    /// <summary>
    /// Structure for M-Bus configuration
    /// </summary>
    public class MBusDat
    {
        /// <summary>
        /// M-bus primary address<br />
        /// <br />
        /// Minimum value: 0<br />
        /// Maximum value: 255
        /// </summary>
        public byte PrimAdr;

        /// <summary>
        /// M-Bus identification number<br />
        /// <br />
        /// Minimum value: 0x00000001<br />
        /// Maximum value: 0x99999999
        /// </summary>
        public string Id;

        /// <summary>
        /// M-bus used medium used for "Medium" registry in M-Bus data model <br />
        /// <br />
        /// Use <paramref name="MBusMedium.GetMediumName" /> to find out how to use
        /// </summary>
        public byte Medium;

        /// <summary>
        /// M-bus baudrate<br />
        /// Use <paramref name="MBusBaud.GetBaudrateName" /> to find out how to use
        /// </summary>
        public byte Baudrate;

        /// <summary>
        /// M-bus manufacturer code assign by the FD organisation<br />
        /// <br />
        /// ASCII <br />
        /// Minimum value: "AAA"<br />
        /// Maximum value: "ZZ"
        /// </summary>
        public string Mfc;
    }

    /// <summary>
    /// Structure for M-Bus program variables
    /// </summary>
    public struct MBusVal
    {
        /// <summary>
        /// value index<br />
        /// For available value see <see cref="MBusValues" /> <br />
        /// </summary>
        public uint valueIdx;

        /// <summary>
        /// unit index<br />
        /// Unit for pressure see <see cref="PressInx" /><br />
        /// Unit for absolute humidity <see cref="AbsHumIdx" /><br />
        /// Unit for temperature <see cref="TempIdx" /><br />
        /// </summary>
        public uint unitIdx;

        /// <summary>
        /// This fills both fields at once. A default MBusVal has both indexes at 0.
        /// </summary>
        public MBusVal(uint vidx, uint uidx)
        {
            valueIdx = vidx;
            unitIdx = uidx;
        }
    }

    /// <summary>
    /// Class to set/get program variable (registry) and unit for M-Bus
    /// </summary>
    public static class MBusBaud
    {
        /// <summary>
        /// Get M-bus baudrate<br />
        /// Use this function to find available baudrate for M-Bus
        /// </summary>
        /// <see langword="string">
        /// Available baudrates:
        /// "2400"
        /// "4800"
        /// "9600"
        /// </see>
        public static string GetBaudrateName(uint baudIndex)
        {
            // Only indexes 0..2 exist, and any other index throws IndexOutOfRangeException.
            return _baudrates[baudIndex];
        }

        #region private members

        /// <summary>
        /// The array position is the baud index used by the device, so the entries must stay in
        /// this order.
        /// </summary>
        private static readonly string[] _baudrates = {
            "2400",
            "4800",
            "9600"
        };

        #endregion
    }

    /// <summary>
    /// Class to set/get program variable (registry) and unit for M-Bus
    /// </summary>
    public static class MBusMedium
    {
        /// <summary>
        /// Get M-Bus medium<br />
        /// Use this function to find available medium for M-Bus
        /// </summary>
        /// <see langword="string">
        /// Available mediums:
        /// "Other"
        /// "Oil"
        /// "Electricity"
        /// "Gas"
        /// "Heat"
        /// "Steam"
        /// "Hot Water"
        /// "Water"
        /// "H.C.A."
        /// "Compressed Air"
        /// "C.L.M. - in"
        /// "C.L.M. - out"
        /// "Hot Water Mode 2"
        /// "Water Mode 2"
        /// "Bus / System"
        /// "Reserved"
        /// </see>
        public static string GetMediumName(uint mediumIndex)
        {
            // Only indexes 0..15 exist, and larger values throw IndexOutOfRangeException.
            return _mediums[mediumIndex];
        }

        #region private members

        /// <summary>
        /// The position in this array is the M-Bus medium code, so it must not be reordered.
        /// </summary>
        private static readonly string[] _mediums = {
            /* index is medium value */
            "Other",
            "Oil",
            "Electricity",
            "Gas",
            "Heat",
            "Steam",
            "Hot Water",
            "Water",
            "H.C.A.",
            "Compressed Air",
            "C.L.M. - in",
            "C.L.M. - out",
            "Hot Water Mode 2",
            "Water Mode 2",
            "Bus / System",
            "Reserved"
        };

        #endregion
    }

    /// <summary>
    /// Structure for Profibus configuration
    /// </summary>
    public class ProfiDat
    {
        /// <summary>
        /// Station address<br />
        /// <br />
        /// Use Get and SetProfi... to set  station address <br />
        /// Minimum value: 0<br />
        /// Maximum value: 126<br />
        /// 
        /// <note type="warning">damage of installation</note> 
        /// <example>To avoid emergency stop of installation,<br />
        /// work on local computer loaded with loopback driver <br /> 
        /// do not change variable directly like '.StatAddr = .... '</example>
        /// </summary>
        public byte StatAddr;
    }

    /// <summary>
    /// Structure for Profibus program variables
    /// </summary>
    public struct ProfiVal
    {
        /// <summary>
        /// value index<br />
        /// For available value see <see cref="ProfiValues" /> <br />
        /// </summary>
        public uint valueIdx;

        /// <summary>
        /// unit index<br />
        /// Unit for pressure see <see cref="PressInx" /><br />
        /// Unit for absolute humidity <see cref="AbsHumIdx" /><br />
        /// Unit for temperature <see cref="TempIdx" /><br />
        /// </summary>
        public uint unitIdx;


        /// <summary>
        /// This fills the value and unit index in one step.
        /// </summary>
        public ProfiVal(uint vidx, uint uidx)
        {
            valueIdx = vidx;
            unitIdx = uidx;
        }
    }





    /// <summary>
    /// Structure for handle external pressure
    /// </summary>
    public class Pressure
    {
        /// <summary>
        /// External absolute pressure in mbar.<br />
        /// If not set, the value is Nan
        /// </summary>
        public float SystemAbsolute = float.NaN;

        /// <summary>
        /// Absolute pressure in mbar given by an external sensor.<br />
        /// If not set, the value is Nan
        /// </summary>
        public float AmbientAbsolute = float.NaN;

        /// <summary>
        /// Temperatur in degree celsius given by an external sensor.
        /// If not set, the value is Nan
        /// </summary>
        public float AmbientTemperature = float.NaN;
    }

    
}
