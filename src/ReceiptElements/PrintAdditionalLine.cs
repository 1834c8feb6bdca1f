namespace Receipt.ReceiptElements
{
    /// <summary>
    /// Holds an additional line number and text, but neither SendToPrinter nor the input-file line
    /// outputs anything.
    /// </summary>
    class PrintAdditionalLine : IReceiptElement
    {
        public int lineNumber { get; private set; }         /* numer linii */
        public string text { get; private set; }            /* 40 znaków */

        public PrintAdditionalLine(int lineNumber, string text) {
            this.lineNumber = lineNumber;
            this.text = text;
        }

        public void SendToPrinter() {
        }

        public string GetReceiptInputFileLine()
        {
            return "";
        }
    }
}
