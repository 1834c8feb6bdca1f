/*
 * Turns a tab-separated input file into objects for a printer: a connection, a receipt, an
 * invoice, a single printer operation, or valuation documents grouped by prescription number.
 * LoadFile must run first, because it fills the shared line list that every other method reads;
 * until then the Parse methods return null. The first line holds the connection settings read by
 * GetConnection. The first field of the second line decides what the remaining lines mean, and
 * GetFileType reports it so the caller can pick ParseReceipt, ParseInvoice or
 * ParseOtherOperations. Apart from fileIsEmpty, failures are rethrown as ReceiptException with the
 * original exception inside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Receipt.OperationsOnPrinter;
using Receipt.ReceiptElements;

namespace Receipt
{
    class FileParser
    {
        /// <summary>
        /// Lines of the loaded file with trailing blank lines removed. Index 0 is the connection
        /// line and index 1 is the line that selects the document kind. The field stays null until
        /// LoadFile succeeds.
        /// </summary>
        private List<string> linesFromFile;

        /// <summary>
        /// Reads the whole file decoded as code page 852, then passes each line through
        /// SalesDocument.To1250 so that later parsing sees the converted text. Any failure,
        /// including a missing file, becomes a ReceiptException naming the file.
        /// </summary>
        public void LoadFile(string fileName)
        {
            try
            {
                // CRLF is reduced to LF before splitting, so lines carry no trailing carriage
                // return; a lone CR is left in place.
                linesFromFile = File.ReadAllText(fileName, Encoding.GetEncoding(852)).Replace("\r\n", "\n").Split("\n".ToCharArray()).ToList<string>();
                while (linesFromFile.Last() == "") linesFromFile.RemoveAt(linesFromFile.Count - 1);
                for (int i = 0; i < linesFromFile.Count; i++)
                    linesFromFile[i] = SalesDocument.To1250(linesFromFile[i]);
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Can't read file " + fileName, ex);
            }
        }

        public enum InputFileType { Receipt, Invoice, Other, Evaluation };

        /// <summary>
        /// Only the first field of the second line decides the file type. "A2" gives Evaluation,
        /// while "A1", "A+", "A-" and the buyer's NIP line "N" count as a receipt. Any other token,
        /// including one ParseReceipt would accept such as "CANCEL", gives Other.
        /// </summary>
        public InputFileType GetFileType()
        {
            try
            {
                // Fewer than two lines means there is no type line. This exception is itself
                // caught below and wrapped a second time.
                if (linesFromFile.Count < 2) throw new ReceiptException("Error while parsing input file. Check if file have proper syntax");
                var data = new List<string>(linesFromFile[1].Split('\t'));

                switch (data[0])
                {
                    case "+":
                    case "-":
                    case "A0":
                    case "A1":
                    case "A+":
                    case "A-":
                    case "S":
                    case "Z":
                    case "K":
                    case "T":
                    case "D":
                    case "N":
                    case "L":
                    case "C":
                    case "I":
                    case "H":
                    case "W":
                    case "R":
                    case "EJ":
                        return InputFileType.Receipt;
                    case "F1":
                    case "F2":
                        return InputFileType.Invoice;
                    case "A2":
                        return InputFileType.Evaluation;
                }

                return InputFileType.Other;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
            }
        }
        /// <summary>
        /// Check if file is valid to start parsing
        /// </summary>
        public bool fileIsEmpty() {
            if (linesFromFile.Count < 2) return true;
            if (linesFromFile[1].Length == 0) return true;
            return false;
        }
        /// <summary>
        /// Builds valuation documents only when hasEvaluation accepts the type line; otherwise it
        /// returns an empty dictionary. Each A+ line yields one document, added to a list stored
        /// under its prescription number, so items with the same number share one list. All other
        /// line kinds are skipped.
        /// </summary>
        public Dictionary<String, List<IValuation>> getValuations() {
            var valuations = new Dictionary<String, List<IValuation>>();
            if (hasEvaluation()) {
                try
                {
                    for (int i = 1; i < linesFromFile.Count; i++)
                    {
                        var data = new List<string>(linesFromFile[i].Split('\t'));
                        PharmacyReceiptItem receiptItem;
                        IValuation valuation;
                        switch (data[0])
                        {
                            case "A+":
                                // Same field layout as the A+ branch of ParseReceipt. Field 6 is
                                // used as given when present, so an empty field 6 fails int.Parse,
                                // and fields 7 to 10 must exist.
                                receiptItem = new PharmacyReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), false, int.Parse(data[2]), int.Parse(data.Count > 6 ? data[6] : "0"),
                                    data.Count > 5 ? data[5] : "szt.", data[7], data[8], int.Parse(data[9]), data[10]);
                                // A following line whose first field is empty is a compounding
                                // component. Its presence turns this item into a compounded
                                // valuation instead of a plain one.
                                if (linesFromFile.Count > i + 1) {
                                    var additionalyData = new List<string>(linesFromFile[i+1].Split('\t'));
                                    if (additionalyData[0] == "") {
                                        // Fields 11 to 18 of the A+ line feed the valuation, so an
                                        // A+ line here needs at least 19 fields. Each component
                                        // line supplies fields 1 to 5, and fields 2, 3 and 5 must
                                        // be integers.
                                        valuation = new CompoundingMedicineValuationDocument(receiptItem, data[11], data[12], data[13], data[14], data[15], data[16], data[17], data[18]);
                                        (valuation as CompoundingMedicineValuationDocument).addComponent(new MedicineComponent(additionalyData[1], int.Parse(additionalyData[2]),
                                            int.Parse(additionalyData[3]), additionalyData[4], int.Parse(additionalyData[5])));
                                        for (int n = 1; linesFromFile.Count > i + n + 1; n++)
                                        {
                                            additionalyData = new List<string>(linesFromFile[i + n + 1].Split('\t'));
                                            if (additionalyData[0] == "")
                                            {
                                                (valuation as CompoundingMedicineValuationDocument).addComponent(new MedicineComponent(additionalyData[1], int.Parse(additionalyData[2]),
                                                    int.Parse(additionalyData[3]), additionalyData[4], int.Parse(additionalyData[5])));
                                            }
                                            else break;
                                        }
                                        if (!valuations.ContainsKey(receiptItem.prescriptionNumber))
                                            valuations.Add(receiptItem.prescriptionNumber, new List<IValuation>());
                                        valuations[receiptItem.prescriptionNumber].Add(valuation);
                                        break;
                                    }
                                    else {
                                        // No component line follows, so a plain valuation is built
                                        // from the same fields.
                                        valuation = new MedicineValuationDocument(receiptItem, data[11], data[12], data[13], data[14], data[15], data[16], data[17], data[18]);
                                        if (!valuations.ContainsKey(receiptItem.prescriptionNumber))
                                            valuations.Add(receiptItem.prescriptionNumber, new List<IValuation>());
                                        valuations[receiptItem.prescriptionNumber].Add(valuation);
                                    }
                                }
                                else {
                                    // The item is on the last line, so there is nothing to look
                                    // ahead to and it becomes a plain valuation.
                                    valuation = new MedicineValuationDocument(receiptItem, data[11], data[12], data[13], data[14], data[15], data[16], data[17], data[18]);
                                    if (!valuations.ContainsKey(receiptItem.prescriptionNumber))
                                        valuations.Add(receiptItem.prescriptionNumber, new List<IValuation>());
                                    valuations[receiptItem.prescriptionNumber].Add(valuation);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
                }
            }
            return valuations;
        }
        
        /// <summary>
        /// True when the type line starts with A1 or A2. GetFileType reports A1 as a receipt, so an
        /// A1 file can be handled as a receipt and still yield valuations here.
        /// </summary>
        private bool hasEvaluation() {
            try
            {
                if (linesFromFile.Count < 2) throw new ReceiptException("Error while parsing input file. Check if file have proper syntax");
                var data = new List<string>(linesFromFile[1].Split('\t'));

                switch (data[0])
                {
                    case "A1":
                    case "A2":
                        return true;
                    default:
                        break;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
            }
        }

        /// <summary>
        /// Builds one printer operation from the second line alone; later lines are ignored.
        /// Returns null before LoadFile or when there is no second line, and rejects an unknown
        /// code.
        /// </summary>
        public IOperationOnPrinter ParseOtherOperations()
        {
            if (linesFromFile == null) return null;
            IOperationOnPrinter operation;
            try
            {
                if (linesFromFile.Count < 2) return null;
                var data = new List<string>(linesFromFile[1].Split('\t'));
                switch(data[0]) {
                    case "O":
                        // A nonzero field converts to true: a line of O and 1 gives
                        // DailyReport(true), and O and 0 gives false.
                        operation = new DailyReport(Convert.ToBoolean(int.Parse(data[1])));
                        break;
                    case "P":
                        // Needs seven integer fields after the code.
                        operation = new PeriodicReport(int.Parse(data[1]),int.Parse(data[2]),int.Parse(data[3]),int.Parse(data[4]),int.Parse(data[5]),int.Parse(data[6]),int.Parse(data[7]));
                        break;
                    case "E":
                        operation = new ResumePrinting();
                        break;
                    case "U":
                        // Each field after U becomes one rate entry. Numbers are scaled by 100, so
                        // 23 becomes 2300, while the letters Z and R map to the fixed values 10000
                        // and 25500. Any other non-numeric field fails int.Parse.
                        var tax = new List<int>();
                        for (int i = 1; i < data.Count; i++)
                        {
                            if (data[i] == "Z") tax.Add(10000);
                            else if (data[i] == "R") tax.Add(25500);
                            else
                                tax.Add(int.Parse(data[i])*100);
                        }
                        operation = new SetTaxRate(tax.ToArray());
                        break;
                    case "X":
                        operation = new ChangeTime(int.Parse(data[1]),int.Parse(data[2]));
                        break;
                    case "V":
                        operation = new ReadDataForVOperation();
                        break;
                    default:
                        // Thrown inside the try, so the caller sees it wrapped in the generic
                        // syntax error.
                        throw new ReceiptException("Error while parsing input file. Line number 2 contain inproper element");
                }
                return operation;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
            }
        }

        /// <summary>
        /// Reads every line from the type line onward into one SingleReceipt, in file order, and
        /// each line's first field picks the element. Returns null before LoadFile or when there is
        /// no second line. An R line ends parsing, so anything after it is ignored.
        /// </summary>
        public SingleReceipt ParseReceipt()
        {
            if (linesFromFile == null) return null;

            try
            {
                if (linesFromFile.Count < 2) return null;
                SingleReceipt receipt = new SingleReceipt();
                // Set only by R. Unlike receipt.cancel, which ANULUJ or CANCEL set, it stops the
                // loop after the current line.
                bool cancel = false;

                for (int n = 1; n < linesFromFile.Count; n++)
                {
                    var data = new List<string>(linesFromFile[n].Split('\t'));
                    int package = 0;
                    switch (data[0])
                    {
                        case "EJ":
                            receipt.onlyToEJ = true;
                            break;
                        case "+":
                            // Item fields: field 1 is the name, and fields 4, 3 and 2 are
                            // integers, with the boolean marking + or -. Fields 7 and 6 default to
                            // 0 and field 5 to szt. when they are missing or empty, so a
                            // five-field line gets 0, 0 and szt.
                            receipt.AddElement(new ReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), false, int.Parse(data[2]),
                                int.Parse(data.Count > 7 ? data[7].Length > 0 ? data[7] : "0" : "0"), int.Parse(data.Count > 6 ? data[6].Length > 0 ? data[6] : "0" : "0"),
                                data.Count > 5 ? data[5].Length > 0 ? data[5] : "szt." : "szt."));
                            break;
                        case "-":
                            receipt.AddElement(new ReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), true, int.Parse(data[2]),
                                int.Parse(data.Count > 7 ? data[7].Length > 0 ? data[7] : "0" : "0"), int.Parse(data.Count > 6 ? data[6].Length > 0 ? data[6] : "0" : "0"),
                                data.Count > 5 ? data[5].Length > 0 ? data[5] : "szt." : "szt."));
                            break;
                        case "A+":
                            // Unlike plain items, field 6 is defaulted only when absent, not when
                            // empty, and fields 7 to 10 must exist.
                            receipt.AddElement(new PharmacyReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), false, int.Parse(data[2]), int.Parse(data.Count > 6 ? data[6] : "0"),
                                data.Count > 5 ? data[5] : "szt.", data[7], data[8], int.Parse(data[9]), data[10]));
                            break;
                        case "A-":
                            receipt.AddElement(new PharmacyReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), true, int.Parse(data[2]), int.Parse(data.Count > 6 ? data[6] : "0"),
                                data.Count > 5 ? data[5] : "szt.", data[7], data[8], int.Parse(data[9]), data[10]));
                            break;
                        case "S":
                            // A numeric field 1 selects the integer PackageItem constructor;
                            // anything else is passed as text. S builds with true and Z with
                            // false.
                            if (int.TryParse(data[1], out package))
                                receipt.AddElement(new PackageItem(true, package, int.Parse(data[2]), int.Parse(data[3])));
                            else
                                receipt.AddElement(new PackageItem(true, data[1], int.Parse(data[2]), int.Parse(data[3])));
                            break;
                        case "Z":
                            if (int.TryParse(data[1], out package))
                                receipt.AddElement(new PackageItem(false, package, int.Parse(data[2]), int.Parse(data[3])));
                            else
                                receipt.AddElement(new PackageItem(false, data[1], int.Parse(data[2]), int.Parse(data[3])));
                            break;
                        case "K":
                            receipt.AddPauseToCollection();
                            break;
                        case "T":
                            receipt.AddElement(new PrintSubtotal());
                            break;
                        case "D":
                            receipt.AddElement(new OpenDrawer(int.Parse(data[1])));
                            break;
                        case "N":
                            receipt.AddElement(new PurchaserNIP(data[1]));
                            break;
                        case "L":
                            receipt.AddElement(new AdditionalLine(int.Parse(data[1]), data[2]));
                            break;
                        case "C":
                            receipt.AddElement(new FillPayment(int.Parse(data[1]), data[2], int.Parse(data[3]), int.Parse(data[4])));
                            break;
                        case "I":
                            receipt.AddElement(new DiscountSurcharge(true, int.Parse(data[1])));
                            break;
                        case "H":
                            receipt.AddElement(new DiscountSurcharge(false, int.Parse(data[1])));
                            break;
                        case "W":
                            // Field 1 picks the CurrencyPayment form: 1 and 2 select the six-field
                            // variants, which parse their fields as different types, and any other
                            // integer selects the three-field one. A non-integer field 1 fails.
                            if (int.Parse(data[1]) == 1)
                                receipt.AddElement(new CurrencyPayment(data[2], data[3], int.Parse(data[4]), int.Parse(data[5]), Convert.ToBoolean(int.Parse(data[6]))));
                            else if (int.Parse(data[1]) == 2)
                                receipt.AddElement(new CurrencyPayment(uint.Parse(data[2]), uint.Parse(data[3]), int.Parse(data[4]), Convert.ToBoolean(int.Parse(data[5])), Convert.ToBoolean(int.Parse(data[6]))));
                            else
                                receipt.AddElement(new CurrencyPayment(data[2], uint.Parse(data[3]), data[4]));
                            break;
                        case "R":
                            // A missing or empty field 2 counts as 0. Values below 2 build the
                            // DiscountSurcharge with true, and 2 or more build it with false;
                            // field 1 is parsed as its integer argument.
                            if(int.Parse(data.Count > 2?data[2].Length>0?data[2]:"0":"0")<2)
                                receipt.discountSurcharge = new DiscountSurcharge(true, int.Parse(data[1]), false, true);
                            else
                                receipt.discountSurcharge = new DiscountSurcharge(false, int.Parse(data[1]), false, true);
                            cancel = true;
                            break;
                        case "ANULUJ":
                        case "CANCEL":
                            receipt.cancel = true;
                            break;
                        // Blank-led lines, such as compounding component lines under an A+ item,
                        // are skipped, as are the A0 to A3 type markers.
                        case "":
                            break;
                        case "A0":
                        case "A1":
                        case "A2":
                        case "A3":
                            break;
                        default:
                            throw new ReceiptException("Error while parsing input file. Line number " + (n + 1).ToString() + " doesn't contain an element of receipt");
                    }
                    if (cancel) break;
                }

                return receipt;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
            }
        }

        /// <summary>
        /// Builds a SingleInvoice from the header on the second line and its elements from the
        /// third line onward. Returns null before LoadFile or when there is no second line. It
        /// accepts fewer codes than ParseReceipt: EJ, A+, A-, N, blank lines and A markers are
        /// rejected.
        /// </summary>
        public SingleInvoice ParseInvoice()
        {
            if (linesFromFile == null) return null;

            try
            {
                if (linesFromFile.Count < 2) return null;

                var data = new List<string>(linesFromFile[1].Split('\t'));
                bool cancel = false;
                if (data[0] != "F1" && data[0] != "F2") throw new ReceiptException("Error while parsing input file. Line number 1 doesn't contain an data for invoice");

                SingleInvoice inv;
                // F1 header: field 1, then every field between index 2 and the last as a list,
                // then the last field; with six fields that list is indices 2 to 4 and index 5 is
                // last. F2 has a fixed layout that needs at least 21 fields: 1, 2, six from 3, 9,
                // six from 10, then 16 to 18. An empty field 20 counts as 1, which is true, and an
                // empty field 19 counts as 0.
                if (data[0] == "F1")
                    inv = new SingleInvoice(data[1], data.GetRange(2, data.Count - 3), data[data.Count - 1]);
                else
                    inv = new SingleInvoice(data[1], data[2], data.GetRange(3, 6), data[9], data.GetRange(10, 6), data[16], data[17], data[18], Convert.ToBoolean(int.Parse(data[20] != "" ? data[20] : "1")), int.Parse(data[19] != "" ? data[19] : "0"));
               
                // Element lines start at index 2 because the header used index 1.
                for (int n = 2; n < linesFromFile.Count; n++)
                {
                    data = new List<string>(linesFromFile[n].Split('\t'));
                    int package = 0;
                    switch (data[0])
                    {
                        case "+":
                            inv.AddElement(new ReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), false, int.Parse(data[2]),
                                int.Parse(data.Count > 7 ? data[7].Length > 0 ? data[7] : "0" : "0"), int.Parse(data.Count > 6 ? data[6].Length > 0 ? data[6] : "0" : "0"),
                                data.Count > 5 ? data[5].Length > 0 ? data[5] : "szt." : "szt."));
                            break;
                        case "-":
                            inv.AddElement(new ReceiptItem(data[1], int.Parse(data[4]), int.Parse(data[3]), true, int.Parse(data[2]),
                                int.Parse(data.Count > 7 ? data[7].Length > 0 ? data[7] : "0" : "0"), int.Parse(data.Count > 6 ? data[6].Length > 0 ? data[6] : "0" : "0"),
                                data.Count > 5 ? data[5].Length > 0 ? data[5] : "szt." : "szt."));
                            break;
                        case "S":
                            if (int.TryParse(data[1], out package))
                                inv.AddElement(new PackageItem(true, package, int.Parse(data[2]), int.Parse(data[3])));
                            else
                                inv.AddElement(new PackageItem(true, data[1], int.Parse(data[2]), int.Parse(data[3])));
                            break;
                        case "Z":
                            if (int.TryParse(data[1], out package))
                                inv.AddElement(new PackageItem(false, package, int.Parse(data[2]), int.Parse(data[3])));
                            else
                                inv.AddElement(new PackageItem(false, data[1], int.Parse(data[2]), int.Parse(data[3])));
                            break;
                        case "K":
                            inv.AddPauseToCollection();
                            break;
                        case "T":
                            inv.AddElement(new PrintSubtotal());
                            break;
                        case "D":
                            inv.AddElement(new OpenDrawer(int.Parse(data[1])));
                            break;
                        case "L":
                            inv.AddElement(new AdditionalLine(int.Parse(data[1]), data[2]));
                            break;
                        case "C":
                            inv.AddElement(new FillPayment(int.Parse(data[1]), data[2], int.Parse(data[3]), int.Parse(data[4])));
                            break;
                        case "I":
                            inv.AddElement(new DiscountSurcharge(true, int.Parse(data[1])));
                            break;
                        case "H":
                            inv.AddElement(new DiscountSurcharge(false, int.Parse(data[1])));
                            break;
                        case "W":
                            if (int.Parse(data[1]) == 1)
                                inv.AddElement(new CurrencyPayment(data[2], data[3], int.Parse(data[4]), int.Parse(data[5]), Convert.ToBoolean(int.Parse(data[6]))));
                            else if (int.Parse(data[1]) == 2)
                                inv.AddElement(new CurrencyPayment(uint.Parse(data[2]), uint.Parse(data[3]), int.Parse(data[4]), Convert.ToBoolean(int.Parse(data[5])), Convert.ToBoolean(int.Parse(data[6]))));
                            else
                                inv.AddElement(new CurrencyPayment(data[2], uint.Parse(data[3]), data[4]));
                            break;
                        case "R":
                            // As in the receipt parser, an empty or missing third field counts
                            // as 0.
                            if (int.Parse(data.Count > 2 ? data[2].Length > 0 ? data[2] : "0" : "0") < 2)
                                inv.discountSurcharge = new DiscountSurcharge(true, int.Parse(data[1]), false, true);
                            else
                                inv.discountSurcharge = new DiscountSurcharge(false, int.Parse(data[1]), false, true);
                            cancel = true;
                            break;
                        case "ANULUJ":
                        case "CANCEL":
                            inv.cancel = true;
                            break;
                        default:
                            // Same line-number arithmetic as in ParseReceipt.
                            throw new ReceiptException("Error while parsing input file. Line number " + (n + 1).ToString() + " doesn't contain an element of invoice");
                    }

                    if (cancel) break;
                }

                return inv;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check if file have proper syntax", ex);
            }
        }

        /// <summary>
        /// Reads the first line. A numeric first field is a serial port number, and anything else
        /// is a host for TCP. Serial settings default to baud 9600, timeout 5 and debug off when
        /// missing or empty, so a line holding only 3 gives SerialPortConnection(3, 9600, 5,
        /// false). TCP needs field 1 as the port, and its timeout and debug default the same way.
        /// Called before LoadFile, the null list throws and is reported as a connection-parameter
        /// error.
        /// </summary>
        public Connection GetConnection()
        {
            try
            {
                var data = new List<string>(linesFromFile[0].Split('\t'));
                int number;
                Connection con;
                if (int.TryParse(data[0], out number))
                    con = new SerialPortConnection(number, int.Parse(data.Count > 1 ? data[1].Length > 0 ? data[1] : "9600" : "9600"), int.Parse(data.Count > 2 ? data[2].Length > 0 ? data[2] : "5" : "5"), Convert.ToBoolean(int.Parse(data.Count > 3 ? data[3].Length > 0 ? data[3] : "0" : "0")));
                else
                    con = new TcpConnection(data[0], int.Parse(data[1]), int.Parse(data.Count > 2 ? data[2].Length>0?data[2]:"5" : "5"), Convert.ToBoolean(int.Parse(data.Count > 3 ? data[3].Length > 0 ? data[3] : "0" : "0")));
                return con;
            }
            catch (Exception ex)
            {
                throw new ReceiptException("Error while parsing input file. Check connection parameters (first line of input file)", ex);
            }
        }
    }
}
