/*
 * Reads the printer's tax rates through the library and keeps them as integers. From them it
 * builds either a tab-separated report value or an XML element with one child per rate. Rates
 * 10000 and 25500 are treated as special markers in both outputs instead of as numeric rates.
 */
using Receipt.ElzabdrModule;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Receipt
{
    class ReadTaxRate : IOperationOnPrinter
    {
        private List<int> taxRates;
        public Report report { get; private set; }

        public ReadTaxRate() : base()
        {
            // Stays null until a read succeeds. Both output methods check for null.
            taxRates = null;
        }

        /// <summary>
        /// Joins the rates with tabs and puts no tab after the last one. For example, [2300, 800,
        /// 10000, 25500] gives "2300\t800\tZWOLNIONA\tREZERWA". A null or empty list gives "".
        /// </summary>
        private string TaxRatesToString()
        {
            string output = "";
            if (taxRates == null)
            {
                return output;
            }
            else if (taxRates.Count==0)
            {
                return output;
            }
            else
            {
                for (int i = 0; i < taxRates.Count; i++)
                {
                    switch(taxRates[i])
                    {
                        case 10000:
                            output = output + "ZWOLNIONA";
                            break;
                        case 25500:
                            output = output + "REZERWA";
                            break;
                        default:
                            output = output + taxRates[i].ToString();
                            break;
                    }
                    if (i != taxRates.Count-1)
                    {
                        output = output + "\t";
                    }
                }
                return output;
            }
        }

        public void SendToPrinter()
        {
            try
            {
                // If the read throws, taxRates keeps its previous value, so GetXmlAnswer can still
                // return data from an earlier read.
                taxRates = Elzabdr.ReadVAT();
                report = new Report(0, "", false, new[] { Tuple.Create("type", "read_tax_rates"), Tuple.Create("tax_rates", TaxRatesToString())});
            }
            catch (ElzabdrException e)
            {
                report = new Report(e.errorNumber, e.Message, e.errorNumber == 112, new[] { Tuple.Create("type", "other_operations") });
                throw e;
            }
        }

        public string GetReceiptInputFileLine()
        {
            return null;
        }

        public Report GetReport()
        {
            return report;
        }

        public XElement GetXmlAnswer()
        {
            // Returns null until SendToPrinter has read the rates.
            if (taxRates != null)
            {
                XElement root = new XElement("tax_rates");
                for (int i = 0; i < taxRates.Count; i++)
                {
                    // The element name is a letter taken from the rate's position: index 0 gives
                    // "A" and index 2 gives "C". The order of the list therefore decides which
                    // letter each rate gets.
                    XElement tax_rate = new XElement(((char)('A' + i)).ToString());
                    switch(taxRates[i])
                    {
                        case 10000:
                            tax_rate.Add(new XAttribute("type", "exempted"));
                            break;
                        case 25500:
                            tax_rate.Add(new XAttribute("type", "reserve"));
                            break;
                        default:
                            tax_rate.Add(new XAttribute("type", "value"));
                            tax_rate.Add(new XAttribute("value", taxRates[i].ToString()));
                            break;
                    }
                    root.Add(tax_rate);
                }
                return root;
            }
            else
            {
                return null;
            }
        }
    }
}
