/*
 * Base for sales documents. It keeps the list of receipt elements and the element indexes before
 * which printing pauses, plus flags for cancelling and for a closing discount or surcharge.
 * Subclasses open the document and then call SendElementsAndEnd. The class also provides static
 * helpers that parse quantity strings and re-encode text for the printer.
 */
using Receipt.ElzabdrModule;
using Receipt.ReceiptElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;


namespace Receipt
{
    class SalesDocument : IOperationOnPrinter
    {
        protected List<IReceiptElement> listOfElements;
        public Report report { get; protected set; }
        public DiscountSurcharge discountSurcharge { get; set; }
        public bool onlyToEJ { get; set; }
        public bool cancel { get; set; }

        /// <summary>
        /// Raised by Pause before an element whose index is in pauseCollection.
        /// </summary>
        public event Action PauseReceipt;
        
        /// <summary>
        /// Holds element indexes, not counts. A pause fires just before the element at that index
        /// is sent.
        /// </summary>
        protected HashSet<int> pauseCollection;

        public void AddElement(IReceiptElement element)
        {
            listOfElements.Add(element);
        }
        
        public virtual void SendToPrinter()
        {
        }

        /// <summary>
        /// Sends the elements with their pauses, then cancels or ends the open document, as
        /// SingleInvoice and SingleReceipt do.
        /// </summary>
        protected void SendElementsAndEnd()
        {
            // The pause check runs before the element is sent, so a recorded index stops printing
            // ahead of that element.
            foreach (var element in listOfElements)
            {
                if (pauseCollection.Contains(listOfElements.IndexOf(element)))
                {
                    this.Pause();
                }
                element.SendToPrinter();
            }

            if (cancel)
            {
                Elzabdr.ReceiptCancel();
                Elzabdr.PrintControl();
            }
            else
            {
                if (this.discountSurcharge != null)
                {
                    // The mode is the sum of two flags. A percentage discount gives 0 + 0 = 0, and
                    // an amount surcharge gives 1 + 1 = 2.
                    Elzabdr.ReceiptEndEx(this.discountSurcharge.amount, Convert.ToInt32(!this.discountSurcharge.isPercentage) + Convert.ToInt32(!this.discountSurcharge.isDiscount));
                    Elzabdr.PrintControl();
                }
                else
                {
                    Elzabdr.ReceiptEnd();
                    Elzabdr.PrintControl();
                }
            }
        }

        public void AddPauseToCollection()
        {
            // Records the current count, which is the index of the next element to be added. With
            // two elements already added, it stores 2, so the pause comes before the third
            // element.
            this.pauseCollection.Add(listOfElements.Count);
        }

        public void Pause()
        {
            this.PauseReceipt();
        }

        /// <summary>
        /// Removes the first comma, or the first dot when there is no comma, and parses the digits
        /// that remain. For example, "1,500" gives 1500 and "3" gives 3. GetPrecisionFromString
        /// gives the matching number of decimal places. Any parse error, including null input, is
        /// wrapped in a ReceiptException.
        /// </summary>
        public static int GetQuantityFromString(string value)
        {
            char separator = ',';

            try
            {
                if (!value.Contains(separator))
                {
                    separator = '.';
                    if (!value.Contains(separator))
                    {
                        return Int32.Parse(value);
                    }
                }

                return Int32.Parse(value.Remove(value.IndexOf(separator), 1));
            }
            catch (Exception e)
            {
                throw new ReceiptException("Can't parse passed value", e);
            }
        }

        /// <summary>
        /// Re-reads the CP1250 bytes as code page 1250, so the result keeps every character that
        /// code page holds. Encoding.Default is UTF-8 on .NET, which would turn Polish letters into
        /// replacement characters.
        /// </summary>
        public static string To1250(string notEncoded)
        {
            Byte[] win1250Bytes = Encoding.GetEncoding(1250).GetBytes(notEncoded);
            String win1250Encoded = Encoding.GetEncoding(1250).GetString(win1250Bytes);
            return win1250Encoded;
        }
        
        public static string To852(string notEncoded)
        {
            Byte[] ibm852Bytes = Encoding.GetEncoding(852).GetBytes(notEncoded);
            String ibm852Encoded = Encoding.Default.GetString(ibm852Bytes);
            return ibm852Encoded;
        }

        /// <summary>
        /// Passes the text through CP1250, then lets the printer library convert it to the
        /// printer's current code page. The detailed invoice header is encoded this way.
        /// </summary>
        public static string ToCurrentCodePage(string notEncoded)
        {
            Byte[] win1250Bytes = Encoding.GetEncoding(1250).GetBytes(notEncoded);
            String win1250Encoded = Encoding.GetEncoding(1250).GetString(win1250Bytes);
            String encoded = Elzabdr.ConvertCStringFromCP1250ToCodePage(win1250Encoded);
            return encoded;
        }
        
        /// <summary>
        /// Counts the characters after the separator. For example, "1,500" gives 3 and "12" gives
        /// 0. Used with GetQuantityFromString, "1,500" means 1500 scaled by 10^3.
        /// </summary>
        public static int GetPrecisionFromString(string value)
        {
            char separator = ',';

            try
            {
                if (!value.Contains(separator))
                {
                    separator = '.';
                    if (!value.Contains(separator))
                    {
                        return 0;
                    }
                }

                return value.Length - (value.IndexOf(separator)+1);
            }
            catch (Exception e)
            {
                throw new ReceiptException("Can't parse passed value", e);
            }
        }

        /// <summary>
        /// The base version returns only the connection's line, if a connection is given.
        /// SingleInvoice adds its header and element lines.
        /// </summary>
        public virtual List<string> GetReceiptInputFileLines(Connection connection = null)
        {
            List<string> result = new List<string>();
            if (connection !=null)
            {
                result.Add(connection.GetReceiptInputFileLine());
            }
            return result;
        }

        public Report GetReport()
        {
            return this.report;
        }

        public XElement GetXmlAnswer()
        {
            return null;
        }
    }
}
