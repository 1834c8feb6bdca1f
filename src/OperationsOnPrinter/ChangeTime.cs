/*
 * Sets the printer clock to a stored hour and minute and records the outcome as a Report. An
 * ElzabdrException is recorded first and then rethrown.
 */
using System;
using System.Xml.Linq;
using Receipt.ElzabdrModule;

namespace Receipt.OperationsOnPrinter
{
    class ChangeTime : IOperationOnPrinter
    {
        DateTime time;
        public Report report { get; private set; }

        public ChangeTime(DateTime time) {
            this.time = time;
        }

        /// <summary>
        /// Builds today's date with the given hour and minute and zero seconds. An hour outside
        /// 0-23 or a minute outside 0-59 makes the DateTime constructor throw.
        /// </summary>
        public ChangeTime(int hh, int mm) {
            DateTime now = System.DateTime.Now;
            this.time = new DateTime(now.Year, now.Month, now.Day, hh, mm, 0);
        }

        public void SendToPrinter()
        {
            try {
                Elzabdr.ChangeTime(time.Hour, time.Minute);
                report = new Report(0, "", false, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
            }
            catch(ElzabdrException e) {
                // The third Report argument is true only for error number 112.
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new Tuple<string, string>[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            // No zero padding is added, so hour 9 and minute 5 give "X\t9\t5".
            return "X\t" + time.Hour.ToString() + "\t" + time.Minute.ToString();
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
