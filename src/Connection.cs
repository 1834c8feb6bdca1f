/*
 * Base class for printer connections: it holds a debug flag, applies it to the printer library on
 * Connect, and ends communication on Disconnect.
 */
using Receipt.ElzabdrModule;

namespace Receipt
{
    class Connection
    {
        protected bool debug;

        protected Connection(bool debug = false)
        {
            this.debug = debug;
        }

        public virtual void Connect()
        {
            if (debug)
                Elzabdr.SetDebugMode();
            else
                Elzabdr.ClearDebugMode();
        }

        public void Disconnect()
        {
            Elzabdr.CommunicationEnd();
        }

        /// <summary>
        /// Returns an empty line here. TcpConnection overrides it to return its settings line.
        /// </summary>
        public virtual string GetReceiptInputFileLine()
        {
            return "";
        }
        
    }
}
