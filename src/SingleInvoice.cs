/*
 * Builds and prints an invoice in either a short form or a detailed form, chosen by which
 * constructor is used. SendToPrinter reads the unique number first, opens the invoice header, and
 * then hands over to the base class to send the elements and close the document. The same fields
 * also produce input-file lines, with "F1" for the short form and "F2" for the detailed form.
 */
using Receipt.ElzabdrModule;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Receipt
{
    class SingleInvoice : SalesDocument
    {
        private String number;
        //detailed
        private String purchaserSignature, sellerSignature;
        private List<String> purchaserName, sellerName;
        /// <summary>
        /// Used only by the short form. The detailed form leaves it null.
        /// </summary>
        private String NIP; //not detailed
        private string type;
        private int numberOfCopies;
        private bool isDetailed;
        private string paymentDeadline, paymentForm;
        private bool printSignatureFields;

        /// <summary>
        /// Short form. The name list must not be null.
        /// </summary>
        public SingleInvoice(String number, List<String> name, String NIP)
        {
            listOfElements = new List<IReceiptElement>();
            pauseCollection = new HashSet<int>();

            this.number = number;
            this.purchaserName = name;
            this.NIP = NIP;
            this.isDetailed = false;
            
            while (name.Count < 6)
	        {
                name.Add("");
	        }

            this.cancel = false;
        }
        
        /// <summary>
        /// Detailed form. Both name lists are padded the same way, and passing null for either list
        /// throws during padding.
        /// </summary>
        public SingleInvoice(String number, String type, List<String> seller, String sellerSignature, List<String> purchaser, String purchaserSignature, String paymentDeadline, String paymentForm, bool printSignatureFields = true, int numberOfCopies = 0)
        {
            listOfElements = new List<IReceiptElement>();
            pauseCollection = new HashSet<int>();

            this.number = number;
            this.printSignatureFields = printSignatureFields;
            
            this.purchaserName = purchaser;
            this.sellerName = seller;
            this.purchaserSignature = purchaserSignature;
            this.sellerSignature = sellerSignature;
            this.numberOfCopies = numberOfCopies;
            this.paymentDeadline = paymentDeadline;
            this.paymentForm = paymentForm;
            this.type = type;
            this.isDetailed = true;

            while (purchaserName.Count < 6)
            {
                purchaserName.Add("");
            }

            while(sellerName.Count < 6)
            {
                sellerName.Add("");
            }

            this.cancel = false;
        }

        /// <summary>
        /// When the document has no elements, it reports success with the unique number read and
        /// returns without opening an invoice on the printer.
        /// </summary>
        public override void SendToPrinter()
        {
            string uniqueNumber = "";
            try
            {
                // Read before the invoice opens, so the report holds the number from the start of
                // the operation. If the read fails, the error report carries an empty unique
                // number.
                uniqueNumber = Elzabdr.ReadUniqueNumber();
                if (listOfElements.Count == 0)
                {
                    report = new Report(0, "", false, new[] { Tuple.Create("type", "invoice"), Tuple.Create("invoice_number", this.number), Tuple.Create("unique_number", uniqueNumber) });
                    return;
                }

                if (this.isDetailed)
                {
                    // Only the detailed form converts its text with ToCurrentCodePage. The short
                    // form passes its strings as they are.
                    Elzabdr.InvoiceBeginEx(SalesDocument.ToCurrentCodePage(this.number),
                                                            SalesDocument.ToCurrentCodePage(this.type), this.numberOfCopies,
                                                            Convert.ToInt32(this.printSignatureFields),
                                                            SalesDocument.ToCurrentCodePage(this.sellerName[0]), SalesDocument.ToCurrentCodePage(this.sellerName[1]), SalesDocument.ToCurrentCodePage(this.sellerName[2]), SalesDocument.ToCurrentCodePage(this.sellerName[3]), SalesDocument.ToCurrentCodePage(this.sellerName[4]), SalesDocument.ToCurrentCodePage(this.sellerName[5]), SalesDocument.ToCurrentCodePage(this.sellerSignature),
                                                            SalesDocument.ToCurrentCodePage(this.purchaserName[0]), SalesDocument.ToCurrentCodePage(this.purchaserName[1]), SalesDocument.ToCurrentCodePage(this.purchaserName[2]), SalesDocument.ToCurrentCodePage(this.purchaserName[3]), SalesDocument.ToCurrentCodePage(this.purchaserName[4]), SalesDocument.ToCurrentCodePage(this.purchaserName[5]), SalesDocument.ToCurrentCodePage(this.purchaserSignature),
                                                            SalesDocument.ToCurrentCodePage(this.paymentDeadline), SalesDocument.ToCurrentCodePage(this.paymentForm));
                }
                else
                {
                    Elzabdr.InvoiceBegin(this.number, this.purchaserName[0], purchaserName[1], purchaserName[2], purchaserName[3], purchaserName[4], purchaserName[5], NIP);
                }

                this.SendElementsAndEnd();
                report = new Report(0, "", false, new[] {Tuple.Create("type", "invoice"), Tuple.Create("invoice_number", this.number), Tuple.Create("unique_number", uniqueNumber)});
            }
            catch(ElzabdrException e)
            {
                // The error report keeps the invoice number and any unique number already read.
                // The exception is rethrown.
                report = new Report(e.errorNumber, e.Message,e.errorNumber == 112, new[] { Tuple.Create("type", "invoice"), Tuple.Create("invoice_number", this.number), Tuple.Create("unique_number", uniqueNumber) });
                throw e;
            }
        }

        /// <summary>
        /// Invoices use the same line layout as receipts, so this call goes through the override
        /// below.
        /// </summary>
        public List<string> GetInvoiceInputFileLines(Connection connection = null)
        {
            return GetReceiptInputFileLines(connection);
        }

        /// <summary>
        /// The detailed form writes an "F2" line with the seller and the other detailed fields; the
        /// short form, which has none of them, writes an "F1" line with its buyer lines and NIP.
        /// </summary>
        public override List<String> GetReceiptInputFileLines(Connection connection = null)
        {
            List<String> result = new List<string>();
            if (connection != null)
            {
                result.Add(connection.GetReceiptInputFileLine());
            }
            if (this.isDetailed)
            {
                result.Add("F2" + "\t" + number
                                  + "\t" + type
                                  + "\t" + sellerName[0] + "\t" + sellerName[1] + "\t" + sellerName[2] + "\t" + sellerName[3] + "\t" + sellerName[4] + "\t" + sellerName[5] + "\t" + sellerSignature
                                  + "\t" + purchaserName[0] + "\t" + purchaserName[1] + "\t" + purchaserName[2] + "\t" + purchaserName[3] + "\t" + purchaserName[4] + "\t" + purchaserName[5] + "\t" + purchaserSignature
                                  + "\t" + paymentDeadline + "\t" + paymentForm
                                  + "\t" + numberOfCopies.ToString() + "\t" + Convert.ToInt32(printSignatureFields).ToString());
            }
            else
            {
                // Joins every purchaser line, so padding always gives at least six. For example,
                // number "1/A" with lines "X", "Y" and NIP "123" gives
                // "F1\t1/A\tX\tY\t\t\t\t\t123".
                result.Add("F1" + "\t" + number + "\t" + String.Join("\t", purchaserName) + "\t" + NIP);
            }
            foreach (var line in listOfElements)
            {
                result.Add(line.GetReceiptInputFileLine());
            }
            if (cancel)
            {
                // "ANULUJ" follows the element lines, just as the printed document is cancelled
                // after its elements are sent.
                result.Add("ANULUJ");
            }
            return result;
        }
    }
}
