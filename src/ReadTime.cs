/*
 * Reads the printer's clock and reports it as a two-digit-year date with the time in minutes. The
 * report separates date and time with a tab, and the XML answer formats the same stored value.
 */
using Receipt.ElzabdrModule;
using System;
using System.Xml.Linq;

namespace Receipt
{
    class ReadTime : IOperationOnPrinter
    {
        public DateTime time;
        public Report report { get; private set; }

        public ReadTime() : base()
        {
            // Starts as the local clock, so GetXmlAnswer returns a value even before any read.
            // After a failed read it still holds that value or the last successful one.
            time = DateTime.Now;
        }

        public void SendToPrinter()
        {
            try
            {
                time = Elzabdr.ReadClock();
                // "HH" is the 24-hour format. The report puts a tab between date and time, while
                // the XML uses a space.
                report = new Report(0, "", false, new[] { Tuple.Create("type", "read_time"), Tuple.Create("date_time", String.Format("{0:yy.MM.dd\tHH:mm}", time)) });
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
            return new XElement("date_time",String.Format("{0:yy.MM.dd HH:mm}", time));
        }
    }
}
