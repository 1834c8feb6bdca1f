using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    /// <summary>
    /// Holds an additional line number and text; SendToPrinter prints the text under that number,
    /// and the element has no input-file line.
    /// </summary>
    class AdditionalLine : IReceiptElement
    {
        public int lineNumber { get; private set; }         /* numer linii */
        public string text { get; private set; }            /* 40 znaków */

        public AdditionalLine(int lineNumber, string text) {
            this.lineNumber = lineNumber;
            this.text = text;
        }

        public void SendToPrinter() {
            Elzabdr.FillLines(this.lineNumber, SalesDocument.ToCurrentCodePage(this.text));
        }

        public string GetReceiptInputFileLine()
        {
            return "";
        }
    }
}
