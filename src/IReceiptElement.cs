namespace Receipt
{
    /// <summary>
    /// One element of a receipt or invoice: sent to the printer inside the open document, and
    /// written back as its input-file line.
    /// </summary>
    interface IReceiptElement
    {
        void SendToPrinter();
        string GetReceiptInputFileLine();
    }
}
