/*
 * Opens the cashier drawer whose number it holds by passing that number straight to
 * Elzabdr.OpenDrawer; it adds no input-file line.
 */
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class OpenDrawer : IReceiptElement
    {
        public int drawerNumber { get; private set; }       /* 1-4 Numer szuflady kasjerskiej. */

        public OpenDrawer(int drawerNumber) {
            this.drawerNumber = drawerNumber;
        }

        public void SendToPrinter() {
            Elzabdr.OpenDrawer(this.drawerNumber);
        }

        public string GetReceiptInputFileLine() {
            return "";
        }
    }
}
