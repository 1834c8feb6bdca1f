/*
 * Holds one pharmacy receipt line with its prescription data, prints it through
 * Elzabdr.PharmacyReceiptItem and writes an A+/A- input-file line. The medicine valuation
 * documents also read its name, quantity, precision, unit, tax rate, prescription number and value
 * after refund.
 */
using System;
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements {
    class PharmacyReceiptItem : IReceiptElement {

        public string name { get; private set; }
        public int price { get; private set; }
        public int quantity { get; private set; }
        public bool isCorrection { get; private set; }
        public int taxRate { get; private set; }
        public int additionalTextType { get; set; }
        public int precision { get; private set; }
        public string unit { get; private set; }
        public string prescriptionKind { get; private set; }      /* 1 znak kind = r lub n */
        public string prescriptionNumber { get; private set; }    /* Dl 48 Nr recepty do wydruku na paragonie */
        public int itemValueAfterRefound { get; private set; }    /* Wartosc pozycji z uwzglednieniem refundacji - do wyliczenia kwoty platnosci gotowka */
        public string itemValueReduction { get; private set; }    /* Procent redukcji (12 znaków) */

        public string GetReceiptInputFileLine() {
            // The prescription fields and the value after refund are left out. For example, a sale
            // with name X, tax rate 1, quantity 2, price 150, unit szt and precision 0 gives
            // "A+\tX\t1\t2\t150\tszt\t0".
            return ((this.isCorrection ? "A-\t" : "A+\t") + this.name + "\t" + this.taxRate.ToString() + "\t" + this.quantity.ToString() +
                        "\t" + this.price.ToString() + "\t" + this.unit + "\t" + this.precision.ToString());
        }

        public PharmacyReceiptItem(string name, int price, int quantity, bool isCorrection,
            int taxRate, int precision, string unit, string prescriptionKind, string prescriptionNumber,
            int itemValueAfterRefound, string itemValueReduction)
        {
            this.name = name;
            this.price = price;
            this.quantity = quantity;
            this.isCorrection = isCorrection;
            this.taxRate = taxRate;
            this.precision = precision;
            this.unit = unit;
            this.prescriptionKind = prescriptionKind;
            this.prescriptionNumber = prescriptionNumber;
            this.itemValueAfterRefound = itemValueAfterRefound;
            this.itemValueReduction = itemValueReduction;
        }
	
        public void SendToPrinter() {
            // The flag is inverted, giving 1 for a sale and 0 for a correction. Name and unit are
            // converted with SalesDocument.ToCurrentCodePage, while the prescription fields go as
            // stored.
            Elzabdr.PharmacyReceiptItem
                (Convert.ToInt32(!this.isCorrection), SalesDocument.ToCurrentCodePage(name), this.taxRate, this.quantity,
                this.precision, SalesDocument.ToCurrentCodePage(unit), this.price, 
                prescriptionKind, prescriptionNumber, itemValueAfterRefound, itemValueReduction);
        }
    }
}
