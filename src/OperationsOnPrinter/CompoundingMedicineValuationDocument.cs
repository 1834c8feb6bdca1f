/*
 * Describes one compounded pharmacy preparation made of MedicineComponent ingredients and sends
 * its valuation to the printer. It goes either as a standalone document or as one entry of a
 * prescription valuation that spans several documents. Its value is not passed in; it is the sum
 * of the component values, recomputed whenever getValue or SendToPrinter needs it.
 * setIsPartOfPrescription selects prescription mode, setIsFirst marks the document that opens the
 * prescription and setSummary the one that closes it. These flags and all addComponent calls must
 * be in place before SendToPrinter. Errors from Elzabdr are stored in report and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class CompoundingMedicineValuationDocument : IValuation, IOperationOnPrinter  // wycena preparatów aptecznych 
    {
        private string name;
        private int quantity;
        private int decimalPoint;
        private string unit;
        private int taxRateNumber;
        private int payment;
        private int value;
        private string prescription;
        private string accepted;
        private string prepared;
        private string released;
        private string formAndDose;
        private string packageContent;
        private string line1;
        private string line2;
        private string line3;

        /// <summary>
        /// Totals printed when this document closes a prescription valuation; they are set only
        /// through setSummary.
        /// </summary>
        private int summaryPayment;
        private int summaryValue;

        public bool isPartOfPrescription;
        public bool isFirst;
        /// <summary>
        /// Marks the document that ends the prescription valuation. It is private, so only
        /// setSummary can set it.
        /// </summary>
        private bool isLast;

        /// <summary>
        /// Ingredients kept in the order they are added. SendToPrinter sends them in this order,
        /// and their values make up the document value.
        /// </summary>
        List<MedicineComponent> components;

        public Report report { get; private set; }

        /// <summary>
        /// Makes this document the last prescription entry, so SendToPrinter then closes the
        /// prescription with these totals and prints.
        /// </summary>
        public void setSummary(int payment, int value) {
            this.summaryPayment = payment;
            this.summaryValue = value;
            this.isLast = true;
        }

        public void setIsFirst()
        {
            this.isFirst = true;
        }

        public void setIsPartOfPrescription() {
            this.isPartOfPrescription = true;
        }

        /// <summary>
        /// Refreshes the cached value field from the components on each call, so it reflects
        /// components added after construction. For components worth 120 and 380 it returns 500;
        /// with no components it returns 0.
        /// </summary>
        public int getValue() {
            this.value = getValueFromComponents();
            return this.value;
        }

        public int getPayment() {
            return this.payment;
        }
        
        public CompoundingMedicineValuationDocument(string name, string formAndDose, string packageContent, int quantity,
			int decimalPoint, string unit, string accepted, string prepared, string released,
			string prescription, int taxRateNumber, int payment,
            string line1 = "", string line2 = "", string line3 = "")
        {
            this.name = name;
            this.quantity = quantity;
            this.decimalPoint = decimalPoint;
            this.unit = unit;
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
            this.components = new List<MedicineComponent>();
            this.isPartOfPrescription = false;
            this.isFirst = false;
            this.isLast = false;
        }

        /// <summary>
        /// Takes name, quantity, precision, unit, tax rate and prescription number from the receipt
        /// item, and uses the item's value after refund as the payment.
        /// </summary>
        public CompoundingMedicineValuationDocument(Receipt.ReceiptElements.PharmacyReceiptItem item, string formAndDose,
            string packageContent, string accepted, string prepared, string released,
            string line1 = "", string line2 = "", string line3 = "")
        {
            name = item.name;
            quantity = item.quantity;
            decimalPoint = item.precision;
            unit = item.unit;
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
            this.components = new List<MedicineComponent>();
            this.isPartOfPrescription = false;
            this.isFirst = false;
            this.isLast = false;
        }

        int getValueFromComponents() {
            int sum = 0;
            foreach (MedicineComponent component in components) {
                sum += component.value;
            }
            return sum;
        }

        public void addComponent(MedicineComponent component) {
            this.components.Add(component);
        }

        public void SendToPrinter()
        {
            // In prescription mode one PrescriptionValuationBegin/End pair spans several
            // documents, so each document adds only its own entry between them.
            if (this.isPartOfPrescription==true)
            {
                try
                {
                    // Only the first document opens the prescription, using its accepted,
                    // prepared, released and prescription texts. A document flagged both first and
                    // last opens and closes it alone.
                    if (this.isFirst == true) {
                        Elzabdr.PrescriptionValuationBegin(SalesDocument.ToCurrentCodePage(this.accepted),
                            SalesDocument.ToCurrentCodePage(this.prepared), SalesDocument.ToCurrentCodePage(this.released),
                            SalesDocument.ToCurrentCodePage(this.prescription));
                    }

                    Elzabdr.AddCompoundingMedicineValuationBegin(SalesDocument.ToCurrentCodePage(this.name),
                        SalesDocument.ToCurrentCodePage(this.formAndDose), SalesDocument.ToCurrentCodePage(this.packageContent),
                        this.quantity, this.decimalPoint, SalesDocument.ToCurrentCodePage(this.unit));

                    foreach (MedicineComponent component in components) {
                        Elzabdr.AddMedicineComponent(SalesDocument.ToCurrentCodePage(component.name), component.quantity, component.decimalPoint, SalesDocument.ToCurrentCodePage(component.unit), component.value);
                    }

                    // The value sent is recomputed from the components rather than read from the
                    // cached field, so getValue need not be called first.
                    Elzabdr.AddCompoundingMedicineValuationEnd(this.getValueFromComponents(), this.taxRateNumber, this.payment);

                    // Only the last document closes the prescription and prints. A success report
                    // is set only here, so earlier entries leave report unchanged unless an error
                    // occurs.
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
            else
            {
                try {

                    // In standalone mode all descriptive texts go in the opening call, and the
                    // three footer lines go in the closing call.
                    Elzabdr.CompoundingMedicineValuationBegin(SalesDocument.ToCurrentCodePage(name),
                    SalesDocument.ToCurrentCodePage(formAndDose), SalesDocument.ToCurrentCodePage(packageContent), quantity,
                    decimalPoint, SalesDocument.ToCurrentCodePage(unit), SalesDocument.ToCurrentCodePage(accepted), SalesDocument.ToCurrentCodePage(prepared),
                    SalesDocument.ToCurrentCodePage(released), SalesDocument.ToCurrentCodePage(prescription));

                    foreach (MedicineComponent component in components) {
                        Elzabdr.AddMedicineComponent(SalesDocument.ToCurrentCodePage(component.name), component.quantity, component.decimalPoint, SalesDocument.ToCurrentCodePage(component.unit), component.value);
                    }

                    Elzabdr.CompoundingMedicineValuationEnd(this.getValueFromComponents(), this.taxRateNumber, this.payment,
                        SalesDocument.ToCurrentCodePage(this.line1), SalesDocument.ToCurrentCodePage(this.line2), SalesDocument.ToCurrentCodePage(this.line3));
                    Elzabdr.PrintControl(0);
                   
                    report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                }
                catch (ElzabdrException e)
                {
                    // The third Report argument is true only for error number 112. The exception
                    // is rethrown so the caller also sees the failure.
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
