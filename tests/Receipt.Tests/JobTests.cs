/*
 * Runs whole input files through Program.Main by way of the Printer helper, then checks the exit
 * code, the XML answer written to standard output and the text files left in the test's temporary
 * folder. Each test builds a new Printer, so its paper.txt, journal.txt and kept totals start
 * empty. Chained Run calls on one Printer reuse that folder, which is how the daily and period
 * reports see sales from earlier runs. Input fields are written here with '|' and turned into tabs
 * before the file is saved.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Receipt.Tests
{
    /// <summary>
    /// One test a job of ../shared/jobs.md, run through the program's start.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Prescription fields added after a pharmacy line: the leading '|' continues that line's
        /// fields, giving prescription RP1 with the amount 500, which prints as payment 5.00.
        /// </summary>
        private const string Valuation = "|r|RP1|500|0|tabl.|10 szt|Jan|Anna|Piotr|||";

        [Fact]
        public void ConnectsBySerialPortWithDebugModeAndByTcp()
        {
            // The first field 1 with 9600 and 5 opens a serial connection. With the fourth field
            // set, the program writes debug.txt, which must record the CommunicationInit call with
            // those three values.
            Printer printer = new Printer().Run("1|9600|5|1\nE\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Contains("CommunicationInit 1 9600 5", printer.Paper("debug.txt"));
            // A host and port line makes a TCP connection in the same folder, and E alone is a
            // complete job.
            Assert.Equal(0, printer.Run("127.0.0.1|8001\nE\n").exitCode);
        }

        [Fact]
        public void PrintsReceiptWithEveryElement()
        {
            // The culture is switched to pl-PL, whose decimal separator is a comma, so the rates
            // written with a dot, such as 4.2505, must still come out right. The saved value is
            // put back after the run so later tests keep the old culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
            // The cheese line has quantity 1500 with precision 3, so 1.500 kg at 10.00 gives
            // 15.00, and I|50 takes 0.50 off it. The R line ends parsing, so the '+' line after it
            // is never read.
            Printer printer = new Printer().Run("1\n+|Chleb|1|2|350\n+|Żółty ser|2|1500|1000|kg|3\nI|50\nS|3|2|50\nZ|Butelka|1|50\nT\nD|1\n"
                + "N|1234567890\nL|1|Dziekujemy\nC|1|Gotowka|5000|1\nW|1|USD|4.00|100|400|1\nW|2|1000|4300|1|0|1\nW|3|EUR|1000|4.2505\nR|100|1\n+|never read\n");
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(0, printer.exitCode);
            Assert.Equal("receipt", printer.Value("type"));
            string paper = printer.Paper();
            Assert.Contains("Żółty ser  1.500 kg x 10.00 = 15.00 B", paper);
            Assert.Contains("discount -0.50 = 14.50", paper);
            Assert.Contains("PACKAGE RETURN Butelka 1 x 0.50 = -0.50", paper);
            Assert.Contains("1. Dziekujemy", paper);
            // 1000 is 10.00 EUR, and 1000 × 4.2505 = 4250.5, which rounds half away from zero to
            // 42.51.
            Assert.Contains("CASH EUR 10.00 at 4.2505 = 42.51", paper);
            Assert.Contains("SALE A 23.00%  6.68", paper);
            // 21.00 is 7.00 for two loaves plus 14.50 for the cheese after its discount, less the
            // 0.50 package return.
            Assert.Contains("TOTAL PLN 21.00", paper);
            // The journal must match the paper exactly.
            Assert.Equal(paper, printer.Paper("journal.txt"));
        }

        [Fact]
        public void PauseWaitsForTheOperator()
        {
            // K pauses the receipt. The single newline given as standard input is the operator's
            // Enter, and the prompt must reach standard error only once.
            Printer printer = new Printer().Run("1\n+|Chleb|1|1|350\nK\n+|Maslo|1|1|700\n", "\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Single(printer.errorOutput.Split('\n'), line => line.Contains("Enter"));
            // 3.50 plus 7.00, sold on both sides of the pause.
            Assert.Contains("TOTAL PLN 10.50", printer.Paper());
        }

        [Fact]
        public void CorrectionOnOnlinePrinterIsAnAdvancePayment()
        {
            // Runs as a child process so ELZABDR_ONLINE is set only in that process's environment.
            // There the '-' correction prints as an advance payment of -3.50, leaving 7.00 - 3.50
            // = 3.50.
            Printer printer = new Printer().RunProcess("1\n+|Chleb|1|2|350\n-|Chleb|1|1|350\n", "ELZABDR_ONLINE", "1");
            Assert.Equal(0, printer.exitCode);
            Assert.Contains("ADVANCE PAYMENT Chleb  -3.50 A", printer.Paper());
            Assert.Contains("TOTAL PLN 3.50", printer.Paper());
        }

        [Fact]
        public void PrintsPharmacyReceipt()
        {
            // A0 opens a pharmacy receipt. The A+ line sells two at 12.50 and the A- line for one
            // at 12.50 leaves 12.50, while the prescription prints with 500 as 5.00.
            Printer printer = new Printer().Run("1\nA0\nA+|Apap|3|2|1250|opak.|0|r|RP1|500|50%\nA-|Apap|3|1|1250|opak.|0|r|RP1|250|50%\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Contains("prescription r RP1, after refund 5.00, reduction 50%", printer.Paper());
            Assert.Contains("TOTAL PLN 12.50", printer.Paper());
        }

        [Fact]
        public void PrintsPharmacyReceiptFollowedByItsValuation()
        {
            // A1 prints the receipt followed by a valuation, which comes as a second report of
            // type other_operations. 1500 at precision 3 is 1.5 g, and 1.5 × 12.50 = 18.75.
            Printer printer = new Printer().Run("1\nA1\nA+|Apap|3|1500|1250|g|3" + Valuation + "\n");
            Assert.Equal(new[] { "receipt", "other_operations" }, printer.answer.Elements("report").Select(report => (string)report.Element("type")));
            Assert.Contains("TOTAL PLN 18.75", printer.Paper());
            Assert.Contains("price 12.50, value 18.75 C, payment 5.00", printer.Paper());
        }

        [Fact]
        public void PrintsValuationsAlone()
        {
            // A2 prints valuations only. Masc is a compound of RP2 whose components follow on
            // lines with an empty first field, so its value is 3.00 + 2.00 = 5.00. Adding the RP2
            // Apap at 12.50 makes 17.50, and the payments 9.00 and 4.00 make 13.00.
            Printer printer = new Printer().Run("1\nA2\nA+|Masc|3|100|0|g|0|r|RP2|900|0|masc|100 g|Jan|Anna|Piotr|||\n|Wazelina|90|0|g|300\n|Kwas|10|0|g|200\n"
                + "A+|Apap|3|1|1250|szt|0|r|RP2|400|0|tabl|10|Jan|Anna|Piotr|||\nA+|Apap|3|1|1250|szt|0" + Valuation + "\n");
            Assert.Equal(0, printer.exitCode);
            string paper = printer.Paper();
            Assert.Contains("PRESCRIPTION VALUATION RP2", paper);
            Assert.Contains("component Kwas  10 g  2.00", paper);
            Assert.Contains("PRESCRIPTION TOTAL value 17.50, payment 13.00", paper);
            Assert.Contains("MEDICINE VALUATION RP1", paper);
            // No receipt is printed in this mode.
            Assert.DoesNotContain("RECEIPT", paper);
        }

        [Fact]
        public void PrintsShortInvoice()
        {
            // The K pause is answered by the newline given as operator input. R|100| with an empty
            // last field gives a discount of 1.00.
            Printer printer = new Printer().Run("1\nF1|FV/1|Firma|ul. Polna 1|1234567890\nK\n+|Chleb|1|2|350\nR|100|\n", "\n");
            Assert.Equal("FV/1", printer.Value("invoice_number"));
            Assert.Contains("INVOICE FV/1\nBUYER:\nFirma\nul. Polna 1\nNIP 1234567890", printer.Paper());
            Assert.Contains("DISCOUNT 1.00", printer.Paper());
        }

        [Fact]
        public void PrintsDetailedInvoice()
        {
            // F2 carries the title, seller and buyer blocks, signers, terms and the copy count 2,
            // all in one line.
            Printer printer = new Printer().Run("1\nF2|FV/2|FAKTURA|Sprzedawca|ul. A|||||Jan K|Kupiec|ul. B|||||Adam N|14 dni|przelew|2|1\n+|Chleb|1|2|350\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Contains("FAKTURA, copies: 2\nSELLER:\nSprzedawca\nul. A\nBUYER:\nKupiec", printer.Paper());
            Assert.Contains("signatures: seller Jan K ......  buyer Adam N ......", printer.Paper());
        }

        [Fact]
        public void DailyReportPrintsAndZeroesTheTotals()
        {
            // The second Run reuses the folder, so O|1 reports the 7.00 sold in the first run. The
            // later V read must find every totalizer back at zero.
            Printer printer = new Printer().Run("1\n+|Chleb|1|2|350\n").Run("1\nO|1\n");
            Assert.Contains("DAILY REPORT", printer.Paper());
            Assert.Contains("A 23.00%  7.00", printer.Paper());
            Assert.Equal("0\t0\t0\t0\t0\t0\t0", printer.Run("1\nV\n").Value("totalizers"));
        }

        [Fact]
        public void PeriodReportSumsTheDailyReports()
        {
            // Two O|0 daily reports close 7.00 and 3.50 separately.
            Printer printer = new Printer().Run("1\n+|Chleb|1|2|350\n").Run("1\nO|0\n").Run("1\n+|Chleb|1|1|350\n").Run("1\nO|0\n");
            // The date is written with '|' so each part becomes its own field. P then spans today
            // to today and must count both reports and sum them to 10.50.
            string today = System.DateTime.Now.ToString("yyyy|M|d");
            printer.Run("1\nP|1|" + today + "|" + today + "\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Contains("daily reports: 2\nA 23.00%  10.50", printer.Paper());
        }

        [Fact]
        public void ResumesPrinting()
        {
            // E alone is an other operation, and it leaves a resume mark on the paper.
            Printer printer = new Printer().Run("1\nE\n");
            Assert.Equal("other_operations", printer.Value("type"));
            Assert.Contains("[printing resumed]", printer.Paper());
        }

        [Fact]
        public void SetsTaxRates()
        {
            // U needs all seven rates. Percentages come back in hundredths, and Z and R come back
            // as ZWOLNIONA and REZERWA.
            Printer printer = new Printer().Run("1\nU|22|7|5|0|Z|R|R\n");
            Assert.Equal(0, printer.exitCode);
            Assert.Equal("2200\t700\t500\t0\tZWOLNIONA\tREZERWA\tREZERWA", printer.Run("1\nV\n").Value("tax_rates"));
        }

        [Fact]
        public void SetsThePrinterClock()
        {
            // X sets hours and minutes, so the time part of date_time must read 14:05.
            Printer printer = new Printer().Run("1\nX|14|5\n").Run("1\nV\n");
            Assert.EndsWith("\t14:05", printer.Value("date_time"));
        }

        [Fact]
        public void ReadsPrinterData()
        {
            // A new folder starts with the rates 23, 8, 5 and 0 given in hundredths. The Chleb
            // line with rate field 2 puts 700 into the second totalizer.
            Printer printer = new Printer().Run("1\n+|Chleb|2|2|350\n").Run("1\nV\n");
            Assert.Equal("read_data_for_v_operation", printer.Value("type"));
            Assert.Equal("2300\t800\t500\t0\tZWOLNIONA\tREZERWA\tREZERWA", printer.Value("tax_rates"));
            Assert.Equal("STD 00000001", printer.Value("unique_number"));
            // Only the date part is checked, against today.
            Assert.Equal(System.DateTime.Now.ToString("yy.MM.dd"), printer.Value("date_time").Split('\t')[0]);
            Assert.Equal("0\t700\t0\t0\t0\t0\t0", printer.Value("totalizers"));
        }

        /// <summary>
        /// Each bad input must exit with 1, put its message in the error element and leave no
        /// paper. The cases are an empty instruction line, an unknown Q line, three tax rates
        /// instead of seven, and a host with no port.
        /// </summary>
        [Theory]
        [InlineData("1\n\n", "The input file holds no instruction line")]
        [InlineData("1\nQ\n", "Line number 2 contain inproper element")]
        [InlineData("1\nU|23|8|5\n", "Błędna ilość stawek podatkowych")]
        [InlineData("localhost\nE\n", "Check connection parameters")]
        public void RefusesBadInput(string input, string message)
        {
            Printer printer = new Printer().Run(input);
            Assert.Equal(1, printer.exitCode);
            Assert.Contains(printer.answer.Element("error").Elements("message"), element => element.Value.Contains(message));
            Assert.Equal("", printer.Paper());
        }

        [Fact]
        public void RefusesAPortWhereNoPrinterAnswers()
        {
            // Nothing answers on port 2 or at otherhost, so both runs must end with error 112
            // flagged as no answer.
            Printer printer = new Printer().Run("2\n+|Chleb|1|2|350\n");
            Assert.Equal(1, printer.exitCode);
            XElementAssert(printer, "112", "the printer does not answer", "true");
            Assert.Equal(1, printer.Run("otherhost|8001\nE\n").exitCode);
            XElementAssert(printer, "112", "the printer does not answer", "true");
        }

        /// <summary>
        /// Compares the first report's error number, message and error_112 flag, in that order.
        /// </summary>
        private static void XElementAssert(Printer printer, string number, string message, string noAnswer)
        {
            var report = printer.answer.Element("report");
            Assert.Equal(new[] { number, message, noAnswer }, new[] { "error_number", "message", "error_112" }.Select(name => (string)report.Attribute(name)));
        }
    }
}
