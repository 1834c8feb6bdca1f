/*
 * Holds serial settings parsed from the first input line. Connect runs the base connect and then
 * Elzabdr.CommunicationInit with port, baud rate and timeout. GetReceiptInputFileLine writes these
 * three back tab-separated, in GetConnection's order, omitting debug.
 */
using Receipt.ElzabdrModule;

namespace Receipt
{
    class SerialPortConnection : Connection
    {
        private int com;
        private int baudRate;
        private int timeout;

        private SerialPortConnection() : base(false) { }

        public override void Connect()
        {
            base.Connect();
            Elzabdr.CommunicationInit(com, baudRate, timeout);
        }

        public SerialPortConnection(int com, int baudRate, int timeout,bool debug=false) : base(debug) 
        {
            this.com = com;
            this.baudRate = baudRate;
            this.timeout = timeout;
        }

        public override string GetReceiptInputFileLine()
        {
            return com.ToString()+"\t"+baudRate.ToString()+"\t"+timeout.ToString();
        }
    }
}
