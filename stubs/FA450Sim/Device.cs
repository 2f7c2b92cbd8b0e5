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
    /// Modbus reads (function 3) and writes (function 16). Every member is thread-safe.
    /// </summary>
    public class Device
    {
        /// <summary>Word order with the high word first (the default).</summary>
        public const ushort WordOrderAbcd = 0xABCD;

        /// <summary>Word order with the low word first.</summary>
        public const ushort WordOrderCdab = 0xCDAB;

        /// <summary>Word order with the high word first and the two bytes of each word swapped.</summary>
        public const ushort WordOrderBadc = 0xBADC;

        /// <summary>Number of holding registers.</summary>
        public const int RegisterCount = 65536;

        private readonly object _lock = new object();
        private readonly ushort[] _registers = new ushort[RegisterCount];
        private readonly List<(ushort Address, ushort Count)> _writes = new List<(ushort Address, ushort Count)>();
        private ushort _wordOrder = WordOrderAbcd;
        private TextWriter _log = Console.Out;

        /// <summary>
        /// How 32-bit values are laid in two registers by the U32 and float helpers:
        /// <see cref="WordOrderAbcd"/>, <see cref="WordOrderCdab"/> or <see cref="WordOrderBadc"/>.
        /// </summary>
        public ushort WordOrder
        {
            get { lock (_lock) { return _wordOrder; } }
            set
            {
                if (value != WordOrderAbcd && value != WordOrderCdab && value != WordOrderBadc)
                {
                    throw new ArgumentException($"Unsupported word order 0x{value:X4}.", nameof(value));
                }
                lock (_lock) { _wordOrder = value; }
            }
        }

        /// <summary>Where each Modbus write is printed as <c>write ADDRESS COUNT</c>; stdout by default.</summary>
        public TextWriter Log
        {
            get { lock (_lock) { return _log; } }
            set { lock (_lock) { _log = value ?? TextWriter.Null; } }
        }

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

        /// <summary>Returns a copy of <paramref name="count"/> registers from <paramref name="address"/> on.</summary>
        public ushort[] GetRegisters(int address, int count)
        {
            CheckRange(address, count);
            lock (_lock)
            {
                var values = new ushort[count];
                Array.Copy(_registers, address, values, 0, count);
                return values;
            }
        }

        /// <summary>Stores <paramref name="values"/> from <paramref name="address"/> on (not recorded as a write).</summary>
        public void SetRegisters(int address, params ushort[] values)
        {
            ArgumentNullException.ThrowIfNull(values);
            CheckRange(address, values.Length);
            lock (_lock) { Array.Copy(values, 0, _registers, address, values.Length); }
        }

        /// <summary>Returns the register at <paramref name="address"/>.</summary>
        public ushort GetU16(int address)
        {
            CheckRange(address, 1);
            lock (_lock) { return _registers[address]; }
        }

        /// <summary>Stores <paramref name="value"/> in the register at <paramref name="address"/>.</summary>
        public void SetU16(int address, ushort value)
        {
            CheckRange(address, 1);
            lock (_lock) { _registers[address] = value; }
        }

        /// <summary>Returns the 32-bit value in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public uint GetU32(int address)
        {
            CheckRange(address, 2);
            lock (_lock)
            {
                ushort first = _registers[address];
                ushort second = _registers[address + 1];
                switch (_wordOrder)
                {
                    case WordOrderCdab:
                        return (uint)(second << 16 | first);
                    case WordOrderBadc:
                        return (uint)(SwapBytes(first) << 16 | SwapBytes(second));
                    default:
                        return (uint)(first << 16 | second);
                }
            }
        }

        /// <summary>Stores a 32-bit value in the two registers at <paramref name="address"/>, in <see cref="WordOrder"/>.</summary>
        public void SetU32(int address, uint value)
        {
            CheckRange(address, 2);
            ushort high = (ushort)(value >> 16);
            ushort low = (ushort)value;
            lock (_lock)
            {
                switch (_wordOrder)
                {
                    case WordOrderCdab:
                        _registers[address] = low;
                        _registers[address + 1] = high;
                        break;
                    case WordOrderBadc:
                        _registers[address] = SwapBytes(high);
                        _registers[address + 1] = SwapBytes(low);
                        break;
                    default:
                        _registers[address] = high;
                        _registers[address + 1] = low;
                        break;
                }
            }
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
        /// register, the first in the high byte, NUL-padded to <paramref name="registerCount"/> registers
        /// (cut to fit), or to the last register the text needs when <paramref name="registerCount"/> is 0.
        /// Characters outside ASCII are stored as '?'.
        /// </summary>
        public void SetString(int address, string text, int registerCount = 0)
        {
            ArgumentNullException.ThrowIfNull(text);
            if (registerCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(registerCount));
            }
            int count = registerCount > 0 ? registerCount : (text.Length + 1) / 2;
            var values = new ushort[count];
            for (int i = 0; i < count * 2 && i < text.Length; i++)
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
            ArgumentNullException.ThrowIfNull(pdu);
            if (pdu.Length == 0)
            {
                return ExceptionResponse(0, 0x01);
            }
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

            try
            {
                WordOrder = wordOrder;
            }
            catch (ArgumentException)
            {
                throw new FormatException($"{path}: unsupported word order 0x{wordOrder:X4} in register 2499.");
            }

            foreach (var entry in entries)
            {
                try
                {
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
                catch (ArgumentOutOfRangeException)
                {
                    throw PresetError(path, entry.Line, "value runs past register 65535");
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
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    ushort value = _registers[start + i];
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
            lock (_lock)
            {
                for (int i = 0; i < count; i++)
                {
                    _registers[start + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                }
                _writes.Add(((ushort)start, (ushort)count));
                _log.WriteLine($"write {start} {count}");
            }
            return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        private static byte[] ExceptionResponse(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        private static ushort SwapBytes(ushort value)
        {
            return (ushort)(value << 8 | value >> 8);
        }

        private static void CheckRange(int address, int count)
        {
            if (count < 0 || address < 0 || address + count > RegisterCount)
            {
                throw new ArgumentOutOfRangeException(nameof(address), $"Registers {address}..{address + count - 1} are not in 0..65535.");
            }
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
