/*
 * Records a payment form number, name, amount and change flag and passes them to
 * Elzabdr.FillPayment, converting only the name with SalesDocument.ToCurrentCodePage. It adds no
 * input-file line.
 */
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class FillPayment : IReceiptElement
    {
        public int number { get; private set; }             /* numer formy płatności (1-56) – gotówka */
        public string name { get; private set; }            /* maksymalnie 15 znaków */
        public int payment { get; private set; }            /* kwota płatności w groszach */
        public int change { get; private set; }             /* wydano resztę (0=nie, 1=wydano) */

        public FillPayment(int number, string name, int payment, int change)
        {
            this.number = number;
            this.name = name;
            this.payment = payment;
            this.change = change;

        }

        public void SendToPrinter()
        {
            // change is already an int 0 or 1, so it is passed without conversion.
            Elzabdr.FillPayment(this.number, SalesDocument.ToCurrentCodePage(this.name), this.payment, this.change);
        }

        public string GetReceiptInputFileLine()
        {
            return "";
        }
    }
}
