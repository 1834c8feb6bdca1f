using Receipt.ElzabdrModule;
using Receipt.ReceiptElements;
using System;
using System.Collections.Generic;

namespace Receipt
{
    /// <summary>
    /// Receipt: its elements in order, sent between the receipt's begin and its end or cancel,
    /// optionally to the electronic journal only.
    /// </summary>
    class SingleReceipt : SalesDocument
    {
        public SingleReceipt()
        {
            listOfElements = new List<IReceiptElement>();
            pauseCollection = new HashSet<int>();
            this.onlyToEJ = false;
            this.cancel = false;
        }

        public override void SendToPrinter()
        {
            try
            {
                Elzabdr.ReceiptBegin(Convert.ToInt32(this.onlyToEJ));
                this.SendElementsAndEnd();
                report = new Report(0, "", false, new[] { Tuple.Create("type", "receipt") });
            }
            catch (ElzabdrException e)
            {
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new[] { Tuple.Create("type", "receipt") });
                throw e;
            }
        }

        /// <summary>
        /// The connection line when one is given, "EJ" for a receipt to the electronic journal
        /// only, the element lines, and "ANULUJ" last when the receipt is cancelled.
        /// </summary>
        public override List<string> GetReceiptInputFileLines(Connection connection = null)
        {
            List<string> result = base.GetReceiptInputFileLines(connection);
            if (onlyToEJ)
            {
                result.Add("EJ");
            }
            foreach (var element in listOfElements)
            {
                result.Add(element.GetReceiptInputFileLine());
            }
            if (cancel)
            {
                result.Add("ANULUJ");
            }
            return result;
        }
    }
}
