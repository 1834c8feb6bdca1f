/*
 * A connection that reaches the printer over TCP. It stores the address, port and timeout, and
 * passes them to the library after the base class applies the debug flag.
 */
using System;
using Receipt.ElzabdrModule;

namespace Receipt
{
    class TcpConnection : Connection
    {
        private String ip;
        private int tcpPort;
        private int timeout;

        /// <summary>
        /// Unused from outside the class. Every usable instance comes from the public constructor.
        /// </summary>
        private TcpConnection() : base (false)
        {
        }
        
        public override void Connect()
        {
            // The debug mode is set before communication starts, so the setting takes effect from
            // the first exchange.
            base.Connect();
            Elzabdr.CommunicationInit2(ip, tcpPort, timeout);
        }

        public TcpConnection(String ip, int tcpPort, int timeout, bool debug = false) : base(debug)
        {
            this.ip = ip;
            this.tcpPort = tcpPort;
            this.timeout = timeout;
        }

        public override string GetReceiptInputFileLine()
        {
            // Tab-separated settings line. For example, port 8000 and timeout 5 give the address
            // followed by "\t8000\t5".
            return ip + "\t" + tcpPort.ToString() + "\t" + timeout.ToString();
        }
    }
}
