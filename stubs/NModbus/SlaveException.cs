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
            : base(BuildMessage(slaveAddress, functionCode, slaveExceptionCode))
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        /// <summary>The address the exception answer came from.</summary>
        public byte SlaveAddress { get; }

        /// <summary>The function code of the request that failed (without the 0x80 bit).</summary>
        public byte FunctionCode { get; }

        /// <summary>The exception code sent by the slave (1 illegal function, 2 illegal data address, ...).</summary>
        public byte SlaveExceptionCode { get; }

        private static string BuildMessage(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
        {
            return string.Format(
                "Slave {0} answered function code {1} with exception code {2} ({3}).",
                slaveAddress,
                functionCode,
                slaveExceptionCode,
                DescribeExceptionCode(slaveExceptionCode));
        }

        private static string DescribeExceptionCode(byte code)
        {
            switch (code)
            {
                case 1:
                    return "illegal function";
                case 2:
                    return "illegal data address";
                case 3:
                    return "illegal data value";
                case 4:
                    return "slave device failure";
                case 5:
                    return "acknowledge";
                case 6:
                    return "slave device busy";
                case 8:
                    return "memory parity error";
                case 10:
                    return "gateway path unavailable";
                case 11:
                    return "gateway target device failed to respond";
                default:
                    return "unknown exception code";
            }
        }
    }
}
