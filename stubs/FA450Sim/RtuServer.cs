// Stand-in for the FA5xx sensor (a device these machines lack), used by the tests and for trying
// the program: serves the register memory over Modbus RTU on a pseudo-terminal or a serial port.
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FA450Sim
{
    /// <summary>
    /// A Modbus RTU slave answering every slave address from one <see cref="Device"/>, on a
    /// pseudo-terminal it opens itself (<see cref="OpenPty"/>) or on a serial port
    /// (<see cref="OpenSerial"/>), until disposed.
    /// </summary>
    public sealed class RtuServer : IDisposable
    {
        private const int MaxFrame = 256;
        private const int SilenceMs = 50;

        private readonly Device _device;
        private readonly int _masterFd = -1;
        private readonly byte[]? _termios;
        private readonly SerialPort? _serialPort;
        private readonly Thread _thread;
        private readonly byte[] _frame = new byte[MaxFrame + 16];
        private readonly Native.PollFd[] _poll = new Native.PollFd[1];
        private int _frameLength;
        private volatile bool _stopping;
        private bool _disposed;

        private RtuServer(Device device, string portName, int masterFd, byte[]? termios, SerialPort? serialPort)
        {
            _device = device;
            PortName = portName;
            _masterFd = masterFd;
            _termios = termios;
            _serialPort = serialPort;
            _thread = new Thread(Serve) { IsBackground = true, Name = "FA450Sim RTU " + portName };
            _thread.Start();
        }

        /// <summary>The path or name a Modbus master opens to talk to this slave, e.g. <c>/dev/pts/5</c>.</summary>
        public string PortName { get; }

        /// <summary>
        /// Opens a pseudo-terminal in raw mode and serves <paramref name="device"/> on its master side;
        /// a master program opens <see cref="PortName"/> (the slave side) and may close and reopen it at will.
        /// </summary>
        public static RtuServer OpenPty(Device device)
        {
            int fd = Native.posix_openpt(Native.O_RDWR | Native.O_NOCTTY);
            if (fd < 0)
            {
                throw new IOException($"posix_openpt failed (errno {Marshal.GetLastPInvokeError()}).");
            }
            try
            {
                Check(Native.grantpt(fd), "grantpt");
                Check(Native.unlockpt(fd), "unlockpt");
                var name = new byte[256];
                int error = Native.ptsname_r(fd, name, (nuint)name.Length);
                if (error != 0)
                {
                    throw new IOException($"ptsname_r failed (errno {error}).");
                }
                var termios = new byte[64];
                Check(Native.tcgetattr(fd, termios), "tcgetattr");
                Native.cfmakeraw(termios);
                Check(Native.tcsetattr(fd, Native.TCSANOW, termios), "tcsetattr");
                int flags = Native.fcntl(fd, Native.F_GETFL, 0);
                Check(flags, "fcntl");
                Check(Native.fcntl(fd, Native.F_SETFL, flags | Native.O_NONBLOCK), "fcntl");
                string path = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
                return new RtuServer(device, path, fd, termios, null);
            }
            catch
            {
                Native.close(fd);
                throw;
            }
        }

        /// <summary>Opens the serial port <paramref name="portName"/> at <paramref name="baudRate"/>, 8E1, and serves <paramref name="device"/> on it.</summary>
        public static RtuServer OpenSerial(Device device, string portName, int baudRate = 19200)
        {
            var port = new SerialPort(portName, baudRate, Parity.Even, 8, StopBits.One) { ReadTimeout = 10, WriteTimeout = 1000 };
            port.Open();
            return new RtuServer(device, portName, -1, null, port);
        }

        /// <summary>The Modbus CRC-16 (polynomial 0xA001, initial 0xFFFF) of <paramref name="data"/>; sent low byte first.</summary>
        public static ushort Crc16(ReadOnlySpan<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>Stops serving and closes the pseudo-terminal or serial port.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _stopping = true;
            _thread.Join(2000);
            if (_serialPort != null)
            {
                _serialPort.Dispose();
            }
            else
            {
                Native.close(_masterFd);
            }
        }

        private void Serve()
        {
            var chunk = new byte[MaxFrame];
            long lastByte = Environment.TickCount64;
            while (!_stopping)
            {
                int count = Read(chunk);
                long now = Environment.TickCount64;
                if (count <= 0)
                {
                    if (_frameLength > 0 && now - lastByte > SilenceMs)
                    {
                        _frameLength = 0;
                    }
                    continue;
                }
                lastByte = now;
                for (int i = 0; i < count; i++)
                {
                    Take(chunk[i]);
                }
            }
        }

        private void Take(byte b)
        {
            _frame[_frameLength++] = b;
            if (_frameLength < 2)
            {
                return;
            }
            byte function = _frame[1];
            if (function == 3 || function == 16)
            {
                // Frames of functions 3 and 16 end at their length (8 bytes, or 9 plus the byte
                // count at offset 6), and frames of any other function end at the first CRC match,
                // with no wait for a silence; Modbus RTU separates frames by 3.5 character times
                // of silence, about 2 ms at 19200 baud 8E1. Here a partial frame is dropped only
                // after 50 ms without bytes.
                int expected = function == 3 ? 8 : _frameLength >= 7 ? 9 + _frame[6] : int.MaxValue;
                if (_frameLength < expected)
                {
                    return;
                }
                if (CrcMatches(_frameLength))
                {
                    Answer(_frameLength);
                }
                _frameLength = 0;
                return;
            }
            if (_frameLength >= 4 && CrcMatches(_frameLength))
            {
                Answer(_frameLength);
                _frameLength = 0;
            }
            else if (_frameLength >= MaxFrame)
            {
                _frameLength = 0;
            }
        }

        private bool CrcMatches(int length)
        {
            ushort crc = Crc16(_frame.AsSpan(0, length - 2));
            return _frame[length - 2] == (byte)crc && _frame[length - 1] == (byte)(crc >> 8);
        }

        private void Answer(int length)
        {
            byte[] pdu = _frame.AsSpan(1, length - 3).ToArray();
            byte[] answer = _device.Process(pdu);
            var response = new byte[answer.Length + 3];
            // Every slave address is echoed and answered, 0 included; under the Modbus standard a
            // slave answers only its own address and never replies to a broadcast to address 0.
            response[0] = _frame[0];
            answer.CopyTo(response, 1);
            ushort crc = Crc16(response.AsSpan(0, answer.Length + 1));
            response[^2] = (byte)crc;
            response[^1] = (byte)(crc >> 8);
            Write(response);
        }

        private int Read(byte[] buffer)
        {
            if (_serialPort != null)
            {
                try
                {
                    return _serialPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    return 0;
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException)
                {
                    Thread.Sleep(10);
                    return 0;
                }
            }
            _poll[0] = new Native.PollFd { Fd = _masterFd, Events = Native.POLLIN };
            int ready = Native.poll(_poll, 1, 10);
            if (ready <= 0)
            {
                return 0;
            }
            if ((_poll[0].Revents & Native.POLLIN) == 0)
            {
                // No process has the slave side open (POLLHUP): put its settings back as they were
                // at the start, so that the next process can open it with the same settings as the
                // last one (SerialPort.Open refuses settings that the terminal holds already), and
                // wait for one to open it.
                Native.tcsetattr(_masterFd, Native.TCSANOW, _termios!);
                Thread.Sleep(5);
                return 0;
            }
            int read = (int)Native.read(_masterFd, buffer, buffer.Length);
            if (read < 0)
            {
                // EIO when the slave side was just closed, EAGAIN when nothing is left: keep serving.
                Thread.Sleep(5);
                return 0;
            }
            return read;
        }

        private void Write(byte[] data)
        {
            if (_serialPort != null)
            {
                try
                {
                    _serialPort.Write(data, 0, data.Length);
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException || e is TimeoutException)
                {
                    Console.Error.WriteLine($"rtu {PortName}: write failed: {e.Message}");
                }
                return;
            }
            int offset = 0;
            long deadline = Environment.TickCount64 + 500;
            while (offset < data.Length && !_stopping && Environment.TickCount64 < deadline)
            {
                int written = (int)Native.write(_masterFd, data.AsSpan(offset).ToArray(), data.Length - offset);
                if (written > 0)
                {
                    offset += written;
                }
                else
                {
                    Thread.Sleep(2);
                }
            }
        }

        private static void Check(int result, string call)
        {
            if (result < 0)
            {
                throw new IOException($"{call} failed (errno {Marshal.GetLastPInvokeError()}).");
            }
        }

        /// <summary>The libc calls and Linux constants used for the pseudo-terminal.</summary>
        private static class Native
        {
            public const int O_RDWR = 0x2;
            public const int O_NOCTTY = 0x100;
            public const int O_NONBLOCK = 0x800;
            public const int F_GETFL = 3;
            public const int F_SETFL = 4;
            public const int TCSANOW = 0;
            public const short POLLIN = 0x1;

            [StructLayout(LayoutKind.Sequential)]
            public struct PollFd
            {
                public int Fd;
                public short Events;
                public short Revents;
            }

            [DllImport("libc", SetLastError = true)]
            public static extern int posix_openpt(int flags);

            [DllImport("libc", SetLastError = true)]
            public static extern int grantpt(int fd);

            [DllImport("libc", SetLastError = true)]
            public static extern int unlockpt(int fd);

            [DllImport("libc")]
            public static extern int ptsname_r(int fd, [Out] byte[] buffer, nuint length);

            [DllImport("libc", SetLastError = true)]
            public static extern int tcgetattr(int fd, [Out] byte[] termios);

            [DllImport("libc")]
            public static extern void cfmakeraw([In, Out] byte[] termios);

            [DllImport("libc", SetLastError = true)]
            public static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

            [DllImport("libc", SetLastError = true)]
            public static extern int fcntl(int fd, int command, int argument);

            [DllImport("libc", SetLastError = true)]
            public static extern int poll([In, Out] PollFd[] fds, nuint count, int timeout);

            [DllImport("libc", SetLastError = true)]
            public static extern nint read(int fd, [Out] byte[] buffer, nint count);

            [DllImport("libc", SetLastError = true)]
            public static extern nint write(int fd, byte[] buffer, nint count);

            [DllImport("libc", SetLastError = true)]
            public static extern int close(int fd);
        }
    }
}
