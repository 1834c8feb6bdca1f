/*
 * Requests a daily report from the printer, followed by PrintControl(0), and records the result as
 * a Report. An ElzabdrException is recorded and then rethrown.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class DailyReport : IOperationOnPrinter
    {
        private bool printAlways;

        public Report report { get; private set; }

        /// <summary>
        /// printAlways is passed to the printer as 1 for true and 0 for false; the parameterless
        /// constructor leaves it false.
        /// </summary>
        public DailyReport(bool printAlways = false) {
            this.printAlways = printAlways;
        }

        public DailyReport() {
        }

        public void SendToPrinter()
        {
            try {
                Elzabdr.DailyReport(Convert.ToInt32(printAlways));
                Elzabdr.PrintControl(0);
                report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
            }
            catch(ElzabdrException e) {
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            // Gives "O\t1" when printAlways is true and "O\t0" otherwise.
            return "O\t" + Convert.ToInt32(printAlways).ToString();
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
