/*
 * Holds a temperature, three unsigned counts, a frost-point value and a relative humidity as
 * bindable properties; constructors write the fields directly, while each setter announces its
 * change through the inherited RaisePropertyChanged.
 */
namespace FAxxCommon.Data
{
    public class CalPoint:MvvmFoundation.Wpf.ObservableObject
    {
        float _temp;
        public CalPoint()
        {
        }

        public CalPoint(CalPoint cp)
        {
            // Copies the fields straight across, so no change notifications fire; a null cp throws
            // NullReferenceException.
            _temp = cp._temp;
            _cntR = cp._cntR;
            _cntS = cp._cntS;
            _cntM = cp._cntM;
            _frostP = cp._frostP;
            _relHum = cp._relHum;
        }

        public CalPoint(float temp, uint cntr, uint cnts, uint cntm, float fp, float relHum)
        {
            // Argument order is temp, then CntR, CntS, CntM, FrostP and RelHum.
            _temp = temp;
            _cntR = cntr;
            _cntS = cnts;
            _cntM = cntm;
            _frostP = fp;
            _relHum = relHum;
        }

        public float Temp
        {
            get { return _temp; }
            // Notifies on every set, even when the value is unchanged; the string must match the
            // property name for bindings to refresh.
            set { _temp = value; RaisePropertyChanged("Temp"); }
        }

        uint _cntM;
        public uint CntM
        {
            get { return _cntM; }
            set { _cntM = value; RaisePropertyChanged("CntM"); }
        }

        uint _cntR;
        public uint CntR
        {
            get { return _cntR; }
            set { _cntR = value; RaisePropertyChanged("CntR"); }
        }

        uint _cntS;
        public uint CntS
        {
            get { return _cntS; }
            set { _cntS = value; RaisePropertyChanged("CntS"); }
        }

        float _frostP;
        public float FrostP
        {
            get { return _frostP; }
            set { _frostP = value; RaisePropertyChanged("FrostP"); }
        }

        /// <summary>
        /// Stored as double although the value constructor takes a float, which widens exactly into
        /// this field.
        /// </summary>
        double _relHum;
        public double RelHum
        {
            get { return _relHum; }
            set {_relHum = value; RaisePropertyChanged("RelHum");}
        }
    }
}
