/*
 * Maps the Evrato register layout onto the Sensor given to the constructor. Each getter or setter
 * reads or writes fixed holding-register addresses through the sensor's helpers and turns the raw
 * words into strings, DateTime, TimeSpan or floats. Nothing is cached, so every call is a fresh
 * Modbus request. The IP and host-name methods pass straight through to the sensor's own Ethernet
 * methods, and AdoptIpSettings is what makes the device use the values written by them.
 */
using System;
using FA450_ModBusLib;
using ModbusLib;

namespace FA450Config.Model
{
    /// <summary>
    /// The registers of the Evrato (KM) devices, reached through the sensor's register helpers.
    /// Their IP settings are the sensor's Ethernet registers.
    /// </summary>
    public class ModbusEvrato
    {
        /// <summary>
        /// The serial takes 4000 to 4007 and the material number 4008 to 4015, so 4016 is the first
        /// register after both strings.
        /// </summary>
        public const ushort MOD_ADR_EVRATO_SERIAL =           4000; //String, 8 registers
        public const ushort MOD_ADR_EVRATO_SERIAL_SIZE =      8;
        public const ushort MOD_ADR_EVRATO_MATERIAL_NUMBER =  4008; //String, 8 registers
        public const ushort MOD_ADR_EVRATO_MATERIAL_SIZE =    8;
        /// <summary>
        /// From here the addresses step by 2, and each one is read through getU32 or getFloat.
        /// </summary>
        public const ushort MOD_ADR_EVRATO_CS_SERIAL =        4016;
        public const ushort MOD_ADR_EVRATO_SW_VERSION =       4018;
        public const ushort MOD_ADR_EVRATO_HW_VERSION =       4020;
        public const ushort MOD_ADR_EVRATO_PRODUCTION_DATE =  4022;
        public const ushort MOD_ADR_EVRATO_CALIBRATION_DATE = 4024;
        public const ushort MOD_ADR_EVRATO_RUNTIME =          4026; //Seconds
        public const ushort MOD_ADR_EVRATO_TEMP_OFFSET =      4030;
        public const ushort MOD_ADR_EVRATO_TEMP_OFFSET_FACTORY = 4032;
        public const ushort MOD_ADR_EVRATO_HUM_OFFSET =       4034;
        public const ushort MOD_ADR_EVRATO_HUM_OFFSET_FACTORY = 4036;
        public const ushort MOD_ADR_EVRATO_PRES_OFFSET =      4038;
        public const ushort MOD_ADR_EVRATO_PRES_OFFSET_FACTORY = 4040;
        /// <summary>
        /// GetProcessData reads 8 registers from here and decodes four floats from them in order.
        /// </summary>
        public const ushort MOD_ADR_EVRATO_PROCESS_DATA =     4100; //Blocksize 8

        /// <summary>
        /// All register access goes through this sensor, so it needs a working MBMaster, set for
        /// serial or by Sensor.ConnectModbusMaster, before any method here is called.
        /// </summary>
        private readonly Sensor _sensor;

        public ModbusEvrato(Sensor sensor)
        {
            _sensor = sensor;
        }

        public string GetSerialEvrato()
        {
            return _sensor.RegisterToString(_sensor.ReadHoldingRegisters(MOD_ADR_EVRATO_SERIAL, MOD_ADR_EVRATO_SERIAL_SIZE));
        }

        public void SetSerialEvrato(string serial)
        {
            _sensor.WriteMultipleRegisters(MOD_ADR_EVRATO_SERIAL, _sensor.StringToRegister(serial));
        }

        public string GetMaterialNumber()
        {
            return _sensor.RegisterToString(_sensor.ReadHoldingRegisters(MOD_ADR_EVRATO_MATERIAL_NUMBER, MOD_ADR_EVRATO_MATERIAL_SIZE));
        }

        public void SetMaterialNumber(string number)
        {
            _sensor.WriteMultipleRegisters(MOD_ADR_EVRATO_MATERIAL_NUMBER, _sensor.StringToRegister(number));
        }

        /// <summary>
        /// Unlike GetSerialEvrato, this reads the 32-bit number at 4016 and gives it as decimal
        /// text, e.g. 12345 becomes "12345".
        /// </summary>
        public string GetSerial()
        {
            return _sensor.getU32(MOD_ADR_EVRATO_CS_SERIAL).ToString();
        }

        public string GetSoftwareVersion()
        {
            // The raw 32-bit code is turned into text by SensorUpdate.Codeversion2String, which
            // also serves GetHardwareVersion.
            return SensorUpdate.Codeversion2String(_sensor.getU32(MOD_ADR_EVRATO_SW_VERSION));
        }

        public string GetHardwareVersion()
        {
            return SensorUpdate.Codeversion2String(_sensor.getU32(MOD_ADR_EVRATO_HW_VERSION));
        }

        public DateTime GetProductionDate()
        {
            // The raw 32-bit value is turned into a DateTime by the sensor's ToCSharpTime.
            return _sensor.ToCSharpTime(_sensor.getU32(MOD_ADR_EVRATO_PRODUCTION_DATE));
        }

        public DateTime GetCalibrationDate()
        {
            return _sensor.ToCSharpTime(_sensor.getU32(MOD_ADR_EVRATO_CALIBRATION_DATE));
        }

        public TimeSpan GetRuntime()
        {
            // A raw 90061 gives 1 day, 1 hour, 1 minute and 1 second (86400 + 3600 + 60 + 1).
            return TimeSpan.FromSeconds(_sensor.getU32(MOD_ADR_EVRATO_RUNTIME));
        }

        public IpSettings GetIpSettings()
        {
            // The Evrato has no IP registers of its own here; this and the three methods after it
            // use the sensor's Ethernet settings.
            return _sensor.GetIpSettings();
        }

        public void SetIpSettings(IpSettings settings)
        {
            _sensor.SetIpSettings(settings);
        }

        public string GetHostName()
        {
            return _sensor.GetHostName();
        }

        public void SetHostName(string hostName)
        {
            _sensor.SetHostName(hostName);
        }

        /// <summary>
        /// Makes the device use the IP settings and host name written last.
        /// </summary>
        public void AdoptIpSettings()
        {
            // Call this after SetIpSettings or SetHostName; the Set calls alone only write the
            // values.
            _sensor.ApplyIpSettingsAfterReset();
        }

        /// <summary>
        /// Each offset has a working value and a factory value at the next address pair; setting
        /// one leaves the other untouched.
        /// </summary>
        public float GetTemperatureOffset()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_TEMP_OFFSET);
        }

        public void SetTemperatureOffset(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_TEMP_OFFSET, value);
        }

        public float GetTemperatureOffsetFactory()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_TEMP_OFFSET_FACTORY);
        }

        public void SetTemperatureOffsetFactory(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_TEMP_OFFSET_FACTORY, value);
        }

        public float GetHumidityOffset()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_HUM_OFFSET);
        }

        public void SetHumidityOffset(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_HUM_OFFSET, value);
        }

        public float GetHumidityOffsetFactory()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_HUM_OFFSET_FACTORY);
        }

        public void SetHumidityOffsetFactory(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_HUM_OFFSET_FACTORY, value);
        }

        public float GetPressureOffset()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_PRES_OFFSET);
        }

        public void SetPressureOffset(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_PRES_OFFSET, value);
        }

        public float GetPressureOffsetFactory()
        {
            return _sensor.getFloat(MOD_ADR_EVRATO_PRES_OFFSET_FACTORY);
        }

        public void SetPressureOffsetFactory(float value)
        {
            _sensor.setFloat(MOD_ADR_EVRATO_PRES_OFFSET_FACTORY, value);
        }

        /// <summary>
        /// Reads the live values in one block: temperature, relative humidity, dew point and
        /// pressure.
        /// </summary>
        public EvratoProcessData GetProcessData()
        {
            // The object initializer below runs in written order, so the four RdFloat calls take
            // the buffer front to back through idx, and swapping two lines would swap their
            // values.
            int idx = 0;
            // One request fetches all 8 registers instead of one request per value.
            ushort[] buffer = _sensor.ReadHoldingRegisters(MOD_ADR_EVRATO_PROCESS_DATA, 8);
            return new EvratoProcessData
            {
                Temperature = _sensor.RdFloat(buffer, ref idx),
                RelativeHumidity = _sensor.RdFloat(buffer, ref idx),
                DewPoint = _sensor.RdFloat(buffer, ref idx),
                Pressure = _sensor.RdFloat(buffer, ref idx)
            };
        }
    }

    /// <summary>
    /// Live values of an Evrato device.
    /// </summary>
    public class EvratoProcessData
    {
        /// <summary>
        /// Values are stored as decoded, with no unit conversion in this class.
        /// </summary>
        public float Temperature { get; set; }
        public float RelativeHumidity { get; set; }
        public float DewPoint { get; set; }
        public float Pressure { get; set; }
    }
}
