using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FA450_ModBusLib;
using FA450Sim;
using NModbus;
using Xunit;

namespace FA450.Tests
{
    /// <summary>
    /// Register access with guards around it: the factory reset and the restart that get no answer,
    /// and the semaphore of FA450_Modbus_Secured.
    /// </summary>
    public class GuardedAccessTests
    {
        [Theory]
        [InlineData(false, 0x08, 0x40)]
        [InlineData(true, 0xFB, 0xC6)]
        public async Task Resets_SwallowTheMissingAnswerAndRestoreTheTimeout(bool restart, byte high, byte low)
        {
            var device = new Device { Log = TextWriter.Null };
            device.SetU32(0, 0x71482155);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            byte[] unanswered = null;
            // Answers the first request (the read of register 0) and not the next.
            Task peer = Task.Factory.StartNew(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                byte[] request = ReadRequest(stream);
                // The first 7 bytes are the Modbus TCP header; the device gets only the PDU.
                byte[] answer = device.Process(request.Skip(7).ToArray());
                byte[] header = request.Take(7).ToArray();
                // The length field counts the unit byte plus the PDU; only its low byte is set, so
                // answers must stay under 255 bytes.
                header[5] = (byte)(answer.Length + 1);
                stream.Write(header.Concat(answer).ToArray());
                unanswered = ReadRequest(stream);
                // Blocks until the master closes the connection, so the task ends only after
                // master.Dispose.
                stream.ReadByte();
            }, TaskCreationOptions.LongRunning);
            using var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            IModbusMaster master = new ModbusFactory().CreateMaster(tcp);
            // An unusual timeout, so the final check shows the reset put back this value.
            master.Transport.ReadTimeout = 1234;

            var sensor = new FA450_ModBus(master);
            if (restart) sensor.resetDevice();
            else sensor.ResetToFactorySettings();

            Assert.Equal(1234, master.Transport.ReadTimeout);
            master.Dispose();
            await peer.WaitAsync(TimeSpan.FromSeconds(5));
            listener.Stop();
            // Function 16 at the reset register (2112 or the restart's), two registers, the code
            // signature as key.
            Assert.Equal(new byte[] { 16, high, low, 0, 2, 4, 0x71, 0x48, 0x21, 0x55 }, unanswered.Skip(7));
        }

        [Fact]
        public async Task Secured_ReadsAndWritesOnlyUnderTheSemaphore()
        {
            using var sim = new Sim();
            using var semaphore = new Semaphore(1, 1);
            var sensor = new FA450_Modbus_Secured(sim.TcpMaster(), semaphore);
            Assert.Equal("12345678", sensor.getSerial());
            sensor.setU32(2032, 42);
            Assert.Equal(42u, sim.Device.GetU32(2032));

            semaphore.WaitOne();
            Task<uint> read = Task.Run(() => sensor.getU32(2032));
            Task write = Task.Run(() => sensor.setU32(2034, 7));
            Task pause = Task.Delay(300);
            // While the test holds the semaphore, neither call may finish within 300 ms.
            Assert.Same(pause, await Task.WhenAny(read, write, pause));
            Assert.Equal(0u, sim.Device.GetU32(2034));
            semaphore.Release();
            Assert.Equal(42u, await read);
            await write;
            Assert.Equal(7u, sim.Device.GetU32(2034));

            // 65535 plus two registers runs past the last address, so the read fails; the
            // semaphore must still be released.
            Assert.ThrowsAny<Exception>(() => sensor.ReadHoldingRegisters(65535, 2));
            Assert.True(semaphore.WaitOne(0));
        }

        private static byte[] ReadRequest(NetworkStream stream)
        {
            var header = new byte[7];
            stream.ReadExactly(header);
            // The length field includes the unit byte, which was already read with the header.
            var pdu = new byte[(header[4] << 8 | header[5]) - 1];
            stream.ReadExactly(pdu);
            return header.Concat(pdu).ToArray();
        }
    }
}
