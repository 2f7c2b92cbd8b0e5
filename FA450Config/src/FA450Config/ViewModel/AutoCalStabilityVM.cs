using FA450_ModBusLib;
using MvvmFoundation.Wpf;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Bindable copy of the device's stability detection of the automatic calibration
    /// (AutoCalStability): enable, prescaler in minutes and temperature deviation in K.
    /// </summary>
    public class AutoCalStabilityVM : ObservableObject
    {
        private bool _enable;
        private ushort _prescaler;
        private float _temperatureDeviation;

        public AutoCalStabilityVM()
        {
            setData(new AutoCalStability());
        }

        public bool Enable
        {
            get { return _enable; }
            set
            {
                _enable = value;
                RaisePropertyChanged("Enable");
            }
        }

        public ushort Prescaler
        {
            get { return _prescaler; }
            set
            {
                _prescaler = value;
                RaisePropertyChanged("Prescaler");
            }
        }

        public float TemperatureDeviation
        {
            get { return _temperatureDeviation; }
            set
            {
                _temperatureDeviation = value;
                RaisePropertyChanged("TemperatureDeviation");
            }
        }

        /// <summary>
        /// Takes the values read from the device.
        /// </summary>
        public void setData(AutoCalStability data)
        {
            Enable = data.Enable;
            Prescaler = data.Prescaler;
            TemperatureDeviation = data.TemperatureDeviation;
        }

        /// <summary>
        /// The values to write to the device.
        /// </summary>
        public AutoCalStability GetModbusData()
        {
            return new AutoCalStability
            {
                Enable = Enable,
                Prescaler = Prescaler,
                TemperatureDeviation = TemperatureDeviation
            };
        }
    }
}
