/*
 * Extends a calibration point with the reference values used to judge it: a reference dew point, a
 * dew-point tolerance and a temperature tolerance. All measured values are passed through
 * unchanged to CalibrationPoint's full constructor.
 */
using MvvmFoundation.Wpf;
using System;

namespace HumCalibration
{
    public class CheckPoint: CalibrationPoint
    {
        float _RefDewP, _Tolerance, _TempTolerance;

        /// <summary>
        /// tempTol comes third in the argument list but is not forwarded to the base. It is stored
        /// afterwards, together with refDp and toleranceDp, through the properties, so each
        /// assignment also raises its change notification.
        /// </summary>
        public CheckPoint(float temp, float tempRef, float tempTol, float frostPoint, uint cntm, uint cntr, uint cnts, float relHum, float refDp, float toleranceDp, float Pressure, float Flowrate, DateTime Start, DateTime End) : 
            base(temp, tempRef, frostPoint, cntm, cntr, cnts, relHum, Pressure, Flowrate, Start, End)
        {
            TempTolerance = tempTol;
            RefDewP = refDp;
            Tolerance = toleranceDp;
        }
        
        public float RefDewP
        {
            get { return _RefDewP; } set { _RefDewP = value; RaisePropertyChanged("RefDewP"); } }
        public float Tolerance
        {
            get { return _Tolerance; } set { _Tolerance = value; RaisePropertyChanged("Tolerance"); }
        }
        public float TempTolerance
        {
            get { return _TempTolerance; } set { _TempTolerance = value; RaisePropertyChanged("TempTolerance"); }
        }
    }
}
