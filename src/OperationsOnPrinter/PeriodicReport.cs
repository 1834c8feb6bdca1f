/*
 * Requests a periodic report for a date range, fiscal or not, followed by PrintControl(0). The
 * outcome is stored as a Report, and an ElzabdrException is rethrown after being recorded.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class PeriodicReport : IOperationOnPrinter
    {
        private bool fiscal;
        private DateTime startDate;
        private DateTime stopDate;

        public Report report { get; private set; }

        public PeriodicReport(bool fiscal, DateTime startDate, DateTime stopDate)
        {
            this.fiscal = fiscal;
            this.startDate = startDate;
            this.stopDate = stopDate;
        }

        /// <summary>
        /// A nonzero fiscal means true. The first three integers become the start date's year,
        /// month and day, and the last three the stop date's. An impossible date makes the DateTime
        /// constructor throw.
        /// </summary>
        public PeriodicReport(int fiscal, int r1, int m1, int d1, int r2, int m2, int d2)
        {
            this.fiscal = Convert.ToBoolean(fiscal);
            this.startDate = new DateTime(r1, m1, d1);
            this.stopDate = new DateTime(r2, m2, d2);
        }

        public void SendToPrinter()
        {
            try
            {
                // Only the year, month and day of each date are sent; any time of day is dropped.
                Elzabdr.PeriodReport(Convert.ToInt32(fiscal), startDate.Year, startDate.Month, startDate.Day,
                    stopDate.Year, stopDate.Month, stopDate.Day);
                Elzabdr.PrintControl(0);
                report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
            }
            catch (ElzabdrException e)
            {
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112,
                    new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            // The line is tab-separated: P, fiscal as 0 or 1, then start and stop year, month and
            // day, with no zero padding.
            return ("P\t" + Convert.ToInt32(fiscal).ToString() + "\t" + startDate.Year.ToString() + "\t" +
                startDate.Month.ToString() + "\t" + startDate.Day.ToString() + "\t" + stopDate.Year.ToString() + "\t" +
                stopDate.Month.ToString() + "\t" + stopDate.Day.ToString());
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
