using System;
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    /// <summary>
    /// Ordinary sale or correction line. Amounts are in grosz and the quantity is scaled by
    /// precision.
    /// </summary>
    class ReceiptItem : IReceiptElement
    {
        /* Operacja sprzedaży, korekty, zwrotu */
        /* Wartość brutto towaru/usługi lub korekta w groszach ≤= 999999999 */

        public string name { get; private set; }        /* 40 znaków, ASCII 32-127 */
        public int price { get; private set; }          /* Wartość brutto towaru/usługi lub korekta ≤= 999999999 */
        public int quantity { get; private set; }       /* Ilość towaru/usługi (dla korekty ilość 1) ≤= 999999999 */
        public bool isCorrection { get; private set; }  /* true w przypadku -, false w przypadku + */
        public int taxRate { get; private set; }        /* Numer stawki podatkowej: */
                                                        /* Dla ustawień drukarki: */
                                                        /* 0 = wyłączona */
                                                        /* 1-7 = A-G */
                                                        /* 0 = wyłączona, 1-8 = A-H */
        /* ------------------------------------------ Dla drukarki z podatkiem od sprzedaży TaxPaid: ---------------------------------------- */
        /* Numer stawki podatku: */
        /* 0 = wyłączona */
        /* 1-5 = A-E */
        /* 1-99 = A-CU */
        public int additionalTextType { get; set; }    /* Typ dodatkowego opisu pod pozycją: tu nr można usunąć, bo znamy rodzaj producenta i nie zawsze typ opisu jest potrzebny */
                                                       /* 0 = brak opisu */
                                                       /* 1 = nazwa towaru podaj @ (H2F) */
                                                       /* 2 = ilość szt x cena */
                                                       /* 3 = ilość szt x cena RABAT rabat% */
                                                       /* 4 = prowadź podaj@ (H2F) */
                                                       /* 5 = cena za kg (H2G) */
        public int precision { get; private set; }     /* Precyzja ilości: @0, @1, @2, @3 */
        public string unit { get; private set; }        /* Jednostka, do 5 znaków */

        /// <summary>
        /// The additional text type is appended as an eighth field only when it is non-zero.
        /// </summary>
        public string GetReceiptInputFileLine()
        {
            return ((this.isCorrection ? "-\t" : "+\t") + this.name + "\t" + this.taxRate.ToString() + "\t" + this.quantity.ToString() +
                        "\t" + this.price.ToString() + "\t" + this.unit + "\t" + this.precision.ToString() +
                        (this.additionalTextType != 0 ? "\t" + this.additionalTextType.ToString() : ""));
        }

        public ReceiptItem(string name, int price, int quantity, bool isCorrection,
			int taxRate, int additionalTextTyp, int precision, string unit)
		{
            this.name = name;
            this.price = price;
            this.quantity = quantity;
            this.isCorrection = isCorrection;
            this.taxRate = taxRate;
            this.additionalTextType = additionalTextTyp;
            this.precision = precision;
            this.unit = unit;
        }
		
        public void SendToPrinter() {
            // A correction on an online printer is sent as an advance payment of the computed line
            // value, not as a negative item. Only in that case are additionalTextType and unit not
            // sent.
            if (this.isCorrection == true && Elzabdr.OnlinePrinter()) {
                Elzabdr.AdvancePayment(Elzabdr.CalculateValue(this.quantity, this.precision, this.price), this.taxRate, SalesDocument.ToCurrentCodePage(this.name));
            }
            else {
                // The printer flag is the inverse of isCorrection.
                Elzabdr.ReceiptItemEx
				(Convert.ToInt32(!this.isCorrection), SalesDocument.ToCurrentCodePage(this.name), this.taxRate, this.additionalTextType, this.quantity,
				this.precision, SalesDocument.ToCurrentCodePage(unit), this.price);
            }
        }
    }
}
