/*
 * Holds seven tax rates, sends them to the printer in one call, and can describe them as a "U"
 * input-file line.
 */
using Receipt.ElzabdrModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Receipt
{
    class SetTaxRate : IOperationOnPrinter
    {
        private List<int> taxRates;
        public Report report { get; private set; }

        public SetTaxRate(int[] taxRates) : base()
        {
            // At least seven rates are required. Any rates beyond the seventh are stored but never
            // sent.
            if (taxRates.Length<7)
            {
                throw new ElzabdrException("Błędna ilość stawek podatkowych");
            }
            this.taxRates = taxRates.ToList();
        }

        public void SendToPrinter()
        {
            try
            {
                // PrintControl runs only after SetVAT succeeds. A library error from either call
                // leads to the error report below.
                Elzabdr.SetVAT(taxRates[0], taxRates[1], taxRates[2], taxRates[3], taxRates[4], taxRates[5], taxRates[6]);
                Elzabdr.PrintControl();
                report = new Report(0, "", false, new[]{ Tuple.Create("type", "other_operations") });
            }
            catch (ElzabdrException e)
            {
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            List<string> stringOfTaxRates = new List<string>();
            foreach (int taxRate in taxRates)
            {
                switch (taxRate)
                {
                    case 10000:
                        stringOfTaxRates.Add("Z");
                        break;
                    case 25500:
                        stringOfTaxRates.Add("R");
                        break;
                    default:
                        // Integer division by 100. For example, 2300 gives "23" and 800 gives "8",
                        // so the line for [2300, 800, 500, 0, 10000, 25500, 2300] is
                        // "U\t23\t8\t5\t0\tZ\tR\t23".
                        stringOfTaxRates.Add((taxRate / 100).ToString());
                        break;
                }
            }
            return "U" + "\t" + String.Join("\t", stringOfTaxRates);
        }

        public Report GetReport()
        {
            return report;
        }

        public XElement GetXmlAnswer()
        {
            return null;
        }
    }
}
