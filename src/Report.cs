using System;
using System.Linq;

namespace Receipt
{
    /// <summary>
    /// Outcome of one operation on the printer: the driver's error number and message (0 and ""
    /// when it succeeded), whether the printer did not answer (driver error 112), and named data.
    /// </summary>
    class Report
    {
        public int errorNumber { get; private set; }
        public string message { get; private set; }
        public bool noAnswer { get; private set; }
        public Tuple<string, string>[] otherData { get; private set; }

        public Report(int errorNumber, string message, bool noAnswer, Tuple<string, string>[] otherData = null)
        {
            this.errorNumber = errorNumber;
            this.message = message;
            this.noAnswer = noAnswer;
            this.otherData = otherData ?? new Tuple<string, string>[0];
        }

        public string getValueFromOtherData(string key)
        {
            var pair = this.otherData.FirstOrDefault(data => data.Item1 == key);
            return pair == null ? null : pair.Item2;
        }
    }
}
