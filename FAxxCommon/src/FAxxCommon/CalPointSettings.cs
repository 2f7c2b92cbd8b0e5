/*
 * Settings type that carries a list of calibration points and one separate single point.
 */
using FAxxCommon.Data;
using Utilities;
using System.Collections.ObjectModel;

namespace FAxxCommon
{
    public class CalPointSettings : Settings<CalPointSettings>
    {
        public ObservableCollection<SensorCalibrationPoint> CalPointList;
        public SensorCalibrationPoint TempCalPoint;
    }
}
