/*
 * Sends the purchaser's NIP to the printer after code-page conversion, while the input-file line
 * of "N\t" plus the NIP keeps the text unconverted.
 */
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class PurchaserNIP : IReceiptElement
    {
        string NIP;

        public PurchaserNIP(string NIP)
        {
            this.NIP = NIP;
        }
        
        public void SendToPrinter()
        {
            Elzabdr.ReceiptPurchaserNIP(SalesDocument.ToCurrentCodePage(this.NIP));
        }

        public string GetReceiptInputFileLine()
        {
            return "N\t" + this.NIP;
        }
    }
}
