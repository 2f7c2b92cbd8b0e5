// Stand-in for the FA5xx sensor (a device these machines lack), used by the tests and for trying
// the program: the register memory and the Modbus requests it answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FA450Sim
{
    /// <summary>
    /// The register store of the stand-in sensor: 65536 holding registers in memory that answer
    /// Modbus reads (function 3) and writes (function 16), and a block of its own behind each start
    /// address of the parameter blocks (62000, 62002 … 62022). Every member is thread-safe.
    /// </summary>
    public class Device
    {
        /// <summary>Word order with the high word first (the default).</summary>
        public const ushort WordOrderAbcd = 0xABCD;

        /// <summary>Word order with the low word first.</summary>
        public const ushort WordOrderCdab = 0xCDAB;

        /// <summary>The other marker of the order with the low word first.</summary>
        public const ushort WordOrderBadc = 0xBADC;

        /// <summary>Number of holding registers.</summary>
        public const int RegisterCount = 65536;

        /// <summary>The first and last start address of a parameter block, and the registers each block holds.</summary>
        public const int FirstBlock = 62000, LastBlock = 62022, BlockSize = 125;

        private readonly object _lock = new object();
        private readonly ushort[] _registers = new ushort[RegisterCount + (LastBlock - FirstBlock + 2) / 2 * BlockSize];
        private readonly List<(ushort Address, ushort Count)> _writes = new List<(ushort Address, ushort Count)>();

        /// <summary>
        /// How 32-bit values are laid in two registers by the U32 and float helpers:
        /// <see cref="WordOrderAbcd"/> high word first, <see cref="WordOrderCdab"/> or
        /// <see cref="WordOrderBadc"/> low word first.
        /// </summary>
        public ushort WordOrder { get; private set; } = WordOrderAbcd;

        /// <summary>Where each Modbus write is printed as <c>write ADDRESS COUNT</c>; stdout by default.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>The Modbus writes received so far, in order, as a copy.</summary>
        public IReadOnlyList<(ushort Address, ushort Count)> Writes
        {
            get { lock (_lock) { return _writes.ToArray(); } }
        }

        /// <summary>Forgets the Modbus writes received so far.</summary>
        public void ClearWrites()
        {
            lock (_lock) { _writes.Clear(); }
        }

        /// <summary>
        /// Where in memory a request that starts at <paramref name="start"/> lies. A parameter block's
        /// start address has its block behind the 65536 registers. A production write at 60000 + 2 ×
        /// address lands in that address, and the MAC's writes at 60040 and 60044 in 3202 and 3204.
        /// </summary>
        public static int Locate(int start, bool write = false)
        {
            if (start >= FirstBlock && start <= LastBlock && start % 2 == 0)
            {
                return RegisterCount + (start - FirstBlock) / 2 * BlockSize;
            }
            if (write && (start == 60040 || start == 60044))
            {
                return 3202 + (start - 60040) / 2;
            }
            if (write && start >= 60004 && start <= 60048 && start % 4 == 0)
            {
                return (start - 60000) / 2;
            }
            return start;
        }

        /// <summary>Returns a copy of <paramref name="count"/> registers of memory from <paramref name="address"/> on.</summary>
        public ushort[] GetRegisters(int address, int count)
        {
            lock (_lock)
            {
                var values = new ushort[count];
                Array.Copy(_registers, address, values, 0, count);
                return values;
            }
        }

        /// <summary>Stores <paramref name="values"/> in memory from <paramref name="address"/> on (not recorded as a write).</summary>
        public void SetRegisters(int address, params ushort[] values)
        {
            lock (_lock) { Array.Copy(values, 0, _registers, address, values.Length); }
        }

        /// <summary>Returns the register at <paramref name="address"/>.</summary>
        public ushort GetU16(int address)
        {
            lock (_lock) { return _registers[address]; }
        }

        /// <summary>Stores <paramref name="value"/> in the register at <paramref name="address"/>.</summary>
        public void SetU16(int address, ushort value)
        {
            lock (_lock) { _registers[address] = value; }
        }

        /// <summary>Returns the 32-bit value in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public uint GetU32(int address)
        {
            ushort[] r = GetRegisters(address, 2);
            return WordOrder == WordOrderAbcd ? (uint)(r[0] << 16 | r[1]) : (uint)(r[1] << 16 | r[0]);
        }

        /// <summary>Stores a 32-bit value in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public void SetU32(int address, uint value)
        {
            ushort high = (ushort)(value >> 16);
            ushort low = (ushort)value;
            SetRegisters(address, WordOrder == WordOrderAbcd ? new[] { high, low } : new[] { low, high });
        }

        /// <summary>Returns the IEEE-754 single in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public float GetFloat(int address)
        {
            return BitConverter.UInt32BitsToSingle(GetU32(address));
        }

        /// <summary>Stores an IEEE-754 single in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public void SetFloat(int address, float value)
        {
            SetU32(address, BitConverter.SingleToUInt32Bits(value));
        }

        /// <summary>
        /// Returns the ASCII text in <paramref name="registerCount"/> registers from <paramref name="address"/>
        /// on: two characters a register, the first in the high byte; it stops at the first NUL.
        /// </summary>
        public string GetString(int address, int registerCount)
        {
            ushort[] values = GetRegisters(address, registerCount);
            var chars = new char[registerCount * 2];
            int length = 0;
            foreach (ushort value in values)
            {
                foreach (int b in new[] { value >> 8, value & 0xFF })
                {
                    if (b == 0)
                    {
                        return new string(chars, 0, length);
                    }
                    chars[length++] = (char)b;
                }
            }
            return new string(chars, 0, length);
        }

        /// <summary>
        /// Stores <paramref name="text"/> as ASCII from <paramref name="address"/> on: two characters a
        /// register, the first in the high byte, in the registers the text needs. Characters outside
        /// ASCII are stored as '?'.
        /// </summary>
        public void SetString(int address, string text)
        {
            var values = new ushort[(text.Length + 1) / 2];
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int b = c < 0x80 ? c : '?';
                values[i / 2] |= (ushort)(i % 2 == 0 ? b << 8 : b);
            }
            SetRegisters(address, values);
        }

        /// <summary>
        /// Answers a Modbus request PDU (function code and data) with the response PDU: function 3 reads
        /// holding registers, function 16 writes them; any other function gets exception 01, a malformed
        /// request exception 03 (bad count or length) or 02 (addresses past 65535).
        /// </summary>
        public byte[] Process(byte[] pdu)
        {
            byte function = pdu[0];
            switch (function)
            {
                case 3:
                    return ReadHoldingRegisters(pdu);
                case 16:
                    return WriteMultipleRegisters(pdu);
                default:
                    return ExceptionResponse(function, 0x01);
            }
        }

        /// <summary>
        /// Loads a preset file: one <c>address type value</c> line each (address decimal or 0x-hex;
        /// types u16, u32, float, string, where the string is the rest of the line); '#' starts a
        /// comment (except in a string line's text), blank lines are ignored. The word order for u32 and
        /// float lines is the value of a <c>2499 u16</c> line (default 0xABCD), whatever its place in
        /// the file; <see cref="WordOrder"/> is set to it.
        /// </summary>
        public void LoadPreset(string path)
        {
            var entries = new List<(int Address, string Type, string Value, int Line)>();
            ushort wordOrder = WordOrderAbcd;
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                string[] parts = line.Split((char[]?)null, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                {
                    throw PresetError(path, i + 1, "expected 'address type value'");
                }
                int address = (int)ParseNumber(parts[0], RegisterCount - 1, path, i + 1);
                string type = parts[1].ToLowerInvariant();
                string value = parts[2];
                if (type != "string")
                {
                    int comment = value.IndexOf('#');
                    value = (comment >= 0 ? value.Substring(0, comment) : value).Trim();
                }
                entries.Add((address, type, value, i + 1));
                if (address == 2499 && type == "u16")
                {
                    wordOrder = (ushort)ParseNumber(value, ushort.MaxValue, path, i + 1);
                }
            }

            if (wordOrder != WordOrderAbcd && wordOrder != WordOrderCdab && wordOrder != WordOrderBadc)
            {
                throw new FormatException($"{path}: unsupported word order 0x{wordOrder:X4} in register 2499.");
            }
            WordOrder = wordOrder;

            foreach (var entry in entries)
            {
                int size = entry.Type == "u16" ? 1 : entry.Type == "string" ? (entry.Value.Length + 1) / 2 : 2;
                if (entry.Address + size > RegisterCount)
                {
                    throw PresetError(path, entry.Line, "value runs past register 65535");
                }
                switch (entry.Type)
                {
                    case "u16":
                        SetU16(entry.Address, (ushort)ParseNumber(entry.Value, ushort.MaxValue, path, entry.Line));
                        break;
                    case "u32":
                        SetU32(entry.Address, (uint)ParseNumber(entry.Value, uint.MaxValue, path, entry.Line));
                        break;
                    case "float":
                        if (!float.TryParse(entry.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                        {
                            throw PresetError(path, entry.Line, $"bad float '{entry.Value}'");
                        }
                        SetFloat(entry.Address, f);
                        break;
                    case "string":
                        SetString(entry.Address, entry.Value);
                        break;
                    default:
                        throw PresetError(path, entry.Line, $"unknown type '{entry.Type}'");
                }
            }
        }

        private byte[] ReadHoldingRegisters(byte[] pdu)
        {
            if (pdu.Length != 5)
            {
                return ExceptionResponse(3, 0x03);
            }
            int start = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];
            if (count < 1 || count > 125)
            {
                return ExceptionResponse(3, 0x03);
            }
            if (start + count > RegisterCount)
            {
                return ExceptionResponse(3, 0x02);
            }
            var response = new byte[2 + count * 2];
            response[0] = 3;
            response[1] = (byte)(count * 2);
            int at = Locate(start);
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    ushort value = _registers[at + i];
                    response[2 + i * 2] = (byte)(value >> 8);
                    response[3 + i * 2] = (byte)value;
                }
            }
            return response;
        }

        private byte[] WriteMultipleRegisters(byte[] pdu)
        {
            if (pdu.Length < 6)
            {
                return ExceptionResponse(16, 0x03);
            }
            int start = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];
            int byteCount = pdu[5];
            if (count < 1 || count > 123 || byteCount != count * 2 || pdu.Length != 6 + byteCount)
            {
                return ExceptionResponse(16, 0x03);
            }
            if (start + count > RegisterCount)
            {
                return ExceptionResponse(16, 0x02);
            }
            int at = Locate(start, true);
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    _registers[at + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                }
                _writes.Add(((ushort)start, (ushort)count));
                Log.WriteLine($"write {start} {count}");
            }
            return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        private static byte[] ExceptionResponse(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        private static long ParseNumber(string text, long max, string path, int line)
        {
            bool ok = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.TryParse(text.AsSpan(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out long value)
                : long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
            if (!ok || value < 0 || value > max)
            {
                throw PresetError(path, line, $"bad number '{text}'");
            }
            return value;
        }

        private static FormatException PresetError(string path, int line, string message)
        {
            return new FormatException($"{path}({line}): {message}.");
        }
    }
}
