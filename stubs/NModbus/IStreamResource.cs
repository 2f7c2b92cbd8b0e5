// Stand-in for the NModbus package (not served here): the byte stream under an RTU master.
using System;

namespace NModbus
{
    /// <summary>
    /// A byte stream that an RTU master sends its frames over and reads the answers from.
    /// </summary>
    public interface IStreamResource : IDisposable
    {
        /// <summary>Milliseconds a read waits for data before it throws a <see cref="TimeoutException"/>.</summary>
        int ReadTimeout { get; set; }

        /// <summary>Milliseconds a write may take before it throws a <see cref="TimeoutException"/>.</summary>
        int WriteTimeout { get; set; }

        /// <summary>Drops whatever has been received and not read yet.</summary>
        void DiscardInBuffer();

        /// <summary>
        /// Reads at most <paramref name="count"/> bytes into <paramref name="buffer"/> at
        /// <paramref name="offset"/>; returns the number read, which may be fewer than asked for.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>Writes <paramref name="count"/> bytes of <paramref name="buffer"/> from <paramref name="offset"/>.</summary>
        void Write(byte[] buffer, int offset, int count);
    }
}
