/*
 * Holds one ingredient of a compounded preparation. CompoundingMedicineValuationDocument reads
 * these public fields to send it and sums value into its own value.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class MedicineComponent : IOperationOnPrinter
    {
        public string name;
        public int quantity;
        public int decimalPoint;
        public string unit;
        public int value;

        public Report report { get; private set; }

        public MedicineComponent(string name, int quantity, int decimalPoint, string unit, int value) {
            this.name = name;
            this.quantity = quantity;
            this.decimalPoint = decimalPoint;
            this.unit = unit;
            this.value = value;
        }

        /// <summary>
        /// Sends this single ingredient on its own and marks success. An ElzabdrException is not
        /// caught here, so report stays unset when the call fails.
        /// </summary>
        public void SendToPrinter()
        {
            Elzabdr.AddMedicineComponent(SalesDocument.ToCurrentCodePage(this.name), this.quantity, this.decimalPoint, SalesDocument.ToCurrentCodePage(this.unit), this.value);
            report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
        }

        public Report GetReport() {
            return report;
        }

        public XElement GetXmlAnswer()
        {
            return null;
        }
    }
}
