using System;
using System.Globalization;
using System.Text;
using FA450_ModBusLib;
using NModbus;

namespace ModbusLib
{
    /// <summary>
    /// Base Modbus driver of the sensor classes: holding register access of one slave through an
    /// NModbus master, 32-bit values in the device's word order, strings and dates, the device's
    /// identity registers and its command registers.
    /// </summary>
    public class CS_Modbus
    {
        #region Registers

        /// <summary>
        /// Code signature of the device type; the boot loader answers it too.
        /// </summary>
        public const ushort MOD_ADR_CODESIG =          0;
        public const ushort MOD_ADR_SERIAL =           2;
        public const ushort MOD_ADR_PROD_CODE =        4;
        public const ushort MOD_ADR_HW_VERSION =       6;
        public const ushort MOD_ADR_SW_VERSION =       8;
        /// <summary>
        /// Code signature of the application that runs on the device.
        /// </summary>
        public const ushort MOD_ADR_CODESIG_APP =      16;
        public const ushort MOD_ADR_PROD_DATE =        24;

        // Production writes go to 60000 + 2 * the read address.
        public const ushort MOD_ADR_SERIAL_PROD =      60004;
        public const ushort MOD_ADR_PROD_CODE_PROD =   60008;
        public const ushort MOD_ADR_HW_VERSION_PROD =  60012;
        public const ushort MOD_ADR_PROD_DATE_PROD =   60048;

        // Command registers; factory mode, reset and EEPROM clearing take the code signature as key.
        public const ushort MOD_ADR_FACTORY_MODE =     0xFBC0;
        public const ushort MOD_ADR_RESET_DEVICE =     0xFBC6;
        public const ushort MOD_ADR_CLEAR_EEPROM =     0xFBCA;
        public const ushort MOD_ADR_STATUS_CONN =      0xF480;
        /// <summary>
        /// Flash address (2 registers) and number of sectors (2 registers).
        /// </summary>
        public const ushort MOD_ADR_ERASE_FLASH =      0xF486;
        /// <summary>
        /// External flash address (2 registers) and number of 64 KB blocks (2 registers).
        /// </summary>
        public const ushort MOD_ADR_ERASE_EXT_FLASH =  0xF600;
        /// <summary>
        /// External flash address (2 registers) followed by the data.
        /// </summary>
        public const ushort MOD_ADR_WRITE_EXT_FLASH =  0xF604;

        #endregion

        protected IModbusMaster _mMaster;
        protected byte _slaveId;

        public CS_Modbus()
        {
        }

        public CS_Modbus(IModbusMaster mMaster, byte slaveId)
        {
            _mMaster = mMaster;
            _slaveId = slaveId;
        }

        /// <summary>
        /// The master every request goes through.
        /// </summary>
        public IModbusMaster MBMaster
        {
            get { return _mMaster; }
            set { _mMaster = value; }
        }

        /// <summary>
        /// Address of the slave every request goes to.
        /// </summary>
        public byte SlaveId
        {
            get { return _slaveId; }
            set { _slaveId = value; }
        }

        /// <summary>
        /// Order of the two registers of a 32-bit value.
        /// </summary>
        public eMbWordOrder WordOrder { get; set; } = eMbWordOrder.ABCD;

        #region Register access

        public virtual ushort[] ReadHoldingRegisters(ushort startAddress, ushort num)
        {
            return _mMaster.ReadHoldingRegisters(_slaveId, startAddress, num);
        }

        public virtual void WriteMultipleRegisters(ushort startAddress, ushort[] data)
        {
            _mMaster.WriteMultipleRegisters(_slaveId, startAddress, data);
        }

        public ushort getU16(ushort address)
        {
            return ReadHoldingRegisters(address, 1)[0];
        }

        public void setU16(ushort address, ushort value)
        {
            WriteMultipleRegisters(address, new ushort[] { value });
        }

        public uint getU32(ushort address)
        {
            int idx = 0;
            return RdU32(ReadHoldingRegisters(address, 2), ref idx);
        }

        public void setU32(ushort address, uint value)
        {
            int idx = 0;
            ushort[] b = new ushort[2];
            WrU32(ref b, ref idx, value);
            WriteMultipleRegisters(address, b);
        }

        public float getFloat(ushort address)
        {
            int idx = 0;
            return RdFloat(ReadHoldingRegisters(address, 2), ref idx);
        }

        public void setFloat(ushort address, float value)
        {
            int idx = 0;
            ushort[] b = new ushort[2];
            WrFloat(ref b, ref idx, value);
            WriteMultipleRegisters(address, b);
        }

        /// <summary>
        /// Writes a protected (production or command) register: the value as two registers.
        /// </summary>
        public void writeSecureRegister(ushort address, ulong value)
        {
            setU32(address, (uint)value);
        }

        public void setSecureFloat(ushort address, float value)
        {
            writeSecureRegister(address, FloatToU32(value));
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Reads the 32-bit value at buffer[idx] and buffer[idx + 1] and moves idx past it.
        /// </summary>
        public uint RdU32(ushort[] buffer, ref int idx)
        {
            ushort first = buffer[idx++];
            ushort second = buffer[idx++];
            switch (WordOrder)
            {
                case eMbWordOrder.CDAB:
                case eMbWordOrder.BADC:
                    return ((uint)second << 16) | first;
                default:
                    return ((uint)first << 16) | second;
            }
        }

        /// <summary>
        /// Writes the 32-bit value to buffer[idx] and buffer[idx + 1] and moves idx past it.
        /// </summary>
        public void WrU32(ref ushort[] buffer, ref int idx, uint value)
        {
            ushort high = (ushort)(value >> 16);
            ushort low = (ushort)value;
            switch (WordOrder)
            {
                case eMbWordOrder.CDAB:
                case eMbWordOrder.BADC:
                    buffer[idx++] = low;
                    buffer[idx++] = high;
                    break;
                default:
                    buffer[idx++] = high;
                    buffer[idx++] = low;
                    break;
            }
        }

        public float RdFloat(ushort[] buffer, ref int idx)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(RdU32(buffer, ref idx)), 0);
        }

        public void WrFloat(ref ushort[] buffer, ref int idx, float value)
        {
            WrU32(ref buffer, ref idx, FloatToU32(value));
        }

        private static uint FloatToU32(float value)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }

        /// <summary>
        /// Two ASCII characters a register, the first in the high byte, ending with a NUL.
        /// </summary>
        public ushort[] StringToRegister(string s)
        {
            byte[] chars = Encoding.ASCII.GetBytes(s);
            ushort[] regs = new ushort[chars.Length / 2 + 1];
            for (int i = 0; i < chars.Length; i++)
            {
                if (i % 2 == 0) regs[i / 2] = (ushort)(chars[i] << 8);
                else regs[i / 2] |= chars[i];
            }
            return regs;
        }

        /// <summary>
        /// Reads two ASCII characters a register, the first in the high byte, up to the first NUL.
        /// </summary>
        public string RegisterToString(ushort[] regs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ushort reg in regs)
            {
                char high = (char)(reg >> 8);
                char low = (char)(reg & 0xFF);
                if (high == '\0') break;
                sb.Append(high);
                if (low == '\0') break;
                sb.Append(low);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Two ASCII characters a register, the first in the high byte, ending with one NUL; a NUL
        /// the caller put at the end is that NUL.
        /// </summary>
        public ushort[] StringToMBData(string s)
        {
            return StringToRegister(s.EndsWith("\0", StringComparison.Ordinal) ? s.Remove(s.Length - 1) : s);
        }

        public string MBDataToString(ushort[] regs)
        {
            return RegisterToString(regs);
        }

        public ushort BoolToUshort(bool b)
        {
            return (ushort)(b ? 1 : 0);
        }

        public bool UshortToBool(ushort u)
        {
            return u != 0;
        }

        /// <summary>
        /// Seconds since 1970-01-01, the date taken as the PC's local time.
        /// </summary>
        public ulong ToUnixtime(DateTime date)
        {
            return (ulong)(date - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public DateTime ToCSharpTime(uint unixTime)
        {
            return new DateTime(1970, 1, 1).AddSeconds(unixTime);
        }

        #endregion

        #region Device identity

        public uint GetCodeSignature()
        {
            return getU32(MOD_ADR_CODESIG);
        }

        public uint GetCodeSigApp()
        {
            return getU32(MOD_ADR_CODESIG_APP);
        }

        public string getSerial()
        {
            return getU32(MOD_ADR_SERIAL).ToString();
        }

        public void setSerial(string serial)
        {
            writeSecureRegister(MOD_ADR_SERIAL_PROD, Convert.ToUInt32(serial));
        }

        public string getProductionCode()
        {
            return getU32(MOD_ADR_PROD_CODE).ToString();
        }

        public void setProductionCode(string code)
        {
            writeSecureRegister(MOD_ADR_PROD_CODE_PROD, Convert.ToUInt32(code));
        }

        public string getHwVersion()
        {
            return SensorUpdate.Codeversion2String(getU32(MOD_ADR_HW_VERSION));
        }

        /// <summary>
        /// Takes the version as SensorUpdate.Codeversion2String shows it, e.g. "1.05".
        /// </summary>
        public void setHwVersion(string version)
        {
            string[] parts = version.Split('.');
            uint major = Convert.ToUInt16(parts[0], CultureInfo.InvariantCulture);
            uint minor = parts.Length > 1 ? Convert.ToUInt16(parts[1], CultureInfo.InvariantCulture) : 0u;
            writeSecureRegister(MOD_ADR_HW_VERSION_PROD, (major << 16) | minor);
        }

        public string getSwVersion()
        {
            return SensorUpdate.Codeversion2String(getU32(MOD_ADR_SW_VERSION));
        }

        public DateTime getProductionDate()
        {
            return ToCSharpTime(getU32(MOD_ADR_PROD_DATE));
        }

        public void setProductionDate(DateTime date)
        {
            writeSecureRegister(MOD_ADR_PROD_DATE_PROD, ToUnixtime(date));
        }

        #endregion

        #region Device commands

        /// <summary>
        /// Opens the production registers.
        /// </summary>
        public void setFactoryMode()
        {
            writeSecureRegister(MOD_ADR_FACTORY_MODE, GetCodeSignature());
        }

        /// <summary>
        /// Restarts the device. It restarts without answering, so the failed write is expected.
        /// </summary>
        public void resetDevice()
        {
            uint signature = GetCodeSignature();
            try
            {
                writeSecureRegister(MOD_ADR_RESET_DEVICE, signature);
            }
            catch (InvalidOperationException)
            {
            }
            catch (TimeoutException)
            {
            }
        }

        public void ClearEeprom()
        {
            writeSecureRegister(MOD_ADR_CLEAR_EEPROM, GetCodeSignature());
        }

        public void EraseFlash(uint address, uint numSectors)
        {
            WriteAddressAndCount(MOD_ADR_ERASE_FLASH, address, numSectors);
        }

        public void EraseExtFlash(uint address, uint numBlocks)
        {
            WriteAddressAndCount(MOD_ADR_ERASE_EXT_FLASH, address, numBlocks);
        }

        public void WriteExtFlash(uint address, ushort[] data)
        {
            int idx = 0;
            ushort[] b = new ushort[2 + data.Length];
            WrU32(ref b, ref idx, address);
            Array.Copy(data, 0, b, idx, data.Length);
            WriteMultipleRegisters(MOD_ADR_WRITE_EXT_FLASH, b);
        }

        /// <summary>
        /// Connection state of the device; 0 while it is not ready.
        /// </summary>
        public uint GetStatusConn()
        {
            return getU32(MOD_ADR_STATUS_CONN);
        }

        private void WriteAddressAndCount(ushort register, uint address, uint count)
        {
            int idx = 0;
            ushort[] b = new ushort[4];
            WrU32(ref b, ref idx, address);
            WrU32(ref b, ref idx, count);
            WriteMultipleRegisters(register, b);
        }

        #endregion
    }
}
