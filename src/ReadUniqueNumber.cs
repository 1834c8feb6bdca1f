/*
 * Reads the printer's unique number, stores it as a string, and returns it both in the report and
 * as an XML element.
 */
using Receipt.ElzabdrModule;
using System;
using System.Xml.Linq;

namespace Receipt
{
    class ReadUniqueNumber : IOperationOnPrinter
    {
        public String uniqueNumber;
        public Report report { get; private set; }

        public ReadUniqueNumber() : base()
        {
            // Stays null until a read succeeds.
            uniqueNumber = null;
        }

        public void SendToPrinter()
        {
            try
            {
                uniqueNumber = Elzabdr.ReadUniqueNumber();
                report = new Report(0, "", false, new[] { Tuple.Create("type", "read_unique_number"), Tuple.Create("unique_number", uniqueNumber) });
            }
            catch (ElzabdrException e)
            {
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
            // Returns null before a successful read, so callers must handle a missing element.
            if (uniqueNumber != null)
            {
                return new XElement("unique_numer", uniqueNumber);
            }
            else
            {
                return null;
            }
        }
    }
}
