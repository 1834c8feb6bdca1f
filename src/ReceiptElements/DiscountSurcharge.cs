/*
 * Holds a discount or surcharge given as an amount or as a percentage. It is sent to the printer
 * as a 1/0 discount flag plus the amount, and it contributes no input-file line.
 */
using System;
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class DiscountSurcharge : IReceiptElement
    {
        public bool isDiscount { get; private set; }            /* true jeżeli upust, false jeżeli narzut */
        public bool isPercentage { get; private set; }          /* true jeżeli procentowo, false jeżeli kwotowo */
        public int amount { get; private set; }                 /* kwota upustu lub narzutu w groszach lub procent x0,01% */
        public bool toSubtotal { get; private set; }            /* true jeżeli do subtotal */

        /// <summary>
        /// Both optional flags default to false, so the two-argument form gives an amount-based
        /// entry.
        /// </summary>
        public DiscountSurcharge(bool isDiscount, int amount, bool isPercentage = false, bool toSubtotal = false) {
            this.isDiscount = isDiscount;
            this.amount = amount;
            this.toSubtotal = toSubtotal;
            this.isPercentage = isPercentage;
        }

        public string GetReceiptInputFileLine() {
            return "";
        }

        public void SendToPrinter() {
            if (this.toSubtotal == true)
            {
                if (this.isPercentage == true)
                {
                }
                else
                {
                }
            }

            else
            {
                if (this.isPercentage == true)
                {
                    // isDiscount becomes 1 for a discount and 0 for a surcharge. The percent call
                    // is used when isPercentage is set, the amount call otherwise.
                    Elzabdr.PercentDiscountOrSurcharge(Convert.ToInt32(this.isDiscount), this.amount);
                }
                else
                {
                    Elzabdr.DiscountOrSurcharge(Convert.ToInt32(this.isDiscount), this.amount);
                }
            }
        }
    }
}
