/*
 * Holds one calibration point: temperature, three raw counts, frost point and relative humidity.
 * Each value raises change notifications when set through its property. The copy and value
 * constructors write the fields directly.
 */
using FA450_ModBusLib;
using MvvmFoundation.Wpf;

namespace FAxxCommon.Data
{
    public class SensorCalibrationPoint : ObservableObject
    {
        #region Constructors

        public SensorCalibrationPoint()
        {
        }

        /// <summary>
        /// Copies all six backing fields from cp without raising notifications. cp must be
        /// non-null.
        /// </summary>
        public SensorCalibrationPoint(SensorCalibrationPoint cp):this()
        {
            _temp = cp._temp;
            _cntR = cp._cntR;
            _cntS = cp._cntS;
            _cntM = cp._cntM;
            _frostP = cp._frostP;
            _relHum = cp._relHum;
        }

        /// <summary>
        /// Writes the fields directly, so no notifications are raised. The float relHum is widened
        /// into the double _relHum.
        /// </summary>
        public SensorCalibrationPoint(float temp, uint cntr, uint cnts, uint cntm, float fp, float relHum)
        {
            _temp = temp;
            _cntR = cntr;
            _cntS = cnts;
            _cntM = cntm;
            _frostP = fp;
            _relHum = relHum;
        }

        #endregion

        #region Members
        private float _temp;
        private uint _cntM;
        private uint _cntR;
        private uint _cntS;
        private float _frostP;
        /// <summary>
        /// Stored as double while the other measured values are float, so RelHum's type differs
        /// from its siblings.
        /// </summary>
        private double _relHum;

        #endregion

        #region Properties

        public float Temp
        {
            get { return _temp; }
            set
            {
                _temp = value;
                RaisePropertyChanged("Temp");
            }
        }

        public uint CntM
        {
            get { return _cntM; }
            set
            {
                _cntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        public uint CntR
        {
            get { return _cntR; }
            set
            {
                _cntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        public uint CntS
        {
            get { return _cntS; }
            set
            {
                _cntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        public float FrostP
        {
            get { return _frostP; }
            set
            {
                _frostP = value;
                RaisePropertyChanged("FrostP");
            }
        }

        public double RelHum
        {
            get { return _relHum; }
            set
            {
                _relHum = value;
                RaisePropertyChanged("RelHum");
            }
        }

        #endregion

    }
}
