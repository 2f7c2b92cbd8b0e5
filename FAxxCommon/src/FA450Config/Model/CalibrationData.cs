using FAxxCommon.Data;

namespace FA450Config.Model
{
    /// <summary>
    /// What the calibration dialog works on: the sensor and the calibration point chosen in the
    /// main window (null when none is).
    /// </summary>
    public class CalibrationData
    {
        public CalibrationData(Sensor sensor, SensorCalibrationPoint selectedPoint)
        {
            Sensor = sensor;
            SelectedPoint = selectedPoint;
        }

        public Sensor Sensor { get; }

        public SensorCalibrationPoint SelectedPoint { get; }
    }
}
