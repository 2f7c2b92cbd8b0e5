/*
 * Defines an exception type that can carry a message and an inner exception, with each constructor
 * passing them unchanged to the base Exception.
 */
using System;

namespace FA450_ModBusLib
{
    public class InvalidFlashFileException : Exception
    {
        public InvalidFlashFileException()
        {
        }

        public InvalidFlashFileException(string message)
            : base(message)
        {
        }

        public InvalidFlashFileException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
