/*
 * Tests parsing, the input lines written back from parsed objects, amount arithmetic and error
 * reporting directly, without going through Program.Main. Parse writes the text into a new
 * temporary folder through Printer.File, which turns '|' into tabs, and passes the path to
 * FileParser.LoadFile before any parse or get call. The tax rate test drives the printer calls
 * itself in the order init, set, read, end, inside a folder made current for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Receipt.ElzabdrModule;
using Receipt.OperationsOnPrinter;
using Receipt.ReceiptElements;
using Xunit;

namespace Receipt.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: parsing, the lines written back, amounts and error paths.
    /// </summary>
    public class RuleTests
    {
        private static FileParser Parse(string input)
        {
            FileParser parser = new FileParser();
            // A new Printer is made here only for its empty temporary folder.
            parser.LoadFile(Printer.File(new Printer().folder, input));
            return parser;
        }

        /// <summary>
        /// The second line alone picks the type: an N or A1 line still makes a receipt, F2 an
        /// invoice, A2 a valuation and an unknown word an other operation. Windows line endings are
        /// accepted.
        /// </summary>
        [Theory]
        [InlineData("N|1234567890", "Receipt")]
        [InlineData("A1", "Receipt")]
        [InlineData("F2", "Invoice")]
        [InlineData("A2", "Evaluation")]
        [InlineData("CANCEL", "Other")]
        public void SecondLineDecidesTheFileType(string line, string type)
        {
            Assert.Equal(type, Parse("1\r\n" + line + "\r\n").GetFileType().ToString());
        }

        [Fact]
        public void OptionalFieldsTakeTheirDefaults()
        {
            // The unit szt. and the 0 are filled in where fields are missing or, as on the Ser
            // line, left empty.
            SingleReceipt receipt = Parse("1\n+|Chleb|1|2|350\n-|Ser|2|1|100|||\n").ParseReceipt();
            Assert.Equal(new[] { "+\tChleb\t1\t2\t350\tszt.\t0", "-\tSer\t2\t1\t100\tszt.\t0" }, receipt.GetReceiptInputFileLines());
        }

        [Fact]
        public void ConnectionLineGivesSerialOrTcpWithDefaults()
        {
            // A number alone is a serial port and gets 9600 and 5. The fourth field of a serial
            // line is not written back, and a host with a port gets 5 added.
            Assert.IsType<SerialPortConnection>(Parse("3\nE\n").GetConnection());
            Assert.Equal("3\t9600\t5", Parse("3\nE\n").GetConnection().GetReceiptInputFileLine());
            Assert.Equal("2\t19200\t9", Parse("2|19200|9|1\nE\n").GetConnection().GetReceiptInputFileLine());
            Assert.IsType<TcpConnection>(Parse("localhost|8001\nE\n").GetConnection());
            Assert.Equal("localhost\t8001\t5", Parse("localhost|8001\nE\n").GetConnection().GetReceiptInputFileLine());
        }

        [Fact]
        public void LineREndsTheParseWithADiscountOrSurcharge()
        {
            // The line after R is never parsed, so the text that is no element raises no error. An
            // empty last field gives a discount and 2 gives one that is not a discount. With no R
            // line the field stays null.
            SingleReceipt discounted = Parse("1\n+|Chleb|1|2|350\nR|100|\nnot an element\n").ParseReceipt();
            Assert.True(discounted.discountSurcharge.isDiscount);
            Assert.Equal(100, discounted.discountSurcharge.amount);
            Assert.False(Parse("1\n+|Chleb|1|2|350\nR|100|2\n").ParseReceipt().discountSurcharge.isDiscount);
            Assert.Null(Parse("1\n+|Chleb|1|2|350\n").ParseReceipt().discountSurcharge);
        }

        [Fact]
        public void ValuationsAreGroupedByPrescriptionWithTheirComponents()
        {
            // {0} takes the prescription number, so both prescriptions share the same trailing
            // fields.
            const string fields = "|g|0|r|{0}|900|0|masc|100 g|Jan|Anna|Piotr|||";
            Dictionary<string, List<IValuation>> valuations = Parse("1\nA2\nA+|Masc|3|100|0" + string.Format(fields, "RP1") + "\n|Wazelina|90|0|g|300\n|Kwas|10|0|g|200\n"
                + "A+|Apap|3|2|1250" + string.Format(fields, "RP2") + "\nA+|Apap|3|1|1250" + string.Format(fields, "RP1") + "\n").getValuations();
            // Keys come in order of first appearance. RP1 first holds the compound Masc, worth
            // 3.00 + 2.00 = 5.00 from its components at price 0, and then the later Apap. RP2
            // holds two Apap at 12.50, which is 2500.
            Assert.Equal(new[] { "RP1", "RP2" }, valuations.Keys);
            Assert.IsType<CompoundingMedicineValuationDocument>(valuations["RP1"][0]);
            Assert.Equal(500, valuations["RP1"][0].getValue());
            Assert.IsType<MedicineValuationDocument>(valuations["RP1"][1]);
            Assert.Equal(2500, valuations["RP2"][0].getValue());
            // Under A0 the same line yields no valuation.
            Assert.Empty(Parse("1\nA0\nA+|Masc|3|100|0" + string.Format(fields, "RP1") + "\n").getValuations());
        }

        [Fact]
        public void TaxRateLettersZAndRGoBothWays()
        {
            SetTaxRate set = (SetTaxRate)Parse("1\nU|23|8|5|0|Z|R|R\n").ParseOtherOperations();
            Assert.Equal("U\t23\t8\t5\t0\tZ\tR\tR", set.GetReceiptInputFileLine());

            // A new folder is made current so the printer files start from the default rates, and
            // the connection is opened before sending and closed after reading.
            Directory.SetCurrentDirectory(new Printer().folder);
            Elzabdr.CommunicationInit(1, 9600, 5);
            set.SendToPrinter();
            ReadTaxRate read = new ReadTaxRate();
            read.SendToPrinter();
            Elzabdr.CommunicationEnd();
            // Z and R go out as letters and come back as ZWOLNIONA and REZERWA in the report and
            // as exempted and reserve in the XML. The rate 23 comes back as 2300.
            Assert.Equal("2300\t800\t500\t0\tZWOLNIONA\tREZERWA\tREZERWA", read.GetReport().getValueFromOtherData("tax_rates"));
            XElement xml = read.GetXmlAnswer();
            Assert.Equal("2300", (string)xml.Element("A").Attribute("value"));
            Assert.Equal("exempted", (string)xml.Element("E").Attribute("type"));
            Assert.Equal("reserve", (string)xml.Element("G").Attribute("type"));
        }

        [Fact]
        public void QuantityAndPrecisionComeFromDecimalText()
        {
            // The digits become one whole number and the precision counts the places after the
            // separator, which may be a comma or a dot. 4,2505 gives 42505 and 4, while 2 gives 2
            // and 0.
            Assert.Equal(new[] { 42505, 4 }, new[] { SalesDocument.GetQuantityFromString("4,2505"), SalesDocument.GetPrecisionFromString("4,2505") });
            Assert.Equal(new[] { 15, 1 }, new[] { SalesDocument.GetQuantityFromString("1.5"), SalesDocument.GetPrecisionFromString("1.5") });
            Assert.Equal(new[] { 2, 0 }, new[] { SalesDocument.GetQuantityFromString("2"), SalesDocument.GetPrecisionFromString("2") });
            Assert.Throws<ReceiptException>(() => SalesDocument.GetQuantityFromString("x"));
            Assert.Throws<ReceiptException>(() => SalesDocument.GetPrecisionFromString(null));
        }

        [Fact]
        public void AmountsRoundHalfAwayFromZero()
        {
            // A half-way amount rounds up: 1000 × 4.2505 = 4250.5 becomes 4251, not 4250, and the
            // valuation likewise lands on 53.
            Assert.Equal(53, new MedicineValuationDocument("Apap", "tabl", "10", 5, 1, "szt", "J", "A", "P", "RP1", 105, 3, 0).getValue());
            Assert.Equal(4251u, new CurrencyPayment("EUR", 1000, "4.2505").equivalentInBaseCurrency);
        }

        [Fact]
        public void WrittenLinesReadBack()
        {
            // The connection, the EJ line and the element lines as they must be written back. On
            // input the A- line also carries prescription fields, which are not part of the
            // written line.
            const string receipt = "1\t9600\t5\nEJ\n+\tChleb\t1\t2\t350\tszt.\t0\t2\nA-\tApap\t3\t1\t1250\tg\t3\nS\t3\t2\t50\nZ\tButelka\t1\t50\nN\t123\nW\t3\tEUR\t1000\t4.2505\nANULUJ";
            FileParser parser = Parse(receipt.Replace("A-\tApap\t3\t1\t1250\tg\t3", "A-\tApap\t3\t1\t1250\tg\t3\tr\tRP1\t500\t0"));
            // The connection line is written first, followed by the lines of the parsed receipt.
            Assert.Equal(receipt, string.Join("\n", parser.ParseReceipt().GetReceiptInputFileLines(parser.GetConnection())));

            // A detailed F2 invoice over TCP and a short F1 invoice over serial must each read
            // back unchanged.
            foreach (string invoice in new[] { "localhost\t8001\t5\nF2\tFV/2\tFAKTURA\tS\tul. A\t\t\t\t\tJan\tK\tul. B\t\t\t\t\tAdam\t14 dni\tprzelew\t2\t1\n+\tChleb\t1\t2\t350\tszt.\t0",
                "1\t9600\t5\nF1\tFV/1\tFirma\tul. Polna 1\t\t\t\t\t1234567890\n+\tChleb\t1\t2\t350\tszt.\t0" })
            {
                parser = Parse(invoice);
                Assert.Equal(invoice, string.Join("\n", parser.ParseInvoice().GetInvoiceInputFileLines(parser.GetConnection())));
            }

            foreach (string line in new[] { "O\t1", "P\t0\t2026\t1\t2\t2026\t12\t13", "X\t14\t5", "E" })
            {
                // The method is found by name on the operation's runtime type and invoked without
                // arguments.
                IOperationOnPrinter operation = Parse("1\n" + line + "\n").ParseOtherOperations();
                Assert.Equal(line, operation.GetType().GetMethod("GetReceiptInputFileLine").Invoke(operation, null));
            }
        }

        [Fact]
        public void PrinterErrorLeavesItsReport()
        {
            // No connection is opened in this test, so sending fails. The report kept on the
            // object must carry the same number and message, with its no-answer flag false.
            DailyReport report = new DailyReport(true);
            ElzabdrException error = Assert.Throws<ElzabdrException>(() => report.SendToPrinter());
            Assert.Equal(new object[] { error.errorNumber, error.Message, false }, new object[] { report.GetReport().errorNumber, report.GetReport().message, report.GetReport().noAnswer });
            Assert.NotEqual(0, error.errorNumber);
            Assert.NotEqual("", error.Message);

            // Rate field 9 fails at the printer, so the exit code is 1, yet the answer is still a
            // receipt report with error_112 false.
            Printer printer = new Printer().Run("1\n+|Chleb|9|2|350\n");
            Assert.Equal(1, printer.exitCode);
            Assert.Equal("receipt", printer.Value("type"));
            Assert.Equal("false", (string)printer.answer.Element("report").Attribute("error_112"));
        }

        [Fact]
        public void ParseErrorNamesItsLine()
        {
            Exception error = Assert.Throws<ReceiptException>(() => Parse("1\n+|Chleb|1|2|350\nQ\n").ParseReceipt());
            Assert.Equal("Error while parsing input file. Line number 3 doesn't contain an element of receipt", error.InnerException.Message);
            error = Assert.Throws<ReceiptException>(() => Parse("1\nF1|FV|Firma|123\n+|Chleb|1|2|350\nN|123\n").ParseInvoice());
            Assert.Equal("Error while parsing input file. Line number 4 doesn't contain an element of invoice", error.InnerException.Message);
        }
    }
}
