using System;

namespace Receipt.ElzabdrModule
{
    /// <summary>
    /// Error of the printer's driver: its error number and the driver's message for it.
    /// </summary>
    class ElzabdrException : Exception
    {
        public int errorNumber { get; private set; }

        public ElzabdrException(string message) : base(message)
        {
        }

        public ElzabdrException(int errorNumber, string message) : base(message)
        {
            this.errorNumber = errorNumber;
        }
    }
}
