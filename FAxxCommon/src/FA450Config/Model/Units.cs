using System;
using System.Collections.Generic;

namespace FA450Config.Model
{
    /// <summary>
    /// The unit names, numbered from 1 in the order of the alarm values (AlarmSet.ValIdx); no two
    /// are alike, so a unit read from the device is written back as the same number.
    /// </summary>
    public static class SSUnits
    {
        public static readonly IList<string> Units = Array.AsReadOnly(new[]
        {
            "°C dew point",       // 1
            "°F dew point",       // 2
            "%rH",                // 3 relative humidity
            "g/m³",               // 4 absolute humidity
            "-",                  // 5 reserved
            "°C atm. dew point",  // 6
            "°F atm. dew point",  // 7
            "°C temperature",     // 8
            "°F temperature",     // 9
            "mg/ft³",             // 10 absolute humidity
            "g/kg",               // 11 mixing ratio
            "mbar"                // 12 pressure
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
        /// The number of the unit of that name; 0 when there is none.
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
