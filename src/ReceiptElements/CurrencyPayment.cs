using System;
using System.Globalization;
using Receipt.ElzabdrModule;

namespace Receipt.ReceiptElements
{
    /// <summary>
    /// One class with three payment kinds chosen by the constructor used. paymentType fixes which
    /// fields are set and which printer call SendToPrinter makes.
    /// </summary>
    class CurrencyPayment : IReceiptElement
    {
        public int paymentType { get; private set; }                /* 1:gotowka w walucie dodatkowej, 2:gotowka, 3:gotowka w walucie obcej */
        /* Parametry gotowka w walucie dodatkowej */
        public string currencyName { get; private set; }            /* Nazwa lub symbol waluty */
        public string exchangeRate { get; private set; }            /* Kurs wymiany od 0.0001 */
        public int quantity { get; private set; }                   /* Ilosc waluty dodatkowej */
        public int subtotal { get; private set; }                   /* Wartosc w walucie bazowej */
        /* Parametry gotowka */
        public bool sendNow { get; private set; }                   /* Potwierdzenie wykonania operacji */
        public uint valueInAdditionalCurrency { get; private set; } /* Wartość w walucie dodatkowej, otrzymaną od klienta zaokrąglona do 1 grosza */
        public uint equivalentInBaseCurrency { get; private set; }  /* Równowartość podana przez kasjera w walucie krajowej Range(1,999999999) */
        public int change { get; private set; }                     /* Numer formy płatności: */
                                                                    /* 0 = nieaktywne */
                                                                    /* 1-56 = gotówka */
                                                                    /* 57-64 = karta */
                                                                    /* 65-72 = bon */
                                                                    /* 73-80 = czek */
                                                                    /* 81-96 = forma płatności */
        public bool isChangeInAdditionalCurrency { get; private set; }     /* true jeżeli reszta będzie w walucie dodatkowej */
        /* Parametry gotowka w walucie obcej */
        public bool isChange { get; private set; }                  /* true jeżeli dodajemy jako reszte */

        /// <summary>
        /// Kind 1. Only currencyName, exchangeRate, quantity, subtotal and sendNow are set; the
        /// other fields keep their defaults.
        /// </summary>
        public CurrencyPayment(string currencyName, string exchangeRate, int quantity, int subtotal, bool sendNow) {
            this.paymentType = 1;
            this.currencyName = currencyName;
            this.exchangeRate = exchangeRate;
            this.quantity = quantity;
            this.subtotal = subtotal;
            this.sendNow = sendNow;
        }

        /// <summary>
        /// Kind 2. The currency name and exchange rate stay null.
        /// </summary>
        public CurrencyPayment(uint valueInAdditionalCurrency, uint equivalentInBaseCurrency, int change, bool isChangeInAdditionalCurrency, bool sendNow) {
            this.paymentType = 2;
            this.valueInAdditionalCurrency = valueInAdditionalCurrency;
            this.equivalentInBaseCurrency = equivalentInBaseCurrency;
            this.change = change;
            this.isChangeInAdditionalCurrency = isChangeInAdditionalCurrency;
            this.sendNow = sendNow;
        }

        /// <summary>
        /// Kind 3. The base-currency equivalent is derived as value times rate, with halves rounded
        /// away from zero. For example, 1000 at rate "4.2505" gives 4250.5, which becomes 4251.
        /// The rate's decimal separator may be ',' or '.', whatever the current culture.
        /// </summary>
        public CurrencyPayment(string currencyName, uint valueInAdditionalCurrency, string exchangeRate, bool isChange = false) {
            this.paymentType = 3;
            this.currencyName = currencyName;
            this.valueInAdditionalCurrency = valueInAdditionalCurrency;
            this.exchangeRate = exchangeRate;
            this.isChange = isChange;
            this.equivalentInBaseCurrency = (uint)Math.Round((this.valueInAdditionalCurrency * Double.Parse(exchangeRate.Replace(',', '.'), CultureInfo.InvariantCulture)), MidpointRounding.AwayFromZero);
        }

        public void SendToPrinter() {
            // Any other paymentType sends nothing; the constructors only set 1, 2 or 3.
            switch (this.paymentType) {              
                case 1:
                    Elzabdr.CurrencyPayment1(this.currencyName, this.exchangeRate, this.quantity, this.subtotal, Convert.ToInt32(this.sendNow));
                    break;
                case 2:
                    Elzabdr.CurrencyPayment2(this.valueInAdditionalCurrency, this.equivalentInBaseCurrency, this.change, Convert.ToInt32(this.isChangeInAdditionalCurrency), Convert.ToInt32(this.sendNow));
                    break;
                case 3:
                    // The rate string is split by helpers into a quantity and a precision for the
                    // printer.
                    Elzabdr.AdditionalCurrencyPayment(Convert.ToInt32(this.isChange), SalesDocument.ToCurrentCodePage(this.currencyName), this.valueInAdditionalCurrency, SalesDocument.GetQuantityFromString(this.exchangeRate), SalesDocument.GetPrecisionFromString(this.exchangeRate), this.equivalentInBaseCurrency);
                    break;
            }
        }

        public string GetReceiptInputFileLine() {
            // Only kind 3 has an input-file form, "W\t3\t..."; kinds 1 and 2 return an empty
            // string.
            if (this.paymentType == 3)
                return ("W\t3" + "\t" + this.currencyName + "\t" + this.valueInAdditionalCurrency.ToString() + "\t" + this.exchangeRate);
            return "";
        }
    }
}
