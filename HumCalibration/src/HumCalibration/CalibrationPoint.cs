/*
 * Holds one calibration measurement: measured and reference temperature, frost point, three raw
 * counter values, relative humidity, pressure, flow rate, and start and end times. It derives from
 * ObservableObject, and most setters raise a change notification so bound views refresh. Values
 * are only stored here; nothing is calculated from them.
 */
using System;
using MvvmFoundation.Wpf;

namespace HumCalibration
{
    public class CalibrationPoint : ObservableObject
    {
        DateTime _Date, _StartDate;
        float _temp, _tempRef;
        uint _cntM, _cntR, _cntS;
        float _frostP;
        double _relHum;
        float _Pressure, _Flowrate;

        /// <summary>
        /// Leaves every field at its default: zero for the numbers and DateTime.MinValue for both
        /// dates.
        /// </summary>
        public CalibrationPoint()
        {
        }

        /// <summary>
        /// Stamps Date with the current time. StartDate, TempRef, Pressure and Flowrate stay zero
        /// or default. The float relHum is widened into the double field.
        /// </summary>
        public CalibrationPoint(float temp, float frostPoint, uint cntm, uint cntr, uint cnts, float relHum)
        {
            _Date = DateTime.Now;
            _temp = temp;
            _frostP = frostPoint;
            _cntM = cntm;
            _cntR = cntr;
            _cntS = cnts;
            _relHum = relHum;
        }

        public CalibrationPoint(float temp, float tempRef, float frostPoint, uint cntm, uint cntr, uint cnts, float relHum, float Pressure, float Flowrate, DateTime Start, DateTime End) :
            this(temp, frostPoint, cntm, cntr, cnts, relHum)
        {
            
            // The chained constructor has already set Date to DateTime.Now. Here Date is
            // overwritten with End, so for this overload Date means the end of the measurement
            // interval and StartDate means its start.
            _Date = End;
            _StartDate = Start;
            _tempRef = tempRef;
            _Pressure = Pressure;
            _Flowrate = Flowrate;
        }

        /// <summary>
        /// Each string passed to RaisePropertyChanged must match its property's name exactly.
        /// Bindings look the change up by that name, so a mismatch leaves the view stale.
        /// </summary>
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; RaisePropertyChanged("Date"); }    
        }

        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; RaisePropertyChanged("StartDate"); }
        }


        public float Temp
        {
            get { return _temp; }
            set { _temp = value; RaisePropertyChanged("Temp"); }
        }

        public float TempRef
        {
            get { return _tempRef; }
            set { _tempRef = value; }
        }
        public uint CntM
        {
            get { return _cntM; }
            set { _cntM = value; RaisePropertyChanged("CntM"); }
        }

        public uint CntR
        {
            get { return _cntR; }
            set { _cntR = value; RaisePropertyChanged("CntR"); }
        }

        public uint CntS
        {
            get { return _cntS; }
            set { _cntS = value; RaisePropertyChanged("CntS"); }
        }

        public float FrostP
        {
            get { return _frostP; }
            set { _frostP = value; RaisePropertyChanged("FrostP"); }
        }

        /// <summary>
        /// This is a double even though both constructors take relHum as a float.
        /// </summary>
        public double RelHum
        {
            get { return _relHum; }
            set { _relHum = value; RaisePropertyChanged("RelHum"); }
        }

        public float Pressure
        {
            get { return _Pressure; } set { _Pressure = value; RaisePropertyChanged("Pressure"); }
        }

        public float Flowrate
        {
            get { return _Flowrate; } set { _Flowrate = value; RaisePropertyChanged("Flowrate"); }
        }
    }

}
