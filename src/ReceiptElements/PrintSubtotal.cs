/*
 * Asks the printer to print the current subtotal; it holds no data and adds no input-file line.
 */
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class PrintSubtotal : IReceiptElement
    {
        public void SendToPrinter() {
            Elzabdr.PrintSubtotal();
        }

        public string GetReceiptInputFileLine()
        {
            return "";
        }
    }
}
