// Stand-in for the NModbus package (not served here): 16-bit registers of a Modbus message.
using System;
using System.Collections.ObjectModel;

namespace NModbus.Data
{
    /// <summary>
    /// A list of 16-bit registers, built from and turned back into big-endian bytes.
    /// </summary>
    public class RegisterCollection : Collection<ushort>
    {
        /// <summary>
        /// Builds the registers from big-endian byte pairs; an odd last byte becomes the high byte
        /// of a last register whose low byte is 0.
        /// </summary>
        /// <param name="bytes">The bytes, high byte of each register first.</param>
        public RegisterCollection(params byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
            {
                byte low = i + 1 < bytes.Length ? bytes[i + 1] : (byte)0;
                Add((ushort)((bytes[i] << 8) | low));
            }
        }

        /// <summary>The registers as big-endian bytes, two per register.</summary>
        public byte[] NetworkBytes
        {
            get
            {
                var bytes = new byte[Count * 2];
                for (int i = 0; i < Count; i++)
                {
                    bytes[2 * i] = (byte)(this[i] >> 8);
                    bytes[(2 * i) + 1] = (byte)this[i];
                }

                return bytes;
            }
        }

        /// <summary>The number of bytes in <see cref="NetworkBytes"/> (two per register).</summary>
        public byte ByteCount
        {
            get { return (byte)(Count * 2); }
        }
    }
}
