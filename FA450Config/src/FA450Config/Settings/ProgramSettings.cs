using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Xml.Serialization;
using ComPortSettings;
using Utilities;

namespace FA450Config.Settings
{
    /// <summary>
    /// The program's settings, kept as XML in the local application data folder of the user
    /// (ZALVETIA-Instruments\FA5xx, also the folder of the error log). Without a readable file the
    /// defaults apply and are written at once, so the folder exists from the first start on.
    /// </summary>
    public class ProgramSettings : Settings<ProgramSettings>
    {
        private static readonly string _fileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZALVETIA-Instruments", "FA5xx", "ProgramSettings.xml");

        private static ProgramSettings _instance;

        private string _ipAddress = "192.168.1.50";

        /// <summary>
        /// The serial port the user picks in the main window: its SerialPort is the one the view
        /// model's ComPortSet works on. Saved through the port properties below.
        /// </summary>
        [XmlIgnore]
        public ComPortSetting ModbusSettings = new ComPortSetting();

        public int ModbusId = 1;
        public int SelectedTempUnit;
        /// <summary>
        /// Advanced options unlocked with the limited access password.
        /// </summary>
        public bool HTerm;
        /// <summary>
        /// Super user; only ever read from the file, never written by the program.
        /// </summary>
        public bool HTermS;
        /// <summary>
        /// 0 shows the raw counts and pressure readings; any other value (a new file has 1) keeps
        /// them confidential.
        /// </summary>
        public int HTerm1 = 1;
        public bool IsCAConnected;
        public bool Ethernet;
        public ushort Port = 502;
        public string SettingsPath;
        public string CalibrationPath;
        public string FirmwarePath;
        public string LanguagePath;

        /// <summary>
        /// Only text that parses as an IP address is taken, since the main view model parses it at
        /// start.
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                IPAddress address;
                if (IPAddress.TryParse(value, out address))
                {
                    _ipAddress = value;
                }
            }
        }

        public string PortName
        {
            get { return ModbusSettings.portname; }
            set
            {
                // An empty name (no port when saved) keeps the port found at start.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ModbusSettings.portname = value;
                }
            }
        }

        public int BaudRate
        {
            get { return ModbusSettings.baudrate; }
            set { ModbusSettings.baudrate = value; }
        }

        public Parity Parity
        {
            get { return ModbusSettings.parity; }
            set { ModbusSettings.parity = value; }
        }

        public StopBits StopBits
        {
            get { return ModbusSettings.stopbits; }
            set { ModbusSettings.stopbits = value; }
        }

        public int DataBits
        {
            get { return ModbusSettings.databits; }
            set { ModbusSettings.databits = value; }
        }

        /// <summary>
        /// The settings, loaded on first use.
        /// </summary>
        public static ProgramSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    try
                    {
                        _instance = Load(_fileName, FileAccess.Read);
                    }
                    catch (Exception)
                    {
                        // No file, or one that cannot be read: defaults (confidential, no super user).
                        _instance = new ProgramSettings();
                        _instance.Save(_fileName);
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Whether the raw values are hidden, by the HTerm1 value of the settings file.
        /// </summary>
        public static bool IsConfidential(int hTerm1)
        {
            return hTerm1 != 0;
        }
    }
}
