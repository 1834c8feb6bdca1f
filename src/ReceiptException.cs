using System;

namespace Receipt
{
    /// <summary>
    /// Error in the input file or in its parsing; the inner exception tells what failed.
    /// </summary>
    class ReceiptException : Exception
    {
        public ReceiptException(string message) : base(message)
        {
        }

        public ReceiptException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
