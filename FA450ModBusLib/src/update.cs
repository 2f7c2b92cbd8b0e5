/*
 * Uploads firmware or font images from a file to FA-family sensors over Modbus. SensorUpdate holds
 * the shared pieces: it packs file bytes into 16-bit register frames, resets the device to its
 * bootloader, and raises progress, position, exception and result events. FA5xxUpdate and
 * FA500UpdateSerial stream the file in fixed-size sectors or pages. For each one they write the
 * address to one register, write the data chunks to another, and then write the same address to a
 * closing register. FA500UpdateEthernet erases external flash in 64 KB blocks, writes 240-byte
 * chunks, and then polls the connection status while the device restarts. NumTxBytes is reset at
 * the start of each serial run and grows inside cpBytetoUInt16, so the progress those paths report
 * depends on calling it in order.
 */
using ModbusLib;
using NModbus;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace FA450_ModBusLib
{
    /// <summary>
    /// Update main class
    /// </summary>
    public abstract class SensorUpdate
    {
        /// <summary>
        /// Max packed size
        /// </summary>
        protected const byte MB_MAX_FRAME_DAT = 246;
        /// <summary>
        /// resetDeviceToBoot writes the value 0 to this register through writeSecureRegister.
        /// </summary>
        private const ushort MOD_ADR_RESET_DEV_TO_BOOT = 0xFBC4;

        /// <summary>
        /// Number of bytes transmitted during the update
        /// </summary>
        protected int NumTxBytes;

        /// <summary>
        /// Device communication object
        /// </summary>
        protected FA450_ModBus _fa450Sens;

        /// <summary>
        /// The two byte fields overlap the ushort, and byteVal0 sits at offset 1. On a
        /// little-endian host, ushortVal therefore equals byteVal0 * 256 + byteVal1, and ToUInt16
        /// relies on this to put the first file byte in the high half.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 2)]
        protected struct USHORT_UNION
        {
            [FieldOffset(0)]
            public ushort ushortVal;
            [FieldOffset(0)]
            public byte byteVal1;
            [FieldOffset(1)]
            public byte byteVal0;
        }

        /// <summary>
        /// Update notifier delegates
        /// </summary>
        public delegate void ReportUdProgress(int prog);

        /// <summary>
        /// Update notifier delegates
        /// </summary>
        public delegate void ReportSectorPos(int pos);

        /// <summary>
        /// Update notifier delegates
        /// </summary>
        public delegate void ReportDataBytePos(int pos);

        /// <summary>
        /// Update notifier delegates
        /// </summary>
        public delegate void ReportException(Exception ex);

        /// <summary>
        /// Update notifier delegates
        /// </summary>
        public delegate void ReportUdResult(bool res);

        /// <summary>
        /// Update event
        /// </summary>
        public event ReportUdProgress ReportUpdateProgress;

        /// <summary>
        /// Update event
        /// </summary>
        public event ReportSectorPos ReportUpdateSectorPos;

        /// <summary>
        /// Update event
        /// </summary>
        public event ReportDataBytePos ReportUpdateDataBytePos;

        /// <summary>
        /// Update event
        /// </summary>
        public event ReportException ReportUpdateException;

        /// <summary>
        /// Update event
        /// </summary>
        public event ReportUdResult ReportUpdateResult;

        /// <summary>
        /// Update notifier functions
        /// </summary>
        protected virtual void OnUpdateProgress(int prog)
        {
            // With no subscriber the call does nothing. Handlers run synchronously on the thread
            // that is running the update, so a slow handler delays the next Modbus write. The
            // other notifier methods follow the same pattern.
            if (ReportUpdateProgress != null)
                ReportUpdateProgress(prog);
        }

        /// <summary>
        /// Update notifier functions
        /// </summary>
        protected virtual void OnUpdateSectorPos(int pos)
        {
            if (ReportUpdateSectorPos != null)
                ReportUpdateSectorPos(pos);
        }

        /// <summary>
        /// Update notifier functions
        /// </summary>
        protected virtual void OnUpdateDataBytePos(int pos)
        {
            if (ReportUpdateDataBytePos != null)
                ReportUpdateDataBytePos(pos);
        }

        /// <summary>
        /// Update notifier functions
        /// </summary>
        protected virtual void OnUpdateException(Exception ex)
        {
            if (ReportUpdateException != null)
                ReportUpdateException(ex);
        }

        /// <summary>
        /// Update notifier functions
        /// </summary>
        protected virtual void OnUpdateResult(bool res)
        {
            if (ReportUpdateResult != null)
                ReportUpdateResult(res);
        }

        /// <summary>
        /// Reset sensor to bootloader, called after update
        /// </summary>
        public void resetDeviceToBoot()
        {
            // Only InvalidOperationException and TimeoutException are swallowed, so a reset that
            // gets no valid reply ends quietly. Any other exception type reaches the caller, and
            // inside UpdateSensor that caller's catch turns it into a failed result.
            try
            {
                _fa450Sens.writeSecureRegister(MOD_ADR_RESET_DEV_TO_BOOT, 0);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (TimeoutException)
            {
            }
        }

        /// <summary>
        /// Get bootloader header from file
        /// </summary>
        /// <param name="filePath">Filename with path information</param>
        /// <returns>bootheader object</returns>
        public abstract BootHeader getBootHdr(string filePath);

        /// <summary>
        /// Start of sensor update
        /// </summary>
        /// <param name="filePath">Filename with path information</param>
        public abstract void UpdateSensor(string filePath);

        /// <summary>
        /// Split up data for modbus write function
        /// </summary>
        /// <param name="dat">Data to transfer</param>
        /// <param name="index">first data position</param>
        /// <returns></returns>
        protected ushort[] cpBytetoUInt16(byte[] dat, ref int index)
        {
            // Each call consumes at most MB_MAX_FRAME_DAT bytes starting at index and advances
            // index past them. A caller loops while index < dat.Length and gets one register frame
            // per call. Each byte packed is also added to NumTxBytes, which drives the progress
            // percentage.
            int num = dat.Length - index;
            ushort[] txBuffer;

            if (num >= MB_MAX_FRAME_DAT)
            {
                // A full frame is 246 bytes, or 123 registers. For example, a 4096-byte sector
                // yields 16 full frames (3936 bytes) and then one frame of 160 bytes (80
                // registers).
                txBuffer = new ushort[MB_MAX_FRAME_DAT / 2];
                NumTxBytes += MB_MAX_FRAME_DAT;
                for (int i = 0; i < MB_MAX_FRAME_DAT / 2; i++)
                {
                    txBuffer[i] = ToUInt16(dat, index);
                    index += 2;
                }
            }
            else if (num > 0)
            {
                // The register count rounds up for an odd byte count. For example, 5 remaining
                // bytes give 2 + 1 = 3 registers: two full pairs plus a padded last word.
                txBuffer = new ushort[(num / 2) + (num % 2)];
                NumTxBytes += num;
                for (int i = 0; i < (num / 2); i++)
                {
                    txBuffer[i] = ToUInt16(dat, index);
                    index += 2;
                }

                // The lone last byte becomes the high half of the final register and the low half
                // is 0, matching the byte order ToUInt16 produces for full pairs.
                if ((num % 2) == 1)
                {
                    byte[] sigByte = new byte[2];
                    sigByte[0] = dat[index];
                    sigByte[1] = 0;
                    txBuffer[num / 2] = ToUInt16(sigByte, 0);
                    index++;
                }
            }
            else
            {
                // When nothing is left, index is pinned to the end so the caller's loop stops, and
                // null is returned instead of an empty frame.
                index = dat.Length;
                txBuffer = null;
            }

            return txBuffer;
        }

        /// <summary>
        /// Convert byte to ushort
        /// </summary>
        /// <param name="dat">Byte array to convert</param>
        /// <param name="index">start position</param>
        /// <returns>value of two bytes</returns>
        protected ushort ToUInt16(byte[] dat, int index)
        {

            // Reads two bytes in big-endian order on a little-endian host: dat[index] = 0x12 and
            // dat[index+1] = 0x34 give 0x1234. The caller must ensure index + 1 is within the
            // array.
            USHORT_UNION usu;

            usu = new USHORT_UNION();
            usu.byteVal0 = dat[index++];
            usu.byteVal1 = dat[index];
            return usu.ushortVal;
        }

        /// <summary>
        /// Convert unsigned 32-bit value to VersionNo 
        /// </summary>
        /// <param name="version">unsigned 32-bit value</param>
        /// <returns>Version string M.mm</returns>
        public static string Codeversion2String(uint version)
        {
            // The high 16 bits give the major number and the low 16 bits give a two-digit minor.
            // For example, 0x00010005 gives "1.05" and 0x0002000C gives "2.12".
            return ((ushort)(version >> 16)).ToString() + "." + ((ushort)(version & 0xFFFF)).ToString("D2");
        }

        /// <summary>
        /// Leaves _fa450Sens unset, so every method that talks to the device needs an instance
        /// built with the FA450_ModBus constructor.
        /// </summary>
        public SensorUpdate() {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sens">FA450_ModBus Object to build communication to device</param>
        public SensorUpdate(FA450_ModBus sens)
        {
            _fa450Sens = sens;
        }
    }

    /// <summary>
    /// FA5xx update support, standard serial interface
    /// </summary>
    public class FA5xxUpdate : SensorUpdate
    {
        #region private members

        /// <summary>
        /// One 4096-byte sector holds 16 pages of 256 bytes. UpdateSensor uses this ratio when it
        /// builds the size block.
        /// </summary>
        private const int SECTOR_BYTE_SIZE = 4096;
        private const int PAGE_BYTE_SIZE = 256;
        /// <summary>
        /// The first file sector is written to device sector address 2, the next to 3, and so on.
        /// </summary>
        private const byte SECTOR_OFFSET = 2;

        private SerialPort _serialPort;

        #endregion

        public FA5xxUpdate() {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sens">FA450_ModBus Object to build communication to device</param>
        /// <param name="comPort">Serialport object or socket wrapper</param>
        public FA5xxUpdate(FA450_ModBus sens, SerialPort comPort) : base(sens)
        {
            _serialPort = comPort;
        }

        /// <summary>
        ///  Read boot header information from flash file
        /// </summary>
        /// <param name="filePath">flash file with path</param>
        /// <returns></returns>
        public override BootHeader getBootHdr(string filePath)
        {
            // Reads the first 368 bytes of the image. The header fields start at byte 252: five
            // 32-bit values, then text fields of 16, 16, 16 and 48 bytes, ending exactly at byte
            // 368.
            BootHeader bhr = new BootHeader();
            char[] tmp = new char[48];
            var dat = new byte[(SECTOR_BYTE_SIZE)];
            string t;
            int posDelete, dIdx;

            using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                // A file of 368 bytes or fewer is rejected with InvalidFlashFileException before
                // any field is parsed.
                if (stream.Length > 368)
                {
                    stream.Read(dat, 0, 368);
                }
                else
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
                }
            }

            // BitConverter uses the host byte order, so on a little-endian host these fields are
            // read as little-endian values. CodeSig at offset 260 is the same 4 bytes that
            // UpdateSensor compares with the device signature.
            bhr.Length = System.BitConverter.ToUInt32(dat, 252);
            bhr.Crc = System.BitConverter.ToUInt32(dat, 256);
            bhr.CodeSig = System.BitConverter.ToUInt32(dat, 260);
            bhr.CodeVers = System.BitConverter.ToUInt32(dat, 264);
            bhr.PackDate = System.BitConverter.ToUInt32(dat, 268);

            dIdx = 272;
            // Only tmp[0..15] is overwritten for the three 16-byte fields, and tmp[16..47] keep
            // their initial zero chars. This guarantees a '\0' for IndexOf, and the resulting
            // Substring cuts each field at its first zero byte.
            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.ProjectName = t.Substring(0, posDelete);

            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CompileDate = t.Substring(0, posDelete);

            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CompileTime = t.Substring(0, posDelete);

            // The 48-byte field fills all of tmp. If these bytes contain no zero byte, IndexOf
            // returns -1 and Substring throws ArgumentOutOfRangeException.
            for (int i = 0; i < 48; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CopyRight = t.Substring(0, posDelete);

            return bhr;
        }

        /// <summary>
        /// Special treatment instead of sensor method <see cref="SetSectorAddress"/>, timeout depend sector
        /// </summary>
        /// <param name="address">modbus address selection</param>
        /// <param name="SectorAddress">array to transmit sector address to device</param>
        private void WriteSectorAddress(ushort address, ushort[] SectorAddress)
        {
            // The original read timeout is saved, raised to 5000 ms for this write, and restored
            // in the finally block whether the write succeeds or throws.
            int mTo = _fa450Sens.MBMaster.Transport.ReadTimeout;
            _fa450Sens.MBMaster.Transport.ReadTimeout = 5000;

            try
            {
                _fa450Sens.WriteMultipleRegisters(address, SectorAddress);
            }
            catch (Exception e)
            {
                // The exception is passed on to UpdateSensor only after the finally block has
                // restored the timeout.
                throw e;
            }
            finally
            {
                _fa450Sens.MBMaster.Transport.ReadTimeout = mTo;
            }
        }

        /// <summary>
        /// Start of sensor update
        /// </summary>
        /// <param name="filePath">Filename with path information</param>
        public override void UpdateSensor(string filePath)
        {
            bool didSuccess = true;
            int index = 0;
            uint code;
            int sidx = 0;
            int sn;
            int remSize;
            byte[] data = new byte[SECTOR_BYTE_SIZE];
            byte[] validCode;
            ushort[] SectorAddress = new ushort[1];
            ushort[] SizeBlock = new ushort[1];
            bool isFirst = true;

            NumTxBytes = 0;
            try
            {
                using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    ushort[] tmpData;
                    double percent;

                    // Percent per byte, so percent * NumTxBytes gives progress in percent. For
                    // example, a 10000-byte file gives 0.01 per byte.
                    percent = 1.0 / stream.Length * 100.0;
                    // The count of whole sectors and the leftover byte count. For example, 10000
                    // bytes give sn = 2 and remSize = 1808.
                    sn = (int)(stream.Length / SECTOR_BYTE_SIZE);
                    remSize = (int)(stream.Length % SECTOR_BYTE_SIZE);
                    // The device is put into its bootloader before its code signature is read, and
                    // the signature is read only once for the whole file.
                    resetDeviceToBoot();
                    code = _fa450Sens.GetCodeSignature();

                    for (; sidx < sn; sidx++)
                    {
                        // The sector address is the loop index plus SECTOR_OFFSET. For example,
                        // file sectors 0 and 1 go to addresses 2 and 3.
                        SectorAddress[0] = (ushort)(sidx + SECTOR_OFFSET);
                        // Reports 1-based sector numbers: address 2 is reported as 1, address 3 as
                        // 2.
                        OnUpdateSectorPos(SectorAddress[0] - 1);
                        stream.Read(data, 0, SECTOR_BYTE_SIZE);
                        // The file's bytes 260..263 must equal the device signature byte for byte,
                        // in host byte order. On a mismatch the device is reset and
                        // InvalidFlashFileException is thrown, which the outer catch reports as a
                        // failed update.
                        if (isFirst)    // only first sector calc sectorsize and check sig.
                        {
                            int pos2UpDate = 260;
                            isFirst = false;
                            validCode = System.BitConverter.GetBytes(code);
                            for (int j = 0; j < validCode.Length; j++)
                            {
                                if (validCode[j] != data[pos2UpDate])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                                pos2UpDate++;
                            }

                            // The size block counts 256-byte pages, with a partial last sector
                            // rounded up to a whole one. For example, sn = 2 and remSize = 1808
                            // give 32 + 16 = 48.
                            SizeBlock[0] = (ushort)(sn * SECTOR_BYTE_SIZE / PAGE_BYTE_SIZE);
                            if (remSize != 0)
                                SizeBlock[0] += (ushort)(SECTOR_BYTE_SIZE / PAGE_BYTE_SIZE);

                            // The size block goes to 0xEE48 once, before any sector data, and a 5
                            // ms pause follows before the first sector address is written.
                            WriteSectorAddress(0xEE48, SizeBlock);
                            System.Threading.Thread.Sleep(5);
                        }

                        // Each sector goes through the same sequence: its address to 0xEE52, its
                        // data frames to 0xEE5C, then the same address to 0xEE66.
                        index = 0;
                        WriteSectorAddress(0xEE52, SectorAddress);
                        // For a 4096-byte sector this sends 17 frames: 16 of 123 registers and a
                        // last one of 80 registers.
                        while (index < data.Length)
                        {
                            OnUpdateDataBytePos(index);
                            tmpData = cpBytetoUInt16(data, ref index);
                            OnUpdateProgress((int)(percent * NumTxBytes));
                            _fa450Sens.WriteMultipleRegisters(0xEE5C, tmpData);
                        }
                        WriteSectorAddress(0xEE66, SectorAddress);
                    }

                    // The last partial sector is handled after the loop. It is reported with the
                    // previous address before SectorAddress is moved on, so the numbering
                    // continues: 1, 2, 3.
                    if (remSize > 0)
                    {
                        OnUpdateSectorPos(SectorAddress[0]);
                        // The remainder sector follows the last full one. For example, with sn = 2
                        // it goes to address 4.
                        SectorAddress[0] = (ushort)(sn + SECTOR_OFFSET);            // next page address
                        // The buffer is cleared so that bytes past remSize are sent as zeros. The
                        // whole 4096-byte sector is always transmitted, not just remSize bytes.
                        for (int i = 0; i < SECTOR_BYTE_SIZE; i++) data[i] = 0;     // fill giving array cells with 0
                        stream.Read(data, 0, remSize);                              // read giving data size
                        index = 0;
                        WriteSectorAddress(0xEE52, SectorAddress);
                        while (index < data.Length)
                        {
                            OnUpdateDataBytePos(index);
                            tmpData = cpBytetoUInt16(data, ref index);
                            _fa450Sens.WriteMultipleRegisters(0xEE5C, tmpData);
                            OnUpdateProgress((int)(percent * NumTxBytes));
                        }
                        WriteSectorAddress(0xEE66, SectorAddress);
                    }
                    // After the last sector, the device is reset through the boot register again.
                    resetDeviceToBoot();
                }
            }
            catch (Exception e)
            {
                didSuccess = false;
                OnUpdateException(e);
            }
            // ReportUpdateResult is raised once per run, with true only if no exception was
            // caught.
            OnUpdateResult(didSuccess);
        }
    }

    public abstract class FA500Update : SensorUpdate
    {
        /// <summary>
        /// MOD_ADR_WRITE_FLASH takes an address-prefixed data frame in UpdateFont. PAGESIZE is the
        /// 2048-byte unit the FA500 serial path streams and erases by.
        /// </summary>
        protected const ushort MOD_ADR_WRITE_FLASH = 0xF48A;
        protected const int PAGESIZE = 2048;
        protected const byte PAGE_OFFSET = 4;
        /// <summary>
        /// The start address of the language area, where UpdateFont erases and writes.
        /// </summary>
        protected const uint LANGUAGE_LOCATION = 134610944;   //0x8060000

        public FA500Update() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sens">FA450_ModBus Object to build communication to device</param>
        public FA500Update(FA450_ModBus sens) : base(sens) { }

        /// <summary>
        ///  Read boot header information from flash file
        /// </summary>
        /// <param name="filePath">flash file with path</param>
        /// <returns></returns>
        public override BootHeader getBootHdr(string filePath)
        {
            // Same layout as the FA5xx header but shifted 60 bytes later: the fields run from 312
            // to 427, and the file must be longer than 428 bytes.
            BootHeader bhr;
            char[] tmp = new char[48];
            string t;
            int posDelete, dIdx;
            byte[] dat;

            bhr = new BootHeader();
            dat = new byte[PAGESIZE];
            using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (stream.Length > 428)
                {
                    stream.Read(dat, 0, 428);
                }
                else
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
                }
            }

            // CodeSig at offset 320 is the value both FA500 UpdateSensor methods compare with the
            // device signature.
            bhr.Length = System.BitConverter.ToUInt32(dat, 312);
            bhr.Crc = System.BitConverter.ToUInt32(dat, 316);
            bhr.CodeSig = System.BitConverter.ToUInt32(dat, 320);
            bhr.CodeVers = System.BitConverter.ToUInt32(dat, 324);
            bhr.PackDate = System.BitConverter.ToUInt32(dat, 328);

            dIdx = 332;
            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.ProjectName = t.Substring(0, posDelete);

            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CompileDate = t.Substring(0, posDelete);

            for (int i = 0; i < 16; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CompileTime = t.Substring(0, posDelete);

            for (int i = 0; i < 48; i++) tmp[i] = (char)dat[dIdx++];
            t = new string(tmp);
            posDelete = t.IndexOf('\0');
            bhr.CopyRight = t.Substring(0, posDelete);

            return bhr;
        }

        /// <summary>
        /// Split up data for bootloader message size
        /// </summary>
        /// <param name="des">Data to write to FA500</param>
        /// <param name="idxD">destination index</param>
        /// <param name="Src">Transfer data to FA500</param>
        /// <param name="idxS">source index</param>
        /// <param name="n">numer of bytes to transfer</param>
        /// <returns></returns>
        protected void MemCopyBytesToMB(ref ushort[] des, int idxD, ref byte[] Src, int idxS, uint n)
        {
            // Each pass turns 4 source bytes into 2 big-endian registers, so n = 240 fills 120
            // registers. If n is not a multiple of 4, the trailing bytes are not copied. des must
            // have room for idxD + n / 2 words.
            for (int i = 0; i < n / 4; i++)
            {
                des[idxD] = ToUInt16(Src, idxS);
                idxS += 2;
                des[idxD + 1] = ToUInt16(Src, idxS);
                idxS += 2;

                idxD += 2;
            }
        }
    }

    /// <summary>
    /// FA500 serial update support, standard serial interface
    /// </summary>
    public class FA500UpdateSerial : FA500Update
    {
        #region private members 

        SerialPort _serialPort;

        #endregion

        public FA500UpdateSerial() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sens">FA450_ModBus Object to build communication to device</param>
        /// <param name="comPort">Serialport object or socket wrapper</param>
        public FA500UpdateSerial(FA450_ModBus sens, SerialPort comPort) : base(sens)
        {
            _serialPort = comPort;
        }

        /// <summary>
        /// Start of sensor update
        /// </summary>
        /// <param name="filePath">Filename with path information</param>
        public override void UpdateSensor(string filePath)
        {
            bool didSuccess = true;
            int index = 0;
            uint code;
            int sidx = 0;
            int sn;
            int remSize;
            bool isFirst = true;
            byte[] data = new byte[PAGESIZE];
            ushort[] SectorAddress = new ushort[1];
            ushort[] SizeBlock = new ushort[2];
            ushort[] tmpData;
            byte[] sigValue;
            double percent;

            NumTxBytes = 0;

            // The caller's baud rate and word order are captured here so the finally block can
            // restore them after the update switches to 115200 baud and ABCD.
            int baudRate = _serialPort.BaudRate;
            ModbusLib.eMbWordOrder wordOrder = _fa450Sens.WordOrder;

            try
            {
                using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    percent = (1.0 / stream.Length) * 100.0;
                    sn = (int)(stream.Length / PAGESIZE);
                    remSize = (int)(stream.Length % PAGESIZE);

                    try
                    {
                        // Errors from entering factory mode and from the reset are ignored here,
                        // so the update continues and the port is reconfigured regardless.
                        _fa450Sens.setFactoryMode();
                        resetDeviceToBoot();
                    } catch { }
                    
                    // The port must be closed to change its baud rate. The rest of the update then
                    // talks to the device at 115200 baud with ABCD word order.
                    if (_serialPort.IsOpen) _serialPort.Close();
                    _fa450Sens.WordOrder = ModbusLib.eMbWordOrder.ABCD;
                    baudRate = _serialPort.BaudRate;
                    _serialPort.BaudRate = 115200;

                    _serialPort.Open();
                    // A 1.5 s pause after reopening, before the first request to the device at the
                    // new settings.
                    Thread.Sleep(1500);

                    // The signature is read at the bootloader settings and is then compared with
                    // file bytes 320..323 on the first page.
                    code = _fa450Sens.GetCodeSignature();
                    for (; sidx < sn; sidx++)
                    {
                        // FA500 pages start at address 4: file page 0 goes to address 4, page 1 to
                        // 5.
                        SectorAddress[0] = (ushort)(sidx + PAGE_OFFSET);
                        OnUpdateSectorPos(SectorAddress[0] - 1);
                        stream.Read(data, 0, PAGESIZE);

                        if (isFirst)    // only first sector calc sectorsize and check sig.
                        {
                            int pos2UpDate = 320;     // Version string offset
                            isFirst = false;
                            sigValue = System.BitConverter.GetBytes(code);
                            for (int j = 0; j < sigValue.Length; j++)
                            {
                                if (sigValue[j] != data[pos2UpDate])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                                pos2UpDate++;
                            }

                            // The first word is the start byte address (4 * 2048 = 8192, cast to
                            // ushort). The second word is the page count, rounded up for a partial
                            // last page. For example, a 5000-byte file gives sn = 2, remSize =
                            // 904, and a count of 3.
                            SizeBlock[0] = (ushort)(SectorAddress[0] * PAGESIZE);
                            SizeBlock[1] = (ushort)(sn);
                            if (remSize > 0)
                                SizeBlock[1]++;
                            // The page count sent to the device is capped at 252, even if the file
                            // holds more pages.
                            if (SizeBlock[1] > 252)
                                SizeBlock[1] = 252;
                            // The 7000 ms timeout stays in effect for all page writes, until it is
                            // reset to MB_RTU_READ_TO after the last page or in the finally block.
                            _fa450Sens.MBMaster.Transport.ReadTimeout = 7000;
                            _fa450Sens.WriteMultipleRegisters(0xEE48, SizeBlock);
                        }

                        index = 0;
                        _fa450Sens.WriteMultipleRegisters(0xEE52, SectorAddress);
                        // A 2048-byte page takes 9 frames: 8 of 123 registers and a last one of 40
                        // registers.
                        while (index < data.Length)
                        {
                            OnUpdateDataBytePos(index);
                            tmpData = cpBytetoUInt16(data, ref index);
                            OnUpdateProgress((int)(percent * NumTxBytes));
                            _fa450Sens.WriteMultipleRegisters(0xEE5C, tmpData);
                        }
                        _fa450Sens.WriteMultipleRegisters(0xEE66, SectorAddress);
                    }

                    // The partial last page is zero-padded to the full 2048 bytes and written at
                    // address sn + 4, using the same address, data, address sequence.
                    if (remSize > 0)
                    {
                        OnUpdateSectorPos(SectorAddress[0]);
                        SectorAddress[0] = (ushort)(sn + PAGE_OFFSET);            // next page address
                        for (int i = 0; i < PAGESIZE; i++) data[i] = 0;     // fill giving array cells with 0
                        stream.Read(data, 0, remSize);                              // read giving data size
                        index = 0;
                        _fa450Sens.WriteMultipleRegisters(0xEE52, SectorAddress);
                        while (index < data.Length)
                        {
                            tmpData = cpBytetoUInt16(data, ref index);
                            _fa450Sens.WriteMultipleRegisters(0xEE5C, tmpData);
                            OnUpdateProgress((int)(percent * NumTxBytes));
                        }
                        _fa450Sens.WriteMultipleRegisters(0xEE66, SectorAddress);
                    }
                    // The normal RTU timeout is restored before the final reset to the bootloader.
                    _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
                    resetDeviceToBoot();
                }
            }
            catch (Exception e)
            {
                didSuccess = false;
                OnUpdateException(e);
            }
            finally
            {
                // Runs on success and on failure. It reopens the port with the caller's baud rate
                // and word order and restores the read timeout, so the normal session can resume.
                if (_serialPort.IsOpen) _serialPort.Close();
                _fa450Sens.WordOrder = wordOrder;
                _serialPort.BaudRate = baudRate;
                _serialPort.Open();
                _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
            }
            
            // The result is raised after the port has been restored, so handlers see the original
            // connection settings.
            OnUpdateResult(didSuccess);
        }

        /// <summary>
        /// Writes a language or font image to flash starting at LANGUAGE_LOCATION. It erases enough
        /// 2048-byte pages first, then sends 240-byte chunks, each with its target address in
        /// front.
        /// </summary>
        public void UpdateFont(string filePath)
        {
            bool didSuccess = true;
            int index = 0;
            uint numSector;
            uint sectAddress = LANGUAGE_LOCATION;
            ushort[] txData = new ushort[122];

            try
            {
                using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    double percent;

                    percent = (1.0 / stream.Length) * 100.0;
                    numSector = (uint)(stream.Length / PAGESIZE);
                    // The page count rounds up. For example, a 5000-byte file erases 3 pages of
                    // 2048 bytes.
                    if ((stream.Length % PAGESIZE) > 0) numSector++;

                    try
                    {
                        _fa450Sens.setFactoryMode();
                        _fa450Sens.MBMaster.Transport.ReadTimeout = 3000;
                        // Erasing happens in factory mode with a 3000 ms timeout, because every
                        // later write lands in the area cleared here.
                        _fa450Sens.EraseFlash(sectAddress, numSector);

                        // The buffer is padded with zeros up to a multiple of 240. For example,
                        // 500 bytes give nd = 3, a 720-byte buffer, and three writes.
                        long nd = stream.Length / 240;
                        if ((stream.Length % 240) > 0) nd++;
                        byte[] data = new byte[nd * 240];
                        stream.Read(data, 0, (int)stream.Length);      // read complete data 
                        while (index < nd * 240)
                        {
                            int pos = 0;
                            // pos starts at 0 each pass, so WrU32 puts the current flash address
                            // at the front of txData, and the data is placed from word 2 onward.
                            _fa450Sens.WrU32(ref txData, ref pos, sectAddress);
                            // 240 bytes become 120 registers at words 2 to 121, filling the
                            // 122-word frame together with the address.
                            MemCopyBytesToMB(ref txData, 2, ref data, index, 240);
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_WRITE_FLASH, txData);     // write 120 byte datasize
                            index += 240;

                            // The flash address advances by the same 240 bytes as the file index.
                            // For example, writes go to the base address, then base + 240, then
                            // base + 480.
                            sectAddress += 240;
                            OnUpdateDataBytePos(index);
                            OnUpdateProgress((int)(percent * index));
                        }
                    }
                    catch (Exception e)
                    {
                        didSuccess = false;
                        OnUpdateException(e);
                    }
                    // The inner catch records any failure. The timeout restore, setLanguage(0) and
                    // resetDevice still run afterwards, and a failure among them reaches the outer
                    // catch.
                    _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
                    _fa450Sens.setLanguage(0);
                    _fa450Sens.resetDevice();

                    // The serial port is closed after the font update and is not reopened by this
                    // method.
                    if (_serialPort.IsOpen) _serialPort.Close();
                }
            }
            catch (Exception e)
            {
                didSuccess = false;
                OnUpdateException(e);
            }
            OnUpdateResult(didSuccess);
        }

        /// <summary>
        /// Only the first 16 bytes are parsed, yet the file must still be longer than 428 bytes or
        /// InvalidFlashFileException is thrown.
        /// </summary>
        public FontHeader getFontHdr(string filePath)
        {
            FontHeader fHead;
            byte[] dat;

            fHead = new FontHeader();
            dat = new byte[PAGESIZE];
            using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (stream.Length > 428)
                {
                    stream.Read(dat, 0, 428);
                }
                else
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
                }
            }

            // Four 32-bit values at offsets 0, 4, 8 and 12, read in host byte order.
            fHead.Length = System.BitConverter.ToUInt32(dat, 0);
            fHead.Crc   = System.BitConverter.ToUInt32(dat, 4);
            fHead.Signature     = System.BitConverter.ToUInt32(dat, 8);
            fHead.Version      = System.BitConverter.ToUInt32(dat, 12);;

            return fHead;
        }
    }

    /// <summary>
    /// FA500 update support, use ethernet interface
    /// </summary>
    public class FA500UpdateEthernet : FA500Update
    {
        #region private members

        /// <summary>
        /// The external flash is erased in 64 KB blocks. SECTSIZE is not referenced by the code
        /// shown.
        /// </summary>
        private const int BLOCKSIZE = 65536; // block size with 64KByte
        private const int SECTSIZE = 4096; // sector size with 4KByte

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sens">FA450_ModBus Object to build communication to device</param>
        public FA500UpdateEthernet(FA450_ModBus sens) : base(sens) { }

        /// <summary>
        /// Start of sensor update
        /// </summary>
        /// <param name="filePath">Filename with path information</param>
        public override void UpdateSensor(string filePath)
        {
            bool didSuccess = true;
            int index = 0;
            byte[] sigValue;
            int blCnt = 0;
            int j;
            ushort[] txData = new ushort[120];
            uint fIndex = 0;
            double percent;

            try
            {
                // The signature is read from the running application before the file is opened, so
                // a device that does not answer fails before anything is erased.
                sigValue = System.BitConverter.GetBytes(_fa450Sens.GetCodeSigApp());
                using (System.IO.FileStream stream = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // The file transfer covers the first 50 percent of progress, and the restart
                    // polling covers the rest.
                    percent = ((1.0 / stream.Length) * 50.0);
                    long nd = stream.Length / 240;
                    if ((stream.Length % 240) > 0) nd++;
                    byte[] data = new byte[nd * 240];
                    stream.Read(data, 0, (int)stream.Length);      // read complete data 
                    int pos2UpDate = 320;     // Version string offset
                    j = 0;
                    // File bytes 320..323 must match the 4 signature bytes. On a mismatch,
                    // InvalidFlashFileException is thrown and nothing has been erased yet.
                    while (j < 4)
                    {
                        if (sigValue[j] != data[pos2UpDate])
                        {
                            throw new InvalidFlashFileException("Chosen file does not fit to device...");
                        }
                        j++;
                        pos2UpDate++;
                    }

                    // The block count rounds up. For example, a 100000-byte file needs 2 blocks,
                    // erased at 0 and 65536.
                    blCnt = (int)(stream.Length / BLOCKSIZE);
                    if (stream.Length % BLOCKSIZE != 0) blCnt++;

                    if (blCnt > 0)
                    {
                        for (uint k = 0; k < blCnt; k++)
                        {
                            fIndex = k * BLOCKSIZE;
                            _fa450Sens.EraseExtFlash(fIndex, 1);
                        }
                        fIndex += BLOCKSIZE;
                    }
                    fIndex = 0;
                    // Writes 240-byte chunks from address 0 of the external flash. Unlike
                    // UpdateFont, the address is passed to WriteExtFlash and is not placed inside
                    // the frame.
                    while (index < nd * 240)
                    {
                        // txData holds exactly the 120 registers of one chunk, starting at word 0.
                        MemCopyBytesToMB(ref txData, 0, ref data, index, 240);
                        _fa450Sens.WriteExtFlash(fIndex, txData);     // write 120 byte datasize
                        index += 240;
                        fIndex += 240;
                        OnUpdateDataBytePos(index);
                        OnUpdateProgress((int)(percent * index));
                    }
                    /* brings the board back in normal operating mode */
                    /* Write Update Mode */
                    _fa450Sens.setFactoryMode();

                    try
                    {
                        // A reset that throws is ignored, and the finally block always runs the
                        // restart polling.
                        resetDeviceToBoot();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Whether the reset is answered or not, the device is assumed to be
                        // restarting. The code waits up to 30 one-second polls for GetStatusConn
                        // to become non-zero, then up to 20 s for it to return to 0.
                        DateTime d = DateTime.Now;
                        const int countOs = 30;
                        double wLoop;
                        int prog;

                        // Polling starts from the progress reached by the file transfer, which is
                        // about 50 once every chunk is sent.
                        prog = (int)(percent * index);
                        // Each one-second poll adds 50 / 30, about 1.67 percent. For example, 30
                        // polls add 50.
                        wLoop = (1.0 / countOs) * 50.0;
                        uint count = 0;

                        for (; _fa450Sens.GetStatusConn() == 0 && count < countOs;)
                        {
                            System.Threading.Thread.Sleep(1000);
                            count++;
                            OnUpdateProgress((int)(prog + (wLoop * count)));
                        }

                        d = DateTime.Now;
                        // count continues from the first loop, so both loops together run at most
                        // 50 one-second polls.
                        for (; _fa450Sens.GetStatusConn() != 0 && count < 50;)
                        {
                            // If the status has not returned to 0 within 20 s of the device first
                            // reporting non-zero, the update is marked failed. No exception is
                            // raised in this case.
                            if ((DateTime.Now - d).TotalSeconds > 20)
                            {
                                didSuccess = false;
                                break;
                            }
                            System.Threading.Thread.Sleep(1000);
                            count++;
                            OnUpdateProgress((int)(prog + (wLoop * count)));
                        }
                        // Progress is set to 100 once polling ends, whether or not the 20 s
                        // deadline was hit.
                        OnUpdateProgress(100);
                    }
                }

            }
            catch (Exception e)
            {
                didSuccess = false;
                OnUpdateException(e);
            }
            // Raised once, with false if an exception was caught or the restart deadline was
            // missed.
            OnUpdateResult(didSuccess);
        }
    }

}
