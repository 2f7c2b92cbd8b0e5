/*
 * Holds what the view shows of one Evrato device as bindable properties: identity strings, dates,
 * run time, temperature, humidity and pressure offsets with their factory counterparts, process
 * data and Ethernet settings. Each setter stores the value and raises PropertyChanged under the
 * property's name on every set, even when the value is unchanged. The class reads and writes no
 * device itself, so whatever fills these properties decides when they change. Ethernet is created
 * with the object and cannot be replaced.
 */
using System;
using FAxxCommon.Data;
using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// What the view shows of an Evrato (KM) device.
    /// </summary>
    public class EvratoData : ObservableObject
    {
        /// <summary>
        /// IsEvrato is false until set, and nothing in the class ties the other properties to it,
        /// so they can hold values whatever it says.
        /// </summary>
        private bool _IsEvrato;
        /// <summary>
        /// The identity strings are null until set, so a bound view shows them empty.
        /// </summary>
        private string _Serial;
        private string _MaterialNumber;
        private string _CsSerial;
        private string _SoftwareVersion;
        private string _HardwareVersion;
        /// <summary>
        /// Both dates start as DateTime.MinValue and Runtime as TimeSpan.Zero until set, and a view
        /// shows them as they are.
        /// </summary>
        private DateTime _ProductionDate;
        private DateTime _CalibrationDate;
        private TimeSpan _Runtime;
        /// <summary>
        /// Each quantity keeps two independent offsets, the current one and the one named Factory.
        /// No code here derives one from the other or copies between them.
        /// </summary>
        private float _TemperatureOffset;
        private float _TemperatureOffsetFactory;
        private float _HumidityOffset;
        private float _HumidityOffsetFactory;
        private float _PressureOffset;
        private float _PressureOffsetFactory;
        private EvratoProcessData _ProcessData;
        /// <summary>
        /// Ethernet is readonly and created once with the object, so every reference handed out
        /// through Ethernet is the same object.
        /// </summary>
        private readonly EthernetData _Ethernet = new EthernetData();

        public bool IsEvrato
        {
            get { return _IsEvrato; }
            set
            {
                _IsEvrato = value;
                RaisePropertyChanged("IsEvrato");
            }
        }

        public string Serial
        {
            get { return _Serial; }
            set
            {
                _Serial = value;
                RaisePropertyChanged("Serial");
            }
        }

        public string MaterialNumber
        {
            get { return _MaterialNumber; }
            set
            {
                _MaterialNumber = value;
                RaisePropertyChanged("MaterialNumber");
            }
        }

        public string CsSerial
        {
            get { return _CsSerial; }
            set
            {
                _CsSerial = value;
                RaisePropertyChanged("CsSerial");
            }
        }

        public string SoftwareVersion
        {
            get { return _SoftwareVersion; }
            set
            {
                _SoftwareVersion = value;
                RaisePropertyChanged("SoftwareVersion");
            }
        }

        public string HardwareVersion
        {
            get { return _HardwareVersion; }
            set
            {
                _HardwareVersion = value;
                RaisePropertyChanged("HardwareVersion");
            }
        }

        public DateTime ProductionDate
        {
            get { return _ProductionDate; }
            set
            {
                _ProductionDate = value;
                RaisePropertyChanged("ProductionDate");
            }
        }

        public DateTime CalibrationDate
        {
            get { return _CalibrationDate; }
            set
            {
                _CalibrationDate = value;
                RaisePropertyChanged("CalibrationDate");
            }
        }

        public TimeSpan Runtime
        {
            get { return _Runtime; }
            set
            {
                _Runtime = value;
                RaisePropertyChanged("Runtime");
            }
        }

        public float TemperatureOffset
        {
            get { return _TemperatureOffset; }
            set
            {
                _TemperatureOffset = value;
                RaisePropertyChanged("TemperatureOffset");
            }
        }

        public float TemperatureOffsetFactory
        {
            get { return _TemperatureOffsetFactory; }
            set
            {
                _TemperatureOffsetFactory = value;
                RaisePropertyChanged("TemperatureOffsetFactory");
            }
        }

        public float HumidityOffset
        {
            get { return _HumidityOffset; }
            set
            {
                _HumidityOffset = value;
                RaisePropertyChanged("HumidityOffset");
            }
        }

        public float HumidityOffsetFactory
        {
            get { return _HumidityOffsetFactory; }
            set
            {
                _HumidityOffsetFactory = value;
                RaisePropertyChanged("HumidityOffsetFactory");
            }
        }

        public float PressureOffset
        {
            get { return _PressureOffset; }
            set
            {
                _PressureOffset = value;
                RaisePropertyChanged("PressureOffset");
            }
        }

        public float PressureOffsetFactory
        {
            get { return _PressureOffsetFactory; }
            set
            {
                _PressureOffsetFactory = value;
                RaisePropertyChanged("PressureOffsetFactory");
            }
        }

        public EvratoProcessData ProcessData
        {
            get { return _ProcessData; }
            set
            {
                // Assigning a new object raises a change for ProcessData, but changes made inside
                // the same object raise none from here.
                _ProcessData = value;
                RaisePropertyChanged("ProcessData");
            }
        }

        /// <summary>
        /// The device's IP settings and host name; never null.
        /// </summary>
        public EthernetData Ethernet
        {
            // Ethernet has no setter and raises no PropertyChanged, so views bound through it see
            // only the changes the EthernetData object reports itself.
            get { return _Ethernet; }
        }
    }
}
