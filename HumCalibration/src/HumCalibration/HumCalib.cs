using System;

namespace HumCalibration
{
    public static class HumCalib
    {
        // magnus coefficents
        enum eMagnCoef { C1 = 0, C2, C3 };
        enum eAggregateStat { OVER_ICE = 0, OVER_WATER_COLD, OVER_WATER };
        /// <summary>
        /// Rows follow eAggregateStat order (ice, cold water, water); columns follow eMagnCoef
        /// order (C1, C2, C3).
        /// </summary>
        private static readonly float[,] MagnCoef = new float[,] { { 6.112F, 22.46F, 272.62F }, { 6.112F, 17.62F, 243.12F }, { 5.95F, 16.819F, 227.3163F } };

        /* calcluates the saturation pressure [hPa] for a given temperature [°C]
        *IN: state = aggregation state, temp  = temperature
        *OUT: pressure
        */
        private static double CalcSatPres(eAggregateStat state, double temp)
        {
            // Magnus form C1 * e^(C2*t / (C3+t)); at 0 °C it returns C1, 6.112 hPa for the ice
            // row.
            return MagnCoef[(int)state, (int)eMagnCoef.C1] * Math.Pow(Math.E, MagnCoef[(int)state, (int)eMagnCoef.C2] * temp / (MagnCoef[(int)state, (int)eMagnCoef.C3] + temp));
        }

        /* calcluates the partial pressure [hPa] for a given dewpoint [°C]
         *IN: state = aggregation state, dewPoint  = dewpoint
         *OUT: pressure
         */
        static double CalcPpFromDewP(eAggregateStat state, double dewPoint)
        {
            return CalcSatPres(state, dewPoint);
        }

        public static float CalcRelHum(float temp, float dp)
        {
            // Temperature and dew point each choose their own coefficient row, so a dew point
            // below 0.01 °C is evaluated over ice.
            double sp = CalcSatPres(getAggregateStat(temp), temp);
            double pp = CalcPpFromDewP(getAggregateStat(dp), dp);

            // Ratio of dew-point pressure to saturation pressure in percent; equal inputs give
            // 100.
            return (float)(pp / sp * 100.0f);
        }

        static eAggregateStat getAggregateStat(float temp)
        {
            eAggregateStat state = eAggregateStat.OVER_ICE;
            // 0.01 °C and below counts as ice; above 50 °C the third coefficient row is used.
            if (temp > 0.01f)
            {
                if (temp > 50.0f)
                    state = eAggregateStat.OVER_WATER;
                else
                    state = eAggregateStat.OVER_WATER_COLD;
            }
            return state;

        }
    }
}
