using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using FA450_ModBusLib;
using ModbusLib;
using Xunit;

namespace FA450.Tests
{
    /// <summary>
    /// Firmware and font files: their headers, and the updaters writing them to the stand-in.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list and Dispose cover only that
        /// test's files.
        /// </summary>
        private readonly List<string> _files = new List<string>();

        public void Dispose()
        {
            foreach (string file in _files) File.Delete(file);
        }

        [Fact]
        public void Headers_ReadFromFilesAndTooSmallFilesRefused()
        {
            // The boot header is read at offset 252 for FA5xx and at 312 for FA500; the font
            // header starts at 0.
            BootHeader fa5xx = new FA5xxUpdate().getBootHdr(HeaderFile(252, 400));
            BootHeader fa500 = new FA500UpdateSerial().getBootHdr(HeaderFile(312, 500));
            foreach (BootHeader h in new[] { fa5xx, fa500 })
            {
                Assert.Equal((5000u, 0xC0FFEEu, 0x71482155u, 0x00020013u, 1730764800u), (h.Length, h.Crc, h.CodeSig, h.CodeVers, h.PackDate));
                // The texts come back without the NULs that fill the rest of their fields.
                Assert.Equal(new[] { "FA500 sensor", "Nov  5 2024", "12:00:00", "(c) the maker" }, new[] { h.ProjectName, h.CompileDate, h.CompileTime, h.CopyRight });
            }
            FontHeader font = new FA500UpdateSerial().getFontHdr(HeaderFile(0, 500));
            Assert.Equal((5000u, 0xC0FFEEu, 0x71482155u, 0x00020013u), (font.Length, font.Crc, font.Signature, font.Version));

            // 368 bytes hold the whole header at 252 (252 + 20 + 96) and are still refused; the
            // 400-byte file passes.
            Assert.Throws<InvalidFlashFileException>(() => new FA5xxUpdate().getBootHdr(HeaderFile(252, 368)));
            // Likewise 428 = 312 + 116 bytes is refused.
            Assert.Throws<InvalidFlashFileException>(() => new FA500UpdateSerial().getBootHdr(HeaderFile(312, 428)));
            Assert.Throws<InvalidFlashFileException>(() => new FA500UpdateSerial().getFontHdr(HeaderFile(0, 428)));
        }

        [Fact]
        public void FA5xxUpdate_FittingFile_SizeOnceThenEachSector()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort port);
            // The signature at 260 is the CodeSig field, 8 bytes into the header at 252.
            byte[] data = Firmware(8096, 260, 0x71482155, out string file);

            var (result, error) = Run(new FA5xxUpdate(sensor, port), u => u.UpdateSensor(file));

            Assert.True(result, error?.ToString());
            int[] sector = new[] { 0xEE52 }.Concat(Enumerable.Repeat(0xEE5C, 17)).Append(0xEE66).ToArray();
            // The whole write log is compared, so any extra, missing or reordered write fails the
            // test.
            int[] expected = new[] { 0xFBC4, 0xEE48 }.Concat(sector).Concat(sector).Append(0xFBC4).ToArray();
            Assert.Equal(expected, sim.Device.Writes.Select(w => (int)w.Address));
            Assert.Equal(32, sim.Device.GetU16(0xEE48));
            Assert.Equal(3, sim.Device.GetU16(0xEE66));
            // The last value written to 0xEE5C is bytes 8032 and 8033, the first one high.
            Assert.Equal(data[8032] << 8 | data[8033], sim.Device.GetU16(0xEE5C));

            // An updater with no handler subscribed runs the same update.
            new FA5xxUpdate(sensor, port).UpdateSensor(file);
            // The log keeps the first run's writes, so this run must add the same sequence again.
            Assert.Equal(expected.Concat(expected), sim.Device.Writes.Select(w => (int)w.Address));
        }

        [Fact]
        public void FA5xxUpdate_OtherSignature_ReportedAndNoSectorWritten()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort port);
            // SensorType gives 0x71482235 the CPU type STM32L431, and this updater refuses it.
            Firmware(8096, 260, 0x71482235, out string file);

            var (result, error) = Run(new FA5xxUpdate(sensor, port), u => u.UpdateSensor(file));

            Assert.False(result);
            Assert.IsType<InvalidFlashFileException>(error);
            // Only the flash registers are checked; writes elsewhere may come before the refusal.
            Assert.DoesNotContain(sim.Device.Writes, w => w.Address >= 0xEE48 && w.Address <= 0xEE66);
        }

        [Fact]
        public void FA500UpdateSerial_UpdateSensor_BootLoaderAt115200ThenPortRestored()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort port);
            // Set here so the final check shows the update leaves the word order as it found it.
            sensor.WordOrder = eMbWordOrder.CDAB;
            // The signature at 320 is CodeSig, 8 bytes into the header at 312.
            Firmware(3048, 320, 0x71482155, out string file);

            var (result, error) = Run(new FA500UpdateSerial(sensor, port), u => u.UpdateSensor(file));

            Assert.True(result, error?.ToString());
            int[] page = new[] { 0xEE52 }.Concat(Enumerable.Repeat(0xEE5C, 9)).Append(0xEE66).ToArray();
            int[] expected = new[] { 0xFBC0, 0xFBC4, 0xEE48 }.Concat(page).Concat(page).Append(0xFBC4).ToArray();
            Assert.Equal(expected, sim.Device.Writes.Select(w => (int)w.Address));
            Assert.Equal(new ushort[] { 8192, 2 }, sim.Device.GetRegisters(0xEE48, 2));
            Assert.Equal(5, sim.Device.GetU16(0xEE66));
            Assert.True(port.IsOpen);
            // Whatever rate the update switched to, the port is left open at 19200 baud.
            Assert.Equal(19200, port.BaudRate);
            Assert.Equal(eMbWordOrder.CDAB, sensor.WordOrder);
        }

        [Fact]
        public void FA500UpdateSerial_UpdateFont_ErasesAndWritesFromTheLanguageLocation()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.RtuSensor(out SerialPort port);
            // 0x12345678 is an unknown sensor type, yet the font update succeeds; the signature
            // sits at offset 8 of the font header.
            byte[] data = Firmware(1000, 8, 0x12345678, out string file);

            var (result, error) = Run(new FA500UpdateSerial(sensor, port), u => u.UpdateFont(file));

            Assert.True(result, error?.ToString());
            int[] expected = new[] { 0xFBC0, 0xF486 }.Concat(Enumerable.Repeat(0xF48A, 5)).Concat(new[] { 2064, 0xFBC6 }).ToArray();
            Assert.Equal(expected, sim.Device.Writes.Select(w => (int)w.Address));
            Assert.Equal((0x08060000u, 1u), (sim.Device.GetU32(0xF486), sim.Device.GetU32(0xF488)));
            // The last block starts at byte 960 of the 1000, so its address is the base 0x08060000
            // plus 960.
            Assert.Equal(0x08060000u + 960, sim.Device.GetU32(0xF48A));
            Assert.Equal(data[960] << 8 | data[961], sim.Device.GetU16(0xF48C));
            // Unlike UpdateSensor, the font update leaves the port closed.
            Assert.False(port.IsOpen);
        }

        [Fact]
        public void FA500UpdateEthernet_ErasesBlocksAndWritesTheExternalFlash()
        {
            using var sim = new Sim();
            FA450_ModBus sensor = sim.TcpSensor();
            // The device reports the file's signature at register 16, one that SensorType.IsEvrato
            // accepts.
            sim.Device.SetU32(16, 0x71482190);
            byte[] data = Firmware(1000, 320, 0x71482190, out string file);
            var updater = new FA500UpdateEthernet(sensor);
            int progress = 0;
            // After the reset, which the stand-in answers, the sensor's CPU is gone at the first
            // poll of its connection status and back at the next.
            updater.ReportUpdateProgress += p =>
            {
                progress = p;
                // XOR with 1 flips the status at every progress report after the 0xFBC4 write, so
                // successive polls see it alternate.
                if (sim.Device.Writes.Last().Address == 0xFBC4) sim.Device.SetU32(CS_Modbus.MOD_ADR_STATUS_CONN, sim.Device.GetU32(CS_Modbus.MOD_ADR_STATUS_CONN) ^ 1);
            };

            var (result, error) = Run(updater, u => u.UpdateSensor(file));

            Assert.True(result, error?.ToString());
            Assert.Equal(100, progress);
            int[] expected = new[] { 0xF600 }.Concat(Enumerable.Repeat(0xF604, 5)).Concat(new[] { 0xFBC0, 0xFBC4 }).ToArray();
            Assert.Equal(expected, sim.Device.Writes.Select(w => (int)w.Address));
            Assert.Equal((0u, 1u), (sim.Device.GetU32(0xF600), sim.Device.GetU32(0xF602)));
            // The external flash is addressed from 0, so the last block's address is just its
            // offset 960.
            Assert.Equal(960u, sim.Device.GetU32(0xF604));
            Assert.Equal(data[960] << 8 | data[961], sim.Device.GetU16(0xF606));
        }

        /// <summary>
        /// Runs an update with handlers subscribed as the program does; returns the result and
        /// the exception reported.
        /// </summary>
        private static (bool Result, Exception Error) Run<T>(T updater, Action<T> update) where T : SensorUpdate
        {
            bool? result = null;
            Exception error = null;
            // The empty handler matches how the program subscribes; the second FA5xx run covers an
            // updater with no handlers.
            updater.ReportUpdateProgress += p => { };
            updater.ReportUpdateException += e => error = e;
            updater.ReportUpdateResult += r => result = r;
            update(updater);
            // .Value throws InvalidOperationException if the updater never reported a result.
            return (result.Value, error);
        }

        /// <summary>
        /// A file of header fields at <paramref name="at"/>: length, CRC, signature, version and
        /// date, then the NUL-terminated texts (16, 16, 16 and 48 bytes).
        /// </summary>
        private string HeaderFile(int at, int size)
        {
            var data = new byte[size];
            uint[] words = { 5000, 0xC0FFEE, 0x71482155, 0x00020013, 1730764800 };
            for (int i = 0; i < words.Length; i++) BitConverter.GetBytes(words[i]).CopyTo(data, at + 4 * i);
            int pos = at + 20;
            string[] texts = { "FA500 sensor", "Nov  5 2024", "12:00:00", "(c) the maker" };
            int[] widths = { 16, 16, 16, 48 };
            // Only texts that fit are written, so a short file gets a cut header instead of an
            // out-of-range copy.
            for (int i = 0; i < texts.Length && pos + widths[i] <= size; pos += widths[i++])
            {
                Encoding.ASCII.GetBytes(texts[i]).CopyTo(data, pos);
            }
            return Save(data);
        }

        /// <summary>
        /// A file of <paramref name="length"/> counting bytes with the signature (little-endian)
        /// at <paramref name="sigAt"/>.
        /// </summary>
        private byte[] Firmware(int length, int sigAt, uint signature, out string file)
        {
            // Because 7 is odd, any 256 consecutive bytes all differ, so a block shifted by fewer
            // than 256 bytes reads different data.
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
            BitConverter.GetBytes(signature).CopyTo(data, sigAt);
            file = Save(data);
            return data;
        }

        private string Save(byte[] data)
        {
            // A GUID in each name keeps tests running in parallel from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "fa450-" + Guid.NewGuid() + ".bin");
            _files.Add(file);
            File.WriteAllBytes(file, data);
            return file;
        }
    }
}
