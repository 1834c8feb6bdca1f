/*
 * Adds a package to the receipt as a sale or a return, identified either by its number or by its
 * name. A null name selects the numbered form, both in SendToPrinter and in the input-file line.
 */
using System;
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    class PackageItem : IReceiptElement
    {
        public bool isSell { get; private set; }        /* true - sprzedaz, false - zwrot */
        public int number { get; private set; }         /* numer pakietu, 1-99 */
        public int quantity { get; private set; }       /* ilosc sztuk pakietu na paragonie */
        public int price { get; private set; }          /* kwota w groszach */
        public string name { get; private set; }        /* nazwa pakietu */

        public PackageItem(bool isSell, int number, int quantity, int price)
        {
            this.isSell = isSell;
            this.price = price;
            this.quantity = quantity;
            this.number = number;
            this.name = null;
        }

        public PackageItem(bool isSell, string name, int quantity, int price) {
            this.isSell = isSell;
            this.price = price;
            this.quantity = quantity;
            this.name = name;
        }

        public void SendToPrinter()
        {
            // isSell is inverted, so the printer receives 0 for a sale and 1 for a return.
            if (this.name == null)
                Elzabdr.PackageItem(Convert.ToInt32(!this.isSell), this.number, this.quantity, this.price);
            else
                Elzabdr.PackageItemWithName(Convert.ToInt32(!this.isSell),
                    SalesDocument.ToCurrentCodePage(this.name), this.quantity, this.price);
        }

        public string GetReceiptInputFileLine()
        {
            if (this.name == null) {
                // A sale starts with S and a return with Z. For example, a sale of package 3,
                // quantity 2, at 500 gives "S\t3\t2\t500".
                return ((this.isSell? "S\t" : "Z\t") + 
                    this.number.ToString() + "\t" + this.quantity.ToString() + "\t" + this.price.ToString()); 
            }

            return ((this.isSell ? "S\t" : "Z\t") +
                    this.name + "\t" + this.quantity.ToString() + "\t" + this.price.ToString()); 
        }
    }
}
