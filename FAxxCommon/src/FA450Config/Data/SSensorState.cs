/*
 * Turns a raw sensor status word into one SensorStat value. When several bits are set, only the
 * first match in a fixed priority order is returned.
 */
namespace FA450Config.Data
{
    public static class SSensorState 
    {
        public static SensorStat getSensorStat(uint stat)
        {
            if (stat == 0)
                return SensorStat.ERR_NOERROR;

            SensorStat result = SensorStat.ERR_NOERROR;
            // Bits are tested in the order 0x01, 0x02, 0x04, 0x08, 0x20, 0x40, 0x10, 0x80, so 0x10
            // ranks below 0x40. For example, stat 0x50 yields ERR_TEMP_RANGE. A nonzero stat with
            // only bits above 0x80 set matches no branch and falls through to ERR_NOERROR.
            if ((stat & 0x01) > 0)
            {
                result = SensorStat.ERR_NOT_CALIBRATED;
            }
            else if ((stat & 0x02) > 0)
            {
                result = SensorStat.ERR_LOW_VOLTAGE;
            }
            else if ((stat & 0x04) > 0)
            {
                result = SensorStat.ERR_INTERNAL;
            }
            else if ((stat & 0x08) > 0)
            {
                result = SensorStat.ERR_HUM;
            }
            else if ((stat & 0x20) > 0)
            {
                result = SensorStat.ERR_TEMP;
            }
            else if ((stat & 0x40) > 0)
            {
                result = SensorStat.ERR_TEMP_RANGE;
            }
            else if ((stat & 0x10) > 0)
            {
                result = SensorStat.ERR_HUM_RANGE;
            }
            else if ((stat & 0x80) > 0)
            {
                result = SensorStat.ERR_NextCalElapsed;
            }
            return result;
        }
    }
}
