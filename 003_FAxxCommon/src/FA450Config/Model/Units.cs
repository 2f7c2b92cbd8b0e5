using System;
using System.Collections.Generic;

namespace FA450Config.Model
{
    /// <summary>
    /// The unit names, numbered from 1 in the order of the alarm values (AlarmSet.ValIdx).
    /// </summary>
    public static class SSUnits
    {
        public static readonly IList<string> Units = Array.AsReadOnly(new[]
        {
            "°C",      // 1 dew point
            "°F",      // 2 dew point
            "%rH",     // 3 relative humidity
            "g/m³",    // 4 absolute humidity
            "-",       // 5 reserved
            "°C",      // 6 atmospheric dew point
            "°F",      // 7 atmospheric dew point
            "°C",      // 8 temperature
            "°F",      // 9 temperature
            "mg/ft³",  // 10 absolute humidity
            "g/kg",    // 11 mixing ratio
            "mbar"     // 12 pressure
        });

        /// <summary>
        /// The name of unit number unitIndex; an empty string for a number outside the table.
        /// </summary>
        public static string getUnitName(uint unitIndex)
        {
            if (unitIndex < 1 || unitIndex > Units.Count) return "";
            return Units[(int)unitIndex - 1];
        }

        /// <summary>
        /// The number of the first unit of that name; 0 when there is none.
        /// </summary>
        public static uint getUnitIndex(string unitName)
        {
            return (uint)(Units.IndexOf(unitName) + 1);
        }
    }

    /// <summary>
    /// The value names, numbered from 0 as the device's value index (FA450_ModBus.setAnaSettings).
    /// </summary>
    public static class ValIdx
    {
        public static readonly IList<string> Values = Array.AsReadOnly(new[]
        {
            "Temperature",
            "Humidity",
            "Frostpoint",
            "Dewpoint",
            "Abs. humidity",
            "Humidity grade",
            "Vap. ratio",
            "Partial pressure",
            "Saturation pressure"
        });

        /// <summary>
        /// The index of the value of that name; -1 when there is none.
        /// </summary>
        public static int getValIdx(string valueName)
        {
            return Values.IndexOf(valueName);
        }

        /// <summary>
        /// The name of value valueIdx; an empty string for an index outside the list.
        /// </summary>
        public static string getValName(int valueIdx)
        {
            if (valueIdx < 0 || valueIdx >= Values.Count) return "";
            return Values[valueIdx];
        }
    }
}
