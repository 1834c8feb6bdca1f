namespace Receipt.OperationsOnPrinter
{
    /// <summary>
    /// A medicine valuation, sent on its own or as one entry of a prescription valuation.
    /// </summary>
    interface IValuation : IOperationOnPrinter
    {
        void setSummary(int payment, int value);
        void setIsFirst();
        void setIsPartOfPrescription();
        int getValue();
        int getPayment();
    }
}
