/*
 * Sends the driver's resume-print command as a stand-alone operation and records its outcome as a
 * Report of type other_operations, which Program writes into its XML answer.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    /// <summary>
    /// Resumes printing that the printer held back, for example after its paper ran out.
    /// </summary>
    class ResumePrinting : IOperationOnPrinter
    {
        public Report report { get; private set; }

        public void SendToPrinter()
        {
            try {
                Elzabdr.PrintResume();
                report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
            }
            catch(ElzabdrException e) {
                // The failure report is stored before the rethrow, so Program still outputs it for
                // this operation.
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            return "E";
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
