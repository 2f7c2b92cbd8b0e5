/*
 * Builds and parses Modbus messages with a function code of the device's own. The constructor lays
 * out the start address, byte count and register bytes in one data array. ProtocolDataUnit puts
 * the function code in front of that array, and MessageFrame puts the slave address in front of
 * that. Initialize fills the same array back from a received frame.
 */
using System;
using NModbus;
using NModbus.Data;

namespace ModbusLib
{
    /// <summary>
    /// A Modbus message with a function code of the device's own: start address, byte count and
    /// the data after the function code.
    /// </summary>
    public class ModbusCustomMes : IModbusMessage
    {
        private byte[] _data = new byte[0];

        public ModbusCustomMes()
        {
        }

        public ModbusCustomMes(byte functionCode, byte slaveAddress, ushort startAddress, RegisterCollection data)
        {
            FunctionCode = functionCode;
            SlaveAddress = slaveAddress;
            byte[] bytes = data.NetworkBytes;
            // Three header bytes come before the registers: for example, start 0x1234 with two
            // registers gives 12 34 04, then four data bytes.
            _data = new byte[3 + bytes.Length];
            _data[0] = (byte)(startAddress >> 8);
            _data[1] = (byte)startAddress;
            _data[2] = data.ByteCount;
            Array.Copy(bytes, 0, _data, 3, bytes.Length);
        }

        public byte FunctionCode { get; set; }

        public byte SlaveAddress { get; set; }

        public ushort TransactionId { get; set; }

        public byte[] ProtocolDataUnit
        {
            get
            {
                // The array is built fresh on each get, so a later change to FunctionCode shows up
                // in the next unit.
                byte[] pdu = new byte[1 + _data.Length];
                pdu[0] = FunctionCode;
                Array.Copy(_data, 0, pdu, 1, _data.Length);
                return pdu;
            }
        }

        public byte[] MessageFrame
        {
            get
            {
                byte[] pdu = ProtocolDataUnit;
                byte[] frame = new byte[1 + pdu.Length];
                frame[0] = SlaveAddress;
                Array.Copy(pdu, 0, frame, 1, pdu.Length);
                return frame;
            }
        }

        /// <summary>
        /// Takes a received frame: slave address, function code, data.
        /// </summary>
        public void Initialize(byte[] frame)
        {
            // Everything from the third byte on is kept as data. A frame shorter than two bytes
            // makes the array size negative and throws.
            SlaveAddress = frame[0];
            FunctionCode = frame[1];
            _data = new byte[frame.Length - 2];
            Array.Copy(frame, 2, _data, 0, _data.Length);
        }
    }
}
