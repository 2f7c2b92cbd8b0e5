// Stand-in for the NModbus package (not served here): a slave's exception answer.
using System;

namespace NModbus
{
    /// <summary>
    /// Thrown when a slave answers a request with a Modbus exception response.
    /// </summary>
    public class SlaveException : Exception
    {
        /// <summary>
        /// Creates the exception for an exception response.
        /// </summary>
        /// <param name="slaveAddress">The address the answer came from.</param>
        /// <param name="functionCode">The function code of the request (without the 0x80 bit).</param>
        /// <param name="slaveExceptionCode">The exception code the slave sent.</param>
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base(string.Format("Slave {0} answered function code {1} with exception code {2}.",
                slaveAddress, functionCode, slaveExceptionCode))
        {
        }
    }
}
