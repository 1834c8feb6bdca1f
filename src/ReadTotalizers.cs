/*
 * Reads the printer's totals through Elzabdr.ReadTotal and keeps the raw text. On success, that
 * text appears both as a totalizers pair in the report and as a separate totalizers element in the
 * answer.
 */
using Receipt.ElzabdrModule;
using System;
using System.Xml.Linq;

namespace Receipt
{
    /// <summary>
    /// Reads the printer's totals per tax rate since the last daily report; the XML answer stays
    /// null until that read succeeds.
    /// </summary>
    class ReadTotalizers : IOperationOnPrinter
    {
        public String totalizers;
        public Report report { get; private set; }

        public ReadTotalizers() : base()
        {
            totalizers = null;
        }

        public void SendToPrinter()
        {
            try
            {
                totalizers = Elzabdr.ReadTotal();
                report = new Report(0, "", false, new[] { Tuple.Create("type", "read_totalizers"), Tuple.Create("totalizers", totalizers) });
            }
            catch (ElzabdrException e)
            {
                // A failed read is reported with type other_operations, not read_totalizers.
                // totalizers stays null, so GetXmlAnswer adds nothing.
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            return null;
        }

        public Report GetReport()
        {
            return report;
        }

        public XElement GetXmlAnswer()
        {
            return totalizers == null ? null : new XElement("totalizers", totalizers);
        }
    }
}
