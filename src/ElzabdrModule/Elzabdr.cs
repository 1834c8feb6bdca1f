/*
 * Wraps the printer driver's native exports as static C# calls and turns the driver's numeric
 * return codes into exceptions. The nested Driver class holds the raw P/Invoke declarations. Each
 * public method passes its arguments through, sometimes with a fixed value such as the 0 in
 * ReceiptEnd, and hands the return code to Check; on any non-zero code, Check asks the driver for
 * its message and throws. Methods that read text allocate a StringBuilder for the driver to fill,
 * and turn it into a string only after Check passes. CalculateValue is the one member that never
 * calls the driver. No state is kept here, so any order between calls is up to the callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Receipt.ElzabdrModule
{
    /// <summary>
    /// The project's wrapper of the printer maker's driver library. Each member calls one export
    /// of the driver and turns a non-zero return code into an ElzabdrException that carries the
    /// code and the driver's own message for it.
    /// </summary>
    static class Elzabdr
    {
        /// <summary>
        /// Capacity of the text buffers handed to the driver: the error message in Check, the
        /// clock, unique number and totals in ReadText, and the lower bound for the conversion
        /// buffer.
        /// </summary>
        private const int TextLength = 256;

        /// <summary>
        /// The driver's exports. "elzabdr" finds elzabdr.dll on Windows and libelzabdr.so elsewhere.
        /// </summary>
        private static class Driver
        {
            private const string Library = "elzabdr";

            /// <summary>
            /// Every import uses StdCall and sets no CharSet, so string and StringBuilder arguments
            /// use the default ANSI marshalling. Check treats a return of 0 as success and any
            /// other value as an error code.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CommunicationInit(int port, int speed, int timeout);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CommunicationInit2(string ip, int port, int timeout);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CommunicationEnd();
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int SetDebugMode();
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ClearDebugMode();
            /// <summary>
            /// Fills the buffer with the driver's text for an error code. Only Check calls it.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pErrMessage(int code, StringBuilder message);
            /// <summary>
            /// Rewrites the buffer's text in place. That is why the wrapper passes a StringBuilder
            /// sized larger than the input rather than a string.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ConvertCStringFromCP1250ToCodePage(StringBuilder text);
            /// <summary>
            /// Reports the printer's state through the out value. The wrapper reads any non-zero
            /// value as true.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int OnlinePrinter(out int online);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReceiptBegin(int onlyToEJ);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pReceiptItemEx(int sale, string name, int rate, int textType, int quantity, int precision, string unit, int price);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PharmacyReceiptItem(int sale, string name, int rate, int quantity, int precision, string unit, int price, string prescriptionKind, string prescriptionNumber, int valueAfterRefund, string valueReduction);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AdvancePayment(int value, int rate, string name);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int DiscountOrSurcharge(int isDiscount, int amount);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PercentDiscountOrSurcharge(int isDiscount, int amount);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PackageItem(int param, int number, int quantity, int price);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PackageItemWithName(int param, string name, int quantity, int price);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PrintSubtotal();
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int OpenDrawer(int number);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReceiptPurchaserNIP(string nip);
            /// <summary>
            /// Besides the return code, it gives back a count through freeLines, which the
            /// FillLines wrapper returns to its caller.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pFillLines(int number, string line, out int freeLines);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pFillPayment(int number, string name, int total, int change);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CurrencyPayment1(string currencyName, string exchangeRate, int quantity, int subtotal, int sendNow);
            /// <summary>
            /// These amounts are unsigned, unlike the int amounts elsewhere. The wrappers therefore
            /// take uint, and a negative value cannot reach the driver without an explicit cast.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CurrencyPayment2(uint value, uint equivalent, int change, int changeInAdditionalCurrency, int sendNow);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AdditionalCurrencyPayment(int isChange, string currencyName, uint value, int rate, int ratePrecision, uint equivalent);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReceiptCancel();
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReceiptEnd(int discount);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReceiptEndEx(int amount, int mode);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PrintControl(int beforePrinting);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int InvoiceBegin(string number, string name1, string name2, string name3, string name4, string name5, string name6, string nip);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int InvoiceBeginEx(string number, string type, int copies, int printSignatureFields, string seller1, string seller2, string seller3, string seller4, string seller5, string seller6, string sellerSignature, string buyer1, string buyer2, string buyer3, string buyer4, string buyer5, string buyer6, string buyerSignature, string paymentDeadline, string paymentForm);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int MedicineValuation(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, string accepted, string prepared, string released, string prescription, int price, int rate, int payment, string line1, string line2, string line3);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CompoundingMedicineValuationBegin(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, string accepted, string prepared, string released, string prescription);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AddMedicineComponent(string name, int quantity, int decimalPoint, string unit, int value);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int CompoundingMedicineValuationEnd(int value, int rate, int payment, string line1, string line2, string line3);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PrescriptionValuationBegin(string accepted, string prepared, string released, string prescription);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AddMedicineValuation(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, int price, int rate, int payment);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AddCompoundingMedicineValuationBegin(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int AddCompoundingMedicineValuationEnd(int value, int rate, int payment);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PrescriptionValuationEnd(int value, int payment, string line1, string line2, string line3);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PrintResume();
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int DailyReport(int unconditionally);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int PeriodReport(int fiscal, int year1, int month1, int day1, int year2, int month2, int day2);
            /// <summary>
            /// Takes seven rates, a to g, and writes a count back through the out value. The SetVAT
            /// wrapper discards that count.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int SetVAT(out int count, int a, int b, int c, int d, int e, int f, int g);
            /// <summary>
            /// Writes all seven rate slots plus a separate count, which ReadVAT uses to trim the
            /// list it returns.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ReadVAT(out int count, out int a, out int b, out int c, out int d, out int e, out int f, out int g);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int ChangeTime(int hour, int minute);
            /// <summary>
            /// The three reads below fill a caller-supplied buffer and share the ReadText helper,
            /// which allocates that buffer with TextLength characters.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pReadClock(StringBuilder clock);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pReadUniqueNumber(StringBuilder number);
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)] public static extern int pReadTotal(StringBuilder totals);
        }

        /// <summary>
        /// Throws the driver's error for a non-zero return code.
        /// </summary>
        private static void Check(int code)
        {
            // Zero is the only success code. Every other value, negative ones included, ends in an
            // exception, so a wrapper that returns normally means the export reported success.
            if (code != 0)
            {
                // The exception's message is whatever the driver wrote into this buffer, and it is
                // empty if the driver wrote nothing.
                StringBuilder message = new StringBuilder(TextLength);
                Driver.pErrMessage(code, message);
                // The raw code stays in errorNumber, so callers can test for a specific code
                // without parsing the message. The reports do this for 112.
                throw new ElzabdrException(code, message.ToString());
            }
        }

        /// <summary>
        /// These connection calls and the two debug switches after them are plain pass-throughs:
        /// the arguments go through unchanged and only the return code is checked.
        /// </summary>
        public static void CommunicationInit(int port, int speed, int timeout) { Check(Driver.CommunicationInit(port, speed, timeout)); }
        public static void CommunicationInit2(string ip, int port, int timeout) { Check(Driver.CommunicationInit2(ip, port, timeout)); }
        public static void CommunicationEnd() { Check(Driver.CommunicationEnd()); }
        public static void SetDebugMode() { Check(Driver.SetDebugMode()); }
        public static void ClearDebugMode() { Check(Driver.ClearDebugMode()); }

        public static string ConvertCStringFromCP1250ToCodePage(string text)
        {
            // The buffer starts with the input text. Its capacity is four characters per input
            // character plus one, but never less than TextLength; a 100-character text gives
            // max(256, 401) = 401. A null text throws NullReferenceException at text.Length,
            // before the driver is called.
            StringBuilder converted = new StringBuilder(text, Math.Max(TextLength, 4 * text.Length + 1));
            Check(Driver.ConvertCStringFromCP1250ToCodePage(converted));
            // The result is read from the same buffer only after Check passes, so a failed
            // conversion returns nothing.
            return converted.ToString();
        }

        public static bool OnlinePrinter()
        {
            int online;
            Check(Driver.OnlinePrinter(out online));
            // Any non-zero out value counts as online, not only 1.
            return online != 0;
        }

        /// <summary>
        /// The line value: price × quantity ÷ 10^precision, rounded half away from zero.
        /// </summary>
        public static int CalculateValue(int quantity, int precision, int price)
        {
            // The quantity is scaled in double before multiplying. For example, quantity 1500,
            // precision 3 and price 250 give 1.5 × 250 = 375. A half rounds away from zero:
            // quantity 5, precision 1 and price 5 give 2.5, which returns 3, and -2.5 would return
            // -3.
            return (int)Math.Round(price * (quantity / Math.Pow(10, precision)), MidpointRounding.AwayFromZero);
        }

        public static void ReceiptBegin(int onlyToEJ) { Check(Driver.ReceiptBegin(onlyToEJ)); }
        /// <summary>
        /// The wrapper's name drops the export's leading p. The same holds for FillLines,
        /// FillPayment and the three reads that go through ReadText.
        /// </summary>
        public static void ReceiptItemEx(int sale, string name, int rate, int textType, int quantity, int precision, string unit, int price) { Check(Driver.pReceiptItemEx(sale, name, rate, textType, quantity, precision, unit, price)); }
        public static void PharmacyReceiptItem(int sale, string name, int rate, int quantity, int precision, string unit, int price, string prescriptionKind, string prescriptionNumber, int valueAfterRefund, string valueReduction) { Check(Driver.PharmacyReceiptItem(sale, name, rate, quantity, precision, unit, price, prescriptionKind, prescriptionNumber, valueAfterRefund, valueReduction)); }
        public static void AdvancePayment(int value, int rate, string name) { Check(Driver.AdvancePayment(value, rate, name)); }
        public static void DiscountOrSurcharge(int isDiscount, int amount) { Check(Driver.DiscountOrSurcharge(isDiscount, amount)); }
        public static void PercentDiscountOrSurcharge(int isDiscount, int amount) { Check(Driver.PercentDiscountOrSurcharge(isDiscount, amount)); }
        public static void PackageItem(int param, int number, int quantity, int price) { Check(Driver.PackageItem(param, number, quantity, price)); }
        public static void PackageItemWithName(int param, string name, int quantity, int price) { Check(Driver.PackageItemWithName(param, name, quantity, price)); }
        public static void PrintSubtotal() { Check(Driver.PrintSubtotal()); }
        public static void OpenDrawer(int number) { Check(Driver.OpenDrawer(number)); }
        public static void ReceiptPurchaserNIP(string nip) { Check(Driver.ReceiptPurchaserNIP(nip)); }

        public static int FillLines(int number, string line)
        {
            int freeLines;
            // freeLines is returned only when Check passes. On an error, the exception replaces
            // the count.
            Check(Driver.pFillLines(number, line, out freeLines));
            return freeLines;
        }

        public static void FillPayment(int number, string name, int total, int change) { Check(Driver.pFillPayment(number, name, total, change)); }
        public static void CurrencyPayment1(string currencyName, string exchangeRate, int quantity, int subtotal, int sendNow) { Check(Driver.CurrencyPayment1(currencyName, exchangeRate, quantity, subtotal, sendNow)); }
        public static void CurrencyPayment2(uint value, uint equivalent, int change, int changeInAdditionalCurrency, int sendNow) { Check(Driver.CurrencyPayment2(value, equivalent, change, changeInAdditionalCurrency, sendNow)); }
        public static void AdditionalCurrencyPayment(int isChange, string currencyName, uint value, int rate, int ratePrecision, uint equivalent) { Check(Driver.AdditionalCurrencyPayment(isChange, currencyName, value, rate, ratePrecision, equivalent)); }
        public static void ReceiptCancel() { Check(Driver.ReceiptCancel()); }
        /// <summary>
        /// Always passes 0 as the export's discount argument, so callers cannot set it through this
        /// method.
        /// </summary>
        public static void ReceiptEnd() { Check(Driver.ReceiptEnd(0)); }
        public static void ReceiptEndEx(int amount, int mode) { Check(Driver.ReceiptEndEx(amount, mode)); }
        /// <summary>
        /// With no argument, the export gets 0.
        /// </summary>
        public static void PrintControl(int beforePrinting = 0) { Check(Driver.PrintControl(beforePrinting)); }

        public static void InvoiceBegin(string number, string name1, string name2, string name3, string name4, string name5, string name6, string nip) { Check(Driver.InvoiceBegin(number, name1, name2, name3, name4, name5, name6, nip)); }

        public static void InvoiceBeginEx(string number, string type, int copies, int printSignatureFields, string seller1, string seller2, string seller3, string seller4, string seller5, string seller6, string sellerSignature,
            string buyer1, string buyer2, string buyer3, string buyer4, string buyer5, string buyer6, string buyerSignature, string paymentDeadline, string paymentForm)
        {
            // All twenty arguments are positional. Swapping two of the seller or buyer strings
            // here would compile and misplace the text on the invoice without any error.
            Check(Driver.InvoiceBeginEx(number, type, copies, printSignatureFields, seller1, seller2, seller3, seller4, seller5, seller6, sellerSignature,
                buyer1, buyer2, buyer3, buyer4, buyer5, buyer6, buyerSignature, paymentDeadline, paymentForm));
        }

        public static void MedicineValuation(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, string accepted, string prepared, string released, string prescription, int price, int rate, int payment, string line1, string line2, string line3)
        {
            Check(Driver.MedicineValuation(name, formAndDose, packageContent, quantity, decimalPoint, unit, accepted, prepared, released, prescription, price, rate, payment, line1, line2, line3));
        }

        /// <summary>
        /// The Begin, Add and End valuation calls from here down are separate pass-throughs. This
        /// class does not track which Begin is open, so pairing them correctly is left to the
        /// caller.
        /// </summary>
        public static void CompoundingMedicineValuationBegin(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, string accepted, string prepared, string released, string prescription)
        {
            Check(Driver.CompoundingMedicineValuationBegin(name, formAndDose, packageContent, quantity, decimalPoint, unit, accepted, prepared, released, prescription));
        }

        public static void AddMedicineComponent(string name, int quantity, int decimalPoint, string unit, int value) { Check(Driver.AddMedicineComponent(name, quantity, decimalPoint, unit, value)); }
        public static void CompoundingMedicineValuationEnd(int value, int rate, int payment, string line1, string line2, string line3) { Check(Driver.CompoundingMedicineValuationEnd(value, rate, payment, line1, line2, line3)); }
        public static void PrescriptionValuationBegin(string accepted, string prepared, string released, string prescription) { Check(Driver.PrescriptionValuationBegin(accepted, prepared, released, prescription)); }
        public static void AddMedicineValuation(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit, int price, int rate, int payment) { Check(Driver.AddMedicineValuation(name, formAndDose, packageContent, quantity, decimalPoint, unit, price, rate, payment)); }
        public static void AddCompoundingMedicineValuationBegin(string name, string formAndDose, string packageContent, int quantity, int decimalPoint, string unit) { Check(Driver.AddCompoundingMedicineValuationBegin(name, formAndDose, packageContent, quantity, decimalPoint, unit)); }
        public static void AddCompoundingMedicineValuationEnd(int value, int rate, int payment) { Check(Driver.AddCompoundingMedicineValuationEnd(value, rate, payment)); }
        public static void PrescriptionValuationEnd(int value, int payment, string line1, string line2, string line3) { Check(Driver.PrescriptionValuationEnd(value, payment, line1, line2, line3)); }

        public static void PrintResume() { Check(Driver.PrintResume()); }
        public static void DailyReport(int unconditionally) { Check(Driver.DailyReport(unconditionally)); }
        /// <summary>
        /// The period's start and end arrive as six separate ints and are passed on without any
        /// date check.
        /// </summary>
        public static void PeriodReport(int fiscal, int year1, int month1, int day1, int year2, int month2, int day2) { Check(Driver.PeriodReport(fiscal, year1, month1, day1, year2, month2, day2)); }

        public static void SetVAT(int a, int b, int c, int d, int e, int f, int g)
        {
            int count;
            // The count the driver writes back is dropped; only the return code reaches Check.
            Check(Driver.SetVAT(out count, a, b, c, d, e, f, g));
        }

        public static List<int> ReadVAT()
        {
            int count;
            // One slot per out parameter. Passing out on array elements gives the driver each
            // element's own storage.
            int[] rates = new int[7];
            Check(Driver.ReadVAT(out count, out rates[0], out rates[1], out rates[2], out rates[3], out rates[4], out rates[5], out rates[6]));
            // count trims the seven slots: 5 keeps the first five rates, and 9 is clamped to 7. A
            // negative count makes GetRange throw ArgumentOutOfRangeException.
            return new List<int>(rates).GetRange(0, Math.Min(count, rates.Length));
        }

        public static void ChangeTime(int hour, int minute) { Check(Driver.ChangeTime(hour, minute)); }

        /// <summary>
        /// The printer's clock, which the driver gives as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static DateTime ReadClock()
        {
            // With the invariant culture, ParseExact throws FormatException, not ElzabdrException,
            // when the text does not match the pattern exactly, for example when the driver leaves
            // it empty.
            return DateTime.ParseExact(ReadText(Driver.pReadClock), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number is returned exactly as the driver wrote it, unparsed.
        /// </summary>
        public static string ReadUniqueNumber() { return ReadText(Driver.pReadUniqueNumber); }

        /// <summary>
        /// The totals per tax rate since the last daily report, in grosz, separated by tabs.
        /// </summary>
        public static string ReadTotal() { return ReadText(Driver.pReadTotal); }

        /// <summary>
        /// The method groups pReadClock, pReadUniqueNumber and pReadTotal each convert to this
        /// Func. All three reads therefore share one path: allocate, call, check, convert.
        /// </summary>
        private static string ReadText(Func<StringBuilder, int> read)
        {
            StringBuilder text = new StringBuilder(TextLength);
            Check(read(text));
            return text.ToString();
        }
    }
}
