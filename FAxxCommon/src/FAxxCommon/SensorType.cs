/*
 * Maps device code signatures to a type name and CPU family through one static table. Name and CPU
 * lookups each require exactly one table entry per signature. A separate hardcoded check marks
 * three signatures as a distinct group.
 */
using System.Collections.Generic;
using System.Linq;

#region Using

#endregion

namespace FAxxCommon
{
    public static class SensorType
    {
        /// <summary>
        /// Public and mutable. Signatures must stay unique, because the lookups below use Single,
        /// which fails when two entries match.
        /// </summary>
        public static List<TypeDescription> typeList = new List<TypeDescription>()
        {
            new TypeDescription() { Name = "FA500_DP", Codesignature = 0x78326522, Cpu = TypeDescription.CpuType.STM32L151},
            new TypeDescription() { Name = "FA515", Codesignature = 0x71482145, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA510", Codesignature = 0x704D5241, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA505", Codesignature = 0x71482150, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA500", Codesignature = 0x71482155, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "FA540", Codesignature = 0x71482160, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA545", Codesignature = 0x71482165, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA515Ex", Codesignature = 0x71482170, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "FA550", Codesignature = 0x71482175, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "FA510p", Codesignature = 0x71482180, Cpu = TypeDescription.CpuType.STM32L151 },
            new TypeDescription() { Name = "KM PA/A", Codesignature = 0x71482185, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "KM PA/B", Codesignature = 0x71482190, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "KM AA/A", Codesignature = 0x71482195, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "IAC500", Codesignature = 0x71482210, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "PTS500", Codesignature = 0x71482215, Cpu = TypeDescription.CpuType.STM32F103 },
            new TypeDescription() { Name = "FA510_IOL", Codesignature = 0x71482235, Cpu = TypeDescription.CpuType.STM32L431 }
        };

        public static string getTypeName(uint codesignature)
        {
            try
            {
                // Single throws when no entry or more than one entry matches, and the catch turns
                // both cases into "unknown".
                return typeList.Single(s => s.Codesignature == codesignature).Name;
            }
            catch
            {
                return "unknown";
            }
        }

        public static bool IsEvrato(uint signature)
        {
            bool result = false;
            // Returns true only for three fixed signatures, those listed for KM PA/A, KM PA/B and
            // KM AA/A. The check does not read the table, so adding entries there does not change
            // it.
            switch (signature)
            {
                case 0x71482185:
                case 0x71482190:
                case 0x71482195:
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        public static TypeDescription.CpuType GetCpuType(uint signature)
        {
            // Has no catch, so an unlisted or duplicated signature throws
            // InvalidOperationException from Single instead of returning a default.
            return typeList.Single(s => s.Codesignature == signature).Cpu;
        }
    }

    /// <summary>
    /// Plain record of one table entry, with public fields for name, code signature and CPU family.
    /// </summary>
    public class TypeDescription
    {
        public string Name;
        public uint Codesignature;
        public CpuType Cpu;

        public enum CpuType
        {
            /// <summary>
            /// STM32L151 is the first member and so the default value of the Cpu field.
            /// </summary>
            STM32L151,
            /// <summary>
            /// The display, alarm and language devices of the FA500 class.
            /// </summary>
            STM32F103,
            STM32L431
        }
    }
}
