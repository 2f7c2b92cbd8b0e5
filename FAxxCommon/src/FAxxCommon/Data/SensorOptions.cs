/*
 * Defines sensor options as single-bit flags with display names, and decodes a flag word into the
 * lowest matching option, a list of all set options, or a yes/no test for one option.
 */
using System;
using System.Collections.Generic;

namespace FAxxCommon.Data
{

    public class SensorOption
    {
        public string Name { get; set; }
        public uint BitMask { get; set; }
    }

    public static class FaOptions
    {
        // Definieren der Flags
        public const uint None = 0;
        /// <summary>
        /// Each option is a distinct power of two. The value 64 is not assigned, so that bit has no
        /// name.
        /// </summary>
        public const uint Analog = 1;
        public const uint Ethernet = 2;
        public const uint MBus = 4;
        public const uint Profinet = 8;
        public const uint Sdi = 16;
        public const uint Pressure = 32;
        public const uint Profibus = 128;

        /// <summary>
        /// Also maps the zero value None, which only a lookup by key can reach, since masking
        /// against 0 never matches.
        /// </summary>
        public static readonly Dictionary<uint, string> OptionMap = new Dictionary<uint, string>
        {
            { None, "None" },
            { Analog, "Analog" },
            { Ethernet, "Ethernet" },
            { MBus, "MBus" },
            { Profinet, "Profinet" },
            { Sdi, "Sdi" },
            { Pressure, "Pressure" },
            {Profibus, "Profibus" }
        };

        public static SensorOption FindFirstMatchingSensorOption(uint flags)
        {
            // flags & ~(flags - 1) isolates the lowest set bit. For example, 0x2A (Ethernet,
            // Profinet and Pressure) gives 0x02, so Ethernet is returned. For flags 0 the result
            // is 0, so None is returned.
            uint singleFlag = flags & ~(flags - 1);

            if (OptionMap.TryGetValue(singleFlag, out string name))
            {
                return new SensorOption
                {
                    Name = name,
                    BitMask = singleFlag
                };
            }

            // Reached when the lowest set bit has no map entry, for example flags 64 or 0xC0.
            return null;
        }
    }

    public class OptionExtractor
    {
        // Funktion zur Extraktion der Options aus einem UInt32 Wert
        public static List<SensorOption> FromUInt32(uint flags)
        {
            List<SensorOption> options = new List<SensorOption>();

            // Bits without a map entry are skipped, and the None entry never matches. For example,
            // flags 5 yields Analog and MBus, and flags 0 yields an empty list.
            foreach (var entry in FaOptions.OptionMap)
            {
                // Überprüfen, ob das Flag im uint gesetzt ist
                if ((flags & entry.Key) != 0)
                {
                    // Wenn das Flag gesetzt ist, wird die Option der Liste hinzugefügt
                    options.Add(new SensorOption
                    {
                        Name = entry.Value,
                        BitMask = entry.Key
                    });
                }
            }

            return options;
        }

        // Funktion zur Überprüfung, ob ein bestimmtes Options-Flag im UInt32 gesetzt ist
        public static bool HasOption(uint flags, uint option)
        {
            // True when any bit of option is set in flags, so a multi-bit option needs only one
            // bit to match. Option 0 always gives false.
            return (flags & option) != 0;
        }

        public static bool CompareOptionMasks(uint option1, uint option2)
        {
            return option1 == option2;
        }
    }
}
