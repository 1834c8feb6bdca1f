/*
 * Reads tax rates, the unique number, the clock and the totalizers from the printer, in that
 * order, and merges their results into one report. Each read is its own operation object, and the
 * values are taken from their reports by key.
 */
using Receipt.ElzabdrModule;
using System;
using System.Xml.Linq;

namespace Receipt
{
    class ReadDataForVOperation : IOperationOnPrinter
    {
        private IOperationOnPrinter readTaxRates;
        private IOperationOnPrinter readUniqueNumber;
        private IOperationOnPrinter readTime;
        private IOperationOnPrinter readTotalizers;
        public Report report { get; private set; }

        public ReadDataForVOperation() : base()
        {
            readTaxRates = new ReadTaxRate();
            readUniqueNumber = new ReadUniqueNumber();
            readTime = new ReadTime();
            readTotalizers = new ReadTotalizers();
        }

        public void SendToPrinter()
        {
            try
            {
                readTaxRates.SendToPrinter();
                readUniqueNumber.SendToPrinter();
                readTime.SendToPrinter();
                readTotalizers.SendToPrinter();
                // This is reached only after all four reads succeed. Each key here must match the
                // key that the sub-operation stores in its own report, or the lookup finds
                // nothing.
                report = new Report(0, "", false, new[]{
                    Tuple.Create("type", "read_data_for_v_operation"),
                    Tuple.Create("tax_rates", readTaxRates.GetReport().getValueFromOtherData("tax_rates")),
                    Tuple.Create("unique_number", readUniqueNumber.GetReport().getValueFromOtherData("unique_number")),
                    Tuple.Create("date_time", readTime.GetReport().getValueFromOtherData("date_time")),
                    Tuple.Create("totalizers", readTotalizers.GetReport().getValueFromOtherData("totalizers"))
                });
            }
            catch (ElzabdrException e)
            {
                // If any read fails, the later reads are skipped. The report keeps the error
                // number and message, and the third argument is true only for error 112. The
                // exception is rethrown, so the caller still sees the failure.
                report = new Report(e.errorNumber, e.Message,e.errorNumber == 112, new[] { Tuple.Create("type", "other_operations")});
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            // This operation has no input-file line and no XML answer. Its result is available
            // only through GetReport.
            return null;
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
