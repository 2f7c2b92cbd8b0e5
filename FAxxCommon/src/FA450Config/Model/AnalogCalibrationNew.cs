/*
 * Holds the two-point current calibration of one analog channel as bindable values: the set
 * current and the measured current at the low and at the high point. Each setter stores the value
 * and then raises PropertyChanged under the property's name, so a bound view updates. Nothing here
 * checks, orders or converts the currents.
 */
using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// The 4..20 mA calibration of one analog channel: the set currents and the currents measured.
    /// </summary>
    public class AnalogCalibrationNew : ObservableObject
    {
        private float _CurrentLow;
        private float _CurrentLowIs;
        private float _CurrentHigh;
        private float _CurrentHighIs;

        /// <summary>
        /// The constructor writes the fields directly, so it raises no PropertyChanged.
        /// </summary>
        public AnalogCalibrationNew(float currentLow, float currentLowIs, float currentHigh, float currentHighIs)
        {
            _CurrentLow = currentLow;
            _CurrentLowIs = currentLowIs;
            _CurrentHigh = currentHigh;
            _CurrentHighIs = currentHighIs;
        }

        public float CurrentLow
        {
            get { return _CurrentLow; }
            set
            {
                _CurrentLow = value;
                // The name string must match the property exactly, or a bound view misses the
                // change.
                RaisePropertyChanged("CurrentLow");
            }
        }

        public float CurrentLowIs
        {
            get { return _CurrentLowIs; }
            set
            {
                _CurrentLowIs = value;
                RaisePropertyChanged("CurrentLowIs");
            }
        }

        public float CurrentHigh
        {
            get { return _CurrentHigh; }
            set
            {
                _CurrentHigh = value;
                RaisePropertyChanged("CurrentHigh");
            }
        }

        public float CurrentHighIs
        {
            get { return _CurrentHighIs; }
            set
            {
                _CurrentHighIs = value;
                RaisePropertyChanged("CurrentHighIs");
            }
        }
    }
}
