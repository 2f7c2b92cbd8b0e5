// Stand-in for the NModbus package (not served here): what RTU and TCP transports share.
using System;

namespace NModbus
{
    /// <summary>
    /// Carries protocol data units to a slave and brings back its answers.
    /// </summary>
    internal abstract class ModbusTransport : IModbusTransport
    {
        private bool _disposed;

        /// <summary>Milliseconds to wait for an answer (-1 waits forever).</summary>
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>Milliseconds a request may take to send (-1 waits forever).</summary>
        public int WriteTimeout { get; set; } = 1000;

        /// <summary>How many more times a request is sent after a timeout or a malformed answer.</summary>
        public int Retries { get; set; }

        /// <summary>
        /// Sends <paramref name="pdu"/> to <paramref name="slaveAddress"/> and returns the answer's
        /// protocol data unit (function code first), checked for framing but not for content.
        /// </summary>
        public abstract byte[] SendReceive(byte slaveAddress, byte[] pdu);

        /// <summary>
        /// Sends a message built by the caller and returns the answer's protocol data unit.
        /// </summary>
        public abstract byte[] SendReceiveCustom(IModbusMessage request);

        /// <summary>Releases the link under the transport.</summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                DisposeLink();
            }
        }

        /// <summary>Releases the link under the transport; called once.</summary>
        protected abstract void DisposeLink();

        /// <summary>Throws if the transport has been disposed.</summary>
        protected void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
