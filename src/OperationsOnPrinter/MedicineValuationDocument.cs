/*
 * Describes a single ready-made medicine and sends its valuation to the printer, either as a
 * standalone document or as one entry in a prescription valuation spanning several documents. The
 * value is fixed at construction from price and quantity, while payment is stored as given.
 * setIsPartOfPrescription selects prescription mode, setIsFirst marks the document that opens the
 * prescription and setSummary the one that closes it, so these must be called before
 * SendToPrinter. Printer errors are stored in report and rethrown.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class MedicineValuationDocument : IValuation, IOperationOnPrinter // wycena lekarstwa
    {
        private string name;
        private int quantity;
        private int decimalPoint;
        private string unit;
        /// <summary>
        /// Unit price; value is this price times the quantity scaled by decimalPoint.
        /// </summary>
        private int price;
        private int taxRateNumber;
        private int payment;
        private int value;
        private string prescription;
        private string formAndDose;
        private string packageContent;
        private string accepted;
        private string prepared;
        private string released;
        private string line1;
        private string line2;
        private string line3;

        /// <summary>
        /// Totals passed to PrescriptionValuationEnd when this document closes a prescription; they
        /// are set only by setSummary.
        /// </summary>
        private int summaryPayment;
        private int summaryValue;
        public bool isPartOfPrescription;
        public bool isFirst;
        private bool isLast;

        public Report report { get; private set; }

        /// <summary>
        /// Makes this document the last prescription entry, so SendToPrinter then closes the
        /// prescription with these totals and prints.
        /// </summary>
        public void setSummary(int payment, int value)
        {
            this.summaryPayment = payment;
            this.summaryValue = value;
            this.isLast = true;
        }

        public void setIsFirst() {
            this.isFirst = true;
        }

        public void setIsPartOfPrescription()
        {
            this.isPartOfPrescription = true;
        }

        public int getValue()
        {
            return this.value;
        }

        public int getPayment() {
            return this.payment;
        }

        public MedicineValuationDocument(string name, string formAndDose, string packageContent, int quantity,
	        int decimalPoint, string unit, string accepted, string prepared, string released,
	        string prescription, int price, int taxRateNumber, int payment,
            string line1 = "", string line2 = "", string line3 = "")
        {
            this.name = name;
            this.quantity = quantity;
            this.decimalPoint = decimalPoint;
            this.unit = unit;
            this.price = price;
            this.taxRateNumber = taxRateNumber;
            this.payment = payment;
            this.prescription = prescription;
            this.formAndDose = formAndDose;
            this.packageContent = packageContent;
            this.accepted = accepted;
            this.prepared = prepared;
            this.released = released;
            this.line1 = line1;
            this.line2 = line2;
            this.line3 = line3;

            // quantity carries decimalPoint implied decimals, so quantity 1500 with decimalPoint 3
            // means 1.5. At price 1250 that gives 1875; at price 333 it gives 499.5, which rounds
            // away from zero to 500.
            this.value = (int)Math.Round(price * (quantity / Math.Pow(10, decimalPoint)), MidpointRounding.AwayFromZero);

            this.isFirst = false;
            this.isLast = false;
            this.isPartOfPrescription = false;
        }

        public MedicineValuationDocument(Receipt.ReceiptElements.PharmacyReceiptItem item,
            string formAndDose, string packageContent, string accepted, string prepared, string released,
            string line1 = "", string line2 = "", string line3 = "")
        {
            name = item.name;
            quantity = item.quantity;
            decimalPoint = item.precision;
            unit = item.unit;
            price = item.price;
            taxRateNumber = item.taxRate;
            payment = item.itemValueAfterRefound;
            prescription = item.prescriptionNumber;
            this.formAndDose = formAndDose;
            this.packageContent = packageContent;
            this.accepted = accepted;
            this.prepared = prepared;
            this.released = released;
            this.line1 = line1;
            this.line2 = line2;
            this.line3 = line3;

            // Uses the same derivation as the other constructor, with the item's price, quantity
            // and precision. The payment comes from the item's value after refund.
            this.value = (int)Math.Round(price * (quantity / Math.Pow(10, decimalPoint)), MidpointRounding.AwayFromZero);

            this.isFirst = false;
            this.isLast = false;
            this.isPartOfPrescription = false;
        }

        public void SendToPrinter()
        {
            // In prescription mode each document adds only its own AddMedicineValuation entry
            // between one shared begin and end pair.
            if (this.isPartOfPrescription == true)
            {
                try
                {
                    // Only the first entry opens the prescription, with its accepted, prepared,
                    // released and prescription texts. A document marked both first and last opens
                    // and closes it by itself.
                    if (this.isFirst == true) {
                        Elzabdr.PrescriptionValuationBegin(SalesDocument.ToCurrentCodePage(this.accepted),
                            SalesDocument.ToCurrentCodePage(this.prepared), SalesDocument.ToCurrentCodePage(this.released),
                            SalesDocument.ToCurrentCodePage(this.prescription));
                    }

                    // The price is sent and the computed value is not; in this class value only
                    // feeds getValue.
                    Elzabdr.AddMedicineValuation(SalesDocument.ToCurrentCodePage(this.name), SalesDocument.ToCurrentCodePage(this.formAndDose),
                        SalesDocument.ToCurrentCodePage(this.packageContent), this.quantity, this.decimalPoint, 
                        SalesDocument.ToCurrentCodePage(this.unit), this.price, this.taxRateNumber, this.payment);

                    // Only the last entry closes the prescription and prints, so only it sets a
                    // success report. Earlier entries leave report unchanged unless they fail.
                    if (this.isLast == true) {
                        Elzabdr.PrescriptionValuationEnd(this.summaryValue, this.summaryPayment,
                            SalesDocument.ToCurrentCodePage(this.line1), SalesDocument.ToCurrentCodePage(this.line2), SalesDocument.ToCurrentCodePage(this.line3));
                        Elzabdr.PrintControl(0);

                        report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                    }
                }
                catch (ElzabdrException e)
                {
                    report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                    throw e;
                }
            }
            else {
                try
                {
                    // Standalone mode sends everything, including the footer lines, in one
                    // MedicineValuation call before printing.
                    Elzabdr.MedicineValuation(SalesDocument.ToCurrentCodePage(this.name), SalesDocument.ToCurrentCodePage(this.formAndDose),
                        SalesDocument.ToCurrentCodePage(this.packageContent), this.quantity, this.decimalPoint,
                        SalesDocument.ToCurrentCodePage(this.unit), SalesDocument.ToCurrentCodePage(this.accepted),
                        SalesDocument.ToCurrentCodePage(this.prepared), SalesDocument.ToCurrentCodePage(this.released),
                        SalesDocument.ToCurrentCodePage(this.prescription), this.price, this.taxRateNumber,
                        this.payment, SalesDocument.ToCurrentCodePage(this.line1), SalesDocument.ToCurrentCodePage(this.line2), SalesDocument.ToCurrentCodePage(this.line3));
                    Elzabdr.PrintControl(0);
                    report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });

                }
                catch (ElzabdrException e)
                {
                    // The third Report argument is true only for error number 112. The exception
                    // is rethrown after it is recorded.
                    report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                    throw e;
                }
            }
        }

        public Report GetReport()
        {
            return report;
        }

        public XElement GetXmlAnswer()
        {
            return null;
        }
    }
}
