/*
 * Holds one offset block for display: a count, a temperature, sensor and reference dew points and
 * a relative-humidity offset. Each setter stores the value and then raises PropertyChanged under
 * the property's name, even when the value is unchanged. The setters do no range checks, so any
 * ushort or float, including NaN, is kept as given.
 */
using MvvmFoundation.Wpf;

namespace FAxxCommon.Data
{
    /// <summary>
    /// An offset block of the sensor (standard offset or one-point calibration) as the view shows
    /// it; copied to and from FA450_ModBusLib.Offset.
    /// </summary>
    public class OffsetVal : ObservableObject
    {
        /// <summary>
        /// As a ushort, the count ranges from 0 to 65535.
        /// </summary>
        private ushort _Cnt;
        private float _Temp;
        private float _SensDp;
        private float _RefDp;
        private float _RelHumOffset;

        public ushort Cnt
        {
            get { return _Cnt; }
            set
            {
                _Cnt = value;
                // This name string must match the property exactly, or bindings to Cnt stop
                // updating.
                RaisePropertyChanged("Cnt");
            }
        }

        public float Temp
        {
            get { return _Temp; }
            set
            {
                _Temp = value;
                RaisePropertyChanged("Temp");
            }
        }

        public float SensDp
        {
            get { return _SensDp; }
            set
            {
                _SensDp = value;
                RaisePropertyChanged("SensDp");
            }
        }

        public float RefDp
        {
            get { return _RefDp; }
            set
            {
                _RefDp = value;
                RaisePropertyChanged("RefDp");
            }
        }

        public float RelHumOffset
        {
            get { return _RelHumOffset; }
            set
            {
                _RelHumOffset = value;
                RaisePropertyChanged("RelHumOffset");
            }
        }
    }
}
