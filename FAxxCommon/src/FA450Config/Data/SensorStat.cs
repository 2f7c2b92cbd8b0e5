namespace FA450Config.Data
{
    /// <summary>
    /// The sensor fault that SSensorState.getSensorStat reports for a device status word.
    /// </summary>
    public enum SensorStat
    {
        ERR_NOERROR,
        ERR_NOT_CALIBRATED,
        ERR_LOW_VOLTAGE,
        ERR_INTERNAL,
        ERR_HUM,
        ERR_TEMP,
        ERR_TEMP_RANGE,
        ERR_HUM_RANGE,
        ERR_NextCalElapsed
    }
}
