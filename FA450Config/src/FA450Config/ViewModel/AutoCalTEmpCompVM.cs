/*
 * Holds the temperature compensation of the automatic calibration as bindable values. setData
 * copies an AutoCalTempComp into the five properties, and each setter stores its field and raises
 * PropertyChanged under its own name, so a bound view refreshes whenever setData or the view
 * writes a value.
 */
using FA450_ModBusLib;
using MvvmFoundation.Wpf;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Bindable copy of the device's temperature compensation of the automatic calibration
    /// (AutoCalTempComp): enable, and a factor at a low and at a high temperature.
    /// </summary>
    public class AutoCalTEmpCompVM : ObservableObject
    {
        private bool _enable;
        private float _tempLow;
        private float _factorLow;
        private float _tempHigh;
        private float _factorHigh;

        /// <summary>
        /// Starting from a newly built AutoCalTempComp gives the fields that object's default
        /// values, with one change notification each, before any device data arrives.
        /// </summary>
        public AutoCalTEmpCompVM()
        {
            setData(new AutoCalTempComp());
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

        public float TempLow
        {
            get { return _tempLow; }
            set
            {
                _tempLow = value;
                RaisePropertyChanged("TempLow");
            }
        }

        public float FactorLow
        {
            get { return _factorLow; }
            set
            {
                _factorLow = value;
                RaisePropertyChanged("FactorLow");
            }
        }

        public float TempHigh
        {
            get { return _tempHigh; }
            set
            {
                _tempHigh = value;
                RaisePropertyChanged("TempHigh");
            }
        }

        public float FactorHigh
        {
            get { return _factorHigh; }
            set
            {
                _factorHigh = value;
                RaisePropertyChanged("FactorHigh");
            }
        }

        /// <summary>
        /// Takes the values read from the device.
        /// </summary>
        public void setData(AutoCalTempComp data)
        {
            // Each assignment goes through its property, so every call raises five notifications,
            // one per field, even for values that did not change.
            Enable = data.Enable;
            TempLow = data.TempLow;
            FactorLow = data.FactorLow;
            TempHigh = data.TempHigh;
            FactorHigh = data.FactorHigh;
        }
    }
}
