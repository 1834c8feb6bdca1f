/*
 * Runs one print job: parses the input file into an ordered list of operations, connects, sends
 * them in turn, disconnects, and prints one XML answer. Parsing finishes before Connect, so a file
 * that fails to parse never opens a connection. The first ElzabdrException stops the loop.
 * Operations already sent keep their reports, including the one that failed. Input errors become a
 * single error element, and the exit code is 1 when any error or non-zero error_number appears.
 */
using Receipt.ElzabdrModule;
using Receipt.OperationsOnPrinter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Receipt
{
    /// <summary>
    /// Start: reads the input file named on the command line, sends its document or operation to
    /// the printer, and writes every report as one XML answer on standard output.
    /// </summary>
    class Program
    {
        public static int Main(string[] args)
        {
            // Makes code-page encodings, which .NET Core does not provide by default, available
            // before any parsing.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XElement answer = new XElement("answer");
            List<IOperationOnPrinter> sent = new List<IOperationOnPrinter>();
            Connection connection = null;
            bool connected = false;
            try
            {
                if (args.Length != 1) throw new ReceiptException("Usage: Receipt FILE");
                FileParser parser = new FileParser();
                parser.LoadFile(args[0]);
                if (parser.fileIsEmpty()) throw new ReceiptException("The input file holds no instruction line");
                connection = parser.GetConnection();

                List<IOperationOnPrinter> operations = new List<IOperationOnPrinter>();
                switch (parser.GetFileType())
                {
                    case FileParser.InputFileType.Receipt:
                        SingleReceipt receipt = parser.ParseReceipt();
                        // Whenever the receipt raises PauseReceipt, the program blocks on standard
                        // input until a line is entered.
                        receipt.PauseReceipt += Program.AskOperator;
                        operations.Add(receipt);
                        // A receipt file may also carry valuations, which are sent after the
                        // receipt.
                        operations.AddRange(Program.Valuations(parser));
                        break;
                    case FileParser.InputFileType.Invoice:
                        SingleInvoice invoice = parser.ParseInvoice();
                        invoice.PauseReceipt += Program.AskOperator;
                        operations.Add(invoice);
                        break;
                    case FileParser.InputFileType.Evaluation:
                        operations.AddRange(Program.Valuations(parser));
                        break;
                    default:
                        operations.Add(parser.ParseOtherOperations());
                        break;
                }

                connection.Connect();
                connected = true;
                foreach (IOperationOnPrinter operation in operations)
                {
                    // The operation is added before it is sent, so one that throws is still in
                    // sent and its failure report is written.
                    sent.Add(operation);
                    operation.SendToPrinter();
                }
            }
            catch (ReceiptException e)
            {
                XElement error = new XElement("error");
                for (Exception inner = e; inner != null; inner = inner.InnerException)
                {
                    error.Add(new XElement("message", inner.Message));
                }
                answer.Add(error);
            }
            catch (ElzabdrException e)
            {
                // A failed connection has no operation to store its report.
                if (sent.Count == 0)
                {
                    // sent is empty only when the exception came before any operation, such as
                    // from Connect. Once an operation has started, its own report carries the
                    // error.
                    answer.Add(Program.ToXml(new Report(e.errorNumber, e.Message, e.errorNumber == 112, new[] { Tuple.Create("type", "connection") })));
                }
            }
            finally
            {
                // Disconnect runs only after a successful Connect. finally also runs for
                // exceptions not caught here, which then leave Main without printing an answer.
                if (connected)
                {
                    connection.Disconnect();
                }
            }

            foreach (IOperationOnPrinter operation in sent.Where(operation => operation.GetReport() != null))
            {
                answer.Add(Program.ToXml(operation.GetReport()));
                XElement xml = operation.GetXmlAnswer();
                if (xml != null)
                {
                    answer.Add(xml);
                }
            }
            Console.WriteLine(new XDocument(answer).ToString());
            return answer.Elements("error").Any() || answer.Elements("report").Any(report => (int)report.Attribute("error_number") != 0) ? 1 : 0;
        }

        private static void AskOperator()
        {
            Console.Error.WriteLine("The receipt is paused: press Enter to go on.");
            Console.In.ReadLine();
        }

        /// <summary>
        /// The valuations of each prescription number: a single one is sent on its own; several
        /// are sent as one prescription, the first beginning it and the last ending it with the
        /// summed payment and value.
        /// </summary>
        private static List<IOperationOnPrinter> Valuations(FileParser parser)
        {
            List<IOperationOnPrinter> result = new List<IOperationOnPrinter>();
            foreach (List<IValuation> prescription in parser.getValuations().Values)
            {
                if (prescription.Count > 1)
                {
                    prescription.ForEach(valuation => valuation.setIsPartOfPrescription());
                    prescription.First().setIsFirst();
                    // Two valuations with payments 300 and 450 and values 1000 and 1200 make the
                    // last one receive setSummary(750, 2200). A group of one gets none of these
                    // three calls.
                    prescription.Last().setSummary(prescription.Sum(valuation => valuation.getPayment()), prescription.Sum(valuation => valuation.getValue()));
                }
                result.AddRange(prescription);
            }
            return result;
        }

        private static XElement ToXml(Report report)
        {
            // Each otherData pair becomes a child element named by its first item, so those keys
            // must be valid XML names or XElement throws.
            return new XElement("report",
                new XAttribute("error_number", report.errorNumber),
                new XAttribute("message", report.message),
                new XAttribute("error_112", report.noAnswer),
                report.otherData.Select(data => new XElement(data.Item1, data.Item2)));
        }
    }
}
