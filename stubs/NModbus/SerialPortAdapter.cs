// Stand-in for the NModbus.Serial package (not served here): a serial port as a stream resource.
using System;
using System.IO.Ports;

namespace NModbus.Serial
{
    /// <summary>
    /// Lets an RTU master use a <see cref="SerialPort"/>. Every call goes to the port as it is at
    /// that moment, so the port may be opened, closed and reconfigured while the master lives.
    /// </summary>
    public class SerialPortAdapter : IStreamResource
    {
        private readonly SerialPort _serialPort;

        /// <summary>
        /// Wraps a serial port, open or not yet open.
        /// </summary>
        /// <param name="serialPort">The port; disposing the adapter disposes it.</param>
        public SerialPortAdapter(SerialPort serialPort)
        {
            _serialPort = serialPort;
        }

        /// <summary>The port's read timeout in milliseconds.</summary>
        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set { _serialPort.ReadTimeout = value; }
        }

        /// <summary>The port's write timeout in milliseconds.</summary>
        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set { _serialPort.WriteTimeout = value; }
        }

        /// <summary>Drops the bytes waiting in the port's receive buffer.</summary>
        public void DiscardInBuffer()
        {
            _serialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Reads what has arrived, at least one byte; throws a <see cref="TimeoutException"/> when
        /// nothing arrives within <see cref="ReadTimeout"/>.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return _serialPort.Read(buffer, offset, count);
        }

        /// <summary>Writes the bytes to the port.</summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            _serialPort.Write(buffer, offset, count);
        }

        /// <summary>Closes and disposes the port.</summary>
        public void Dispose()
        {
            _serialPort.Dispose();
        }
    }
}
