/*
 * Stand-in for the fiscal printer's driver library (elzabdr) and for the printer itself.
 * It is not the maker's code: it exports the functions that Receipt.ElzabdrModule.Elzabdr
 * imports and does the printer's work plainly, so that the program runs where neither the
 * Windows driver nor a printer can be had.
 *
 * Settings, read from the environment: ELZABDR_DIR (folder of paper and memory, default "."),
 * ELZABDR_COM (serial port of the printer, default 1), ELZABDR_TCP_PORT (TCP port at localhost,
 * default 8001), ELZABDR_ONLINE=1 (an online model), ELZABDR_UNIQUE_NUMBER.
 * Every printout is appended to paper.txt and to journal.txt (a receipt for the journal only
 * goes there alone); debug mode writes each call to debug.txt; memory.txt keeps the printer's
 * memory. 0 means done, any other return is an error code (see pErrMessage).
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { E_COMMUNICATION = 1, E_NO_DOCUMENT, E_DOCUMENT_OPEN, E_TAX_RATE, E_DRAWER, E_TIME, E_BUSY,
       E_COMPONENT, E_PERIOD, E_MEMORY, E_NO_ANSWER = 112 };
static const char *messages[] = { "", "communication with the printer has not started",
    "no document, item or valuation is open for this call", "a document is already open",
    "tax rate number outside 1-7", "drawer number outside 1-4", "time outside 0-23 h, 0-59 min",
    "not allowed while a document is open", "component outside a compounded valuation",
    "the period starts after its end", "the printer's memory cannot be read or written" };

enum { NONE, RECEIPT, INVOICE, COMPOUND, PRESCRIPTION, PRESCRIPTION_COMPOUND };
static int connected, debug, state, journalOnly, lastRate, giveChange, usedLines;
static long document[7], lastValue, packages, paid;

#define MAX_DAYS 4000
static int rates[7], days, day[MAX_DAYS];
static long clockOffset, totals[7], counter, dayTotals[MAX_DAYS][7];

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

static FILE *open_file(const char *name, const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", setting("ELZABDR_DIR", "."), name);
    return fopen(path, mode);
}

static void trace(const char *format, ...)
{
    FILE *f;
    va_list args;
    if (!debug || !(f = open_file("debug.txt", "a"))) return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

/* Logs the call in debug mode; a printer call before communication starts is refused. */
#define CALL(...) do { trace(__VA_ARGS__); if (!connected) return E_COMMUNICATION; } while (0)
#define NEED(condition, error) do { if (!(condition)) return error; } while (0)
#define SALE_OPEN (state == RECEIPT || state == INVOICE)
#define RATE_OK(rate) ((rate) >= 1 && (rate) <= 7)

static void print(const char *format, ...)
{
    const char *files[] = { "journal.txt", "paper.txt" };
    for (int i = 0; i < (journalOnly ? 1 : 2); i++) {
        FILE *f = open_file(files[i], "a");
        va_list args;
        if (!f) continue;
        va_start(args, format);
        vfprintf(f, format, args);
        va_end(args);
        fputc('\n', f);
        fclose(f);
    }
}

/* Amounts in grosz and quantities with their precision, as text (a ring of buffers). */
static const char *decimal(long value, int precision)
{
    static char ring[16][32];
    static int next;
    char *text = ring[next++ % 16];
    long scale = 1, magnitude = labs(value);
    for (int i = 0; i < precision; i++) scale *= 10;
    if (precision == 0) snprintf(text, 32, "%ld", value);
    else snprintf(text, 32, "%s%ld.%0*ld", value < 0 ? "-" : "", magnitude / scale, precision, magnitude % scale);
    return text;
}
#define MONEY(value) decimal(value, 2)

static const char *rate_text(int rate)
{
    static char text[32];
    if (rates[rate - 1] == 10000) return "exempt";
    if (rates[rate - 1] == 25500) return "reserve";
    snprintf(text, sizeof text, "%s%%", decimal(rates[rate - 1], 2));
    return text;
}

/* price × quantity ÷ 10^precision, rounded half away from zero. */
static long line_value(long price, long quantity, int precision)
{
    long product = price * quantity, scale = 1;
    for (int i = 0; i < precision; i++) scale *= 10;
    long rounded = (2 * labs(product) + scale) / (2 * scale);
    return product < 0 ? -rounded : rounded;
}

static time_t printer_time(void)
{
    return time(NULL) + clockOffset;
}

static int printer_date(void)
{
    time_t now = printer_time();
    struct tm *t = localtime(&now);
    return (t->tm_year + 1900) * 10000 + (t->tm_mon + 1) * 100 + t->tm_mday;
}

static void load(void)
{
    static const int fresh[7] = { 2300, 800, 500, 0, 10000, 25500, 25500 };
    char key[16];
    FILE *f = open_file("memory.txt", "r");
    memcpy(rates, fresh, sizeof rates);
    memset(totals, 0, sizeof totals);
    clockOffset = counter = days = 0;
    if (!f) return;
    while (fscanf(f, "%15s", key) == 1) {
        if (!strcmp(key, "rates")) for (int i = 0; i < 7; i++) fscanf(f, "%d", &rates[i]);
        else if (!strcmp(key, "clock")) fscanf(f, "%ld", &clockOffset);
        else if (!strcmp(key, "totals")) for (int i = 0; i < 7; i++) fscanf(f, "%ld", &totals[i]);
        else if (!strcmp(key, "counter")) fscanf(f, "%ld", &counter);
        else if (!strcmp(key, "daily") && days < MAX_DAYS) {
            fscanf(f, "%d", &day[days]);
            for (int i = 0; i < 7; i++) fscanf(f, "%ld", &dayTotals[days][i]);
            days++;
        }
    }
    fclose(f);
}

static int save(void)
{
    FILE *f = open_file("memory.txt", "w");
    if (!f) return E_MEMORY;
    fprintf(f, "rates");
    for (int i = 0; i < 7; i++) fprintf(f, " %d", rates[i]);
    fprintf(f, "\nclock %ld\ntotals", clockOffset);
    for (int i = 0; i < 7; i++) fprintf(f, " %ld", totals[i]);
    fprintf(f, "\ncounter %ld\n", counter);
    for (int d = 0; d < days; d++) {
        fprintf(f, "daily %d", day[d]);
        for (int i = 0; i < 7; i++) fprintf(f, " %ld", dayTotals[d][i]);
        fputc('\n', f);
    }
    return fclose(f) == 0 ? 0 : E_MEMORY;
}

static void print_lines(const char *line1, const char *line2, const char *line3)
{
    const char *lines[] = { line1, line2, line3 };
    for (int i = 0; i < 3; i++) if (lines[i] && *lines[i]) print("%s", lines[i]);
}

/* Every document and report is numbered and dated at its end. */
static int document_end(void)
{
    char stamp[32];
    time_t now = printer_time();
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M", localtime(&now));
    print("#%ld  %s", ++counter, stamp);
    print("----------------------------------------");
    state = NONE;
    journalOnly = 0;
    return save();
}

static int begin(int kind, const char *title, const char *number, int onlyToJournal)
{
    NEED(state == NONE, E_DOCUMENT_OPEN);
    state = kind;
    journalOnly = onlyToJournal;
    memset(document, 0, sizeof document);
    lastRate = giveChange = usedLines = 0;
    lastValue = packages = paid = 0;
    print("%s %s", title, number);
    return 0;
}

/* Communication */

/* The printer answers on one serial port and one TCP port; it starts with no open document. */
static int start_communication(void)
{
    load();
    connected = 1;
    state = NONE;
    journalOnly = 0;
    return save();
}

int CommunicationInit(int port, int speed, int timeout)
{
    trace("CommunicationInit %d %d %d", port, speed, timeout);
    if (port != atoi(setting("ELZABDR_COM", "1"))) return E_NO_ANSWER;
    return start_communication();
}

int CommunicationInit2(const char *ip, int port, int timeout)
{
    trace("CommunicationInit2 %s %d %d", ip, port, timeout);
    if ((strcmp(ip, "localhost") && strcmp(ip, "127.0.0.1")) || port != atoi(setting("ELZABDR_TCP_PORT", "8001")))
        return E_NO_ANSWER;
    return start_communication();
}

int CommunicationEnd(void)
{
    CALL("CommunicationEnd");
    connected = 0;
    return 0;
}

int SetDebugMode(void) { debug = 1; trace("SetDebugMode"); return 0; }
int ClearDebugMode(void) { trace("ClearDebugMode"); debug = 0; return 0; }

int pErrMessage(int code, char *message)
{
    const char *text = code == E_NO_ANSWER ? "the printer does not answer"
        : code > 0 && code <= E_MEMORY ? messages[code] : "unknown error";
    snprintf(message, 256, "%s", text);
    return 0;
}

/* The stand-in prints the text as the program hands it over, so nothing is converted. */
int ConvertCStringFromCP1250ToCodePage(char *text)
{
    trace("ConvertCStringFromCP1250ToCodePage %s", text);
    return 0;
}

int OnlinePrinter(int *online)
{
    CALL("OnlinePrinter");
    *online = !strcmp(setting("ELZABDR_ONLINE", "0"), "1");
    return 0;
}

/* Receipts and invoices */

int ReceiptBegin(int onlyToEJ)
{
    CALL("ReceiptBegin %d", onlyToEJ);
    return begin(RECEIPT, "RECEIPT", onlyToEJ ? "(electronic journal only)" : "", onlyToEJ);
}

static int sale_line(int sale, const char *name, int rate, int quantity, int precision, const char *unit, int price)
{
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    NEED(RATE_OK(rate), E_TAX_RATE);
    lastRate = rate;
    lastValue = line_value(price, quantity, precision) * (sale ? 1 : -1);
    document[rate - 1] += lastValue;
    print("%s%s  %s %s x %s = %s %c", sale ? "" : "CORRECTION ", name, decimal(quantity, precision), unit,
          MONEY(price), MONEY(lastValue), 'A' + rate - 1);
    return 0;
}

int pReceiptItemEx(int sale, const char *name, int rate, int textType, int quantity, int precision, const char *unit, int price)
{
    CALL("pReceiptItemEx %d %s %d %d %d %d %s %d", sale, name, rate, textType, quantity, precision, unit, price);
    return sale_line(sale, name, rate, quantity, precision, unit, price);
}

int PharmacyReceiptItem(int sale, const char *name, int rate, int quantity, int precision, const char *unit, int price,
                        const char *kind, const char *number, int valueAfterRefund, const char *reduction)
{
    CALL("PharmacyReceiptItem %d %s %d %d %d %s %d %s %s %d %s", sale, name, rate, quantity, precision, unit, price,
         kind, number, valueAfterRefund, reduction);
    int error = sale_line(sale, name, rate, quantity, precision, unit, price);
    if (!error) print("  prescription %s %s, after refund %s, reduction %s", kind, number, MONEY(valueAfterRefund), reduction);
    return error;
}

int AdvancePayment(int value, int rate, const char *name)
{
    CALL("AdvancePayment %d %d %s", value, rate, name);
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    NEED(RATE_OK(rate), E_TAX_RATE);
    document[rate - 1] -= value;
    print("ADVANCE PAYMENT %s  -%s %c", name, MONEY(value), 'A' + rate - 1);
    return 0;
}

static int adjust_last(int isDiscount, long change, const char *how)
{
    NEED(SALE_OPEN && lastRate, E_NO_DOCUMENT);
    change = isDiscount ? -change : change;
    document[lastRate - 1] += change;
    lastValue += change;
    print("  %s %s%s = %s", isDiscount ? "discount" : "surcharge", how, MONEY(change), MONEY(lastValue));
    return 0;
}

int DiscountOrSurcharge(int isDiscount, int amount)
{
    CALL("DiscountOrSurcharge %d %d", isDiscount, amount);
    return adjust_last(isDiscount, amount, "");
}

int PercentDiscountOrSurcharge(int isDiscount, int amount)
{
    CALL("PercentDiscountOrSurcharge %d %d", isDiscount, amount);
    char how[48];
    snprintf(how, sizeof how, "%s%% ", decimal(amount, 2));
    return adjust_last(isDiscount, line_value(labs(lastValue), amount, 4), how);
}

static int package(int isReturn, const char *name, int quantity, int price)
{
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    long value = (long)quantity * price * (isReturn ? -1 : 1);
    packages += value;
    print("PACKAGE %s %s %d x %s = %s", isReturn ? "RETURN" : "SALE", name, quantity, MONEY(price), MONEY(value));
    return 0;
}

int PackageItem(int param, int number, int quantity, int price)
{
    CALL("PackageItem %d %d %d %d", param, number, quantity, price);
    char name[16];
    snprintf(name, sizeof name, "#%d", number);
    return package(param, name, quantity, price);
}

int PackageItemWithName(int param, const char *name, int quantity, int price)
{
    CALL("PackageItemWithName %d %s %d %d", param, name, quantity, price);
    return package(param, name, quantity, price);
}

static long document_total(void)
{
    long total = 0;
    for (int i = 0; i < 7; i++) total += document[i];
    return total;
}

int PrintSubtotal(void)
{
    CALL("PrintSubtotal");
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    print("SUBTOTAL %s", MONEY(document_total() + packages));
    return 0;
}

int OpenDrawer(int number)
{
    CALL("OpenDrawer %d", number);
    NEED(number >= 1 && number <= 4, E_DRAWER);
    print("[drawer %d opened]", number);
    return 0;
}

int ReceiptPurchaserNIP(const char *nip)
{
    CALL("ReceiptPurchaserNIP %s", nip);
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    print("NIP of the buyer: %s", nip);
    return 0;
}

int pFillLines(int number, const char *line, int *freeLines)
{
    CALL("pFillLines %d %s", number, line);
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    print("%d. %s", number, line);
    *freeLines = usedLines < 10 ? 10 - ++usedLines : 0;
    return 0;
}

static int payment(long amount, const char *format, ...)
{
    char text[256];
    va_list args;
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    paid += amount;
    print("%s", text);
    return 0;
}

int pFillPayment(int number, const char *name, int total, int change)
{
    CALL("pFillPayment %d %s %d %d", number, name, total, change);
    giveChange |= change;
    return payment(total, "PAYMENT %d %s %s", number, name, MONEY(total));
}

int CurrencyPayment1(const char *currencyName, const char *exchangeRate, int quantity, int subtotal, int sendNow)
{
    CALL("CurrencyPayment1 %s %s %d %d %d", currencyName, exchangeRate, quantity, subtotal, sendNow);
    return payment(subtotal, "CASH %s %s at %s = %s", currencyName, MONEY(quantity), exchangeRate, MONEY(subtotal));
}

int CurrencyPayment2(unsigned value, unsigned equivalent, int change, int changeInAdditionalCurrency, int sendNow)
{
    CALL("CurrencyPayment2 %u %u %d %d %d", value, equivalent, change, changeInAdditionalCurrency, sendNow);
    giveChange = 1;
    return payment(equivalent, "CASH IN ADDITIONAL CURRENCY %s = %s (form %d%s)", MONEY(value), MONEY(equivalent),
                   change, changeInAdditionalCurrency ? ", change in that currency" : "");
}

int AdditionalCurrencyPayment(int isChange, const char *name, unsigned value, int rate, int ratePrecision, unsigned equivalent)
{
    CALL("AdditionalCurrencyPayment %d %s %u %d %d %u", isChange, name, value, rate, ratePrecision, equivalent);
    return payment(isChange ? -(long)equivalent : (long)equivalent, "%s %s %s at %s = %s", isChange ? "CHANGE IN" : "CASH",
                   name, MONEY(value), decimal(rate, ratePrecision), MONEY(equivalent));
}

int ReceiptCancel(void)
{
    CALL("ReceiptCancel");
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    print("*** CANCELLED ***");
    return document_end();
}

/* Ends the open receipt or invoice: mode 0 percent discount, 1 amount discount, 2 amount surcharge. */
static int end_document(int amount, int mode)
{
    NEED(SALE_OPEN, E_NO_DOCUMENT);
    long total = document_total(), left = amount;
    int last = 0;
    for (int i = 0; i < 7; i++) if (document[i]) last = i;
    if (amount && mode == 0) {
        for (int i = 0; i < 7; i++) document[i] -= line_value(document[i], amount, 4);
        print("DISCOUNT %s%%", decimal(amount, 2));
    } else if (amount && total) {
        for (int i = 0; i < 7; i++) {
            long share = i == last ? left : document[i] * amount / total;
            document[i] += mode == 2 ? share : -share;
            left -= share;
        }
        print("%s %s", mode == 2 ? "SURCHARGE" : "DISCOUNT", MONEY(amount));
    }
    for (int i = 0; i < 7; i++) {
        if (!document[i]) continue;
        print("SALE %c %s  %s", 'A' + i, rate_text(i + 1), MONEY(document[i]));
        totals[i] += document[i];
    }
    total = document_total() + packages;
    print("TOTAL PLN %s", MONEY(total));
    if (paid) print("PAID %s", MONEY(paid));
    if (giveChange && paid > total) print("CHANGE %s", MONEY(paid - total));
    return document_end();
}

int ReceiptEnd(int discount)
{
    CALL("ReceiptEnd %d", discount);
    return end_document(discount, 1);
}

int ReceiptEndEx(int amount, int mode)
{
    CALL("ReceiptEndEx %d %d", amount, mode);
    return end_document(amount, mode);
}

int PrintControl(int beforePrinting)
{
    CALL("PrintControl %d", beforePrinting);
    return 0;
}

int InvoiceBegin(const char *number, const char *name1, const char *name2, const char *name3, const char *name4,
                 const char *name5, const char *name6, const char *nip)
{
    CALL("InvoiceBegin %s %s %s %s %s %s %s %s", number, name1, name2, name3, name4, name5, name6, nip);
    int error = begin(INVOICE, "INVOICE", number, 0);
    if (error) return error;
    print("BUYER:");
    print_lines(name1, name2, name3);
    print_lines(name4, name5, name6);
    print("NIP %s", nip);
    return 0;
}

int InvoiceBeginEx(const char *number, const char *type, int copies, int printSignatureFields,
                   const char *seller1, const char *seller2, const char *seller3, const char *seller4, const char *seller5,
                   const char *seller6, const char *sellerSignature, const char *buyer1, const char *buyer2,
                   const char *buyer3, const char *buyer4, const char *buyer5, const char *buyer6,
                   const char *buyerSignature, const char *paymentDeadline, const char *paymentForm)
{
    CALL("InvoiceBeginEx %s %s %d %d %s %s %s %s %s %s %s %s %s %s %s %s %s %s %s %s", number, type, copies,
         printSignatureFields, seller1, seller2, seller3, seller4, seller5, seller6, sellerSignature, buyer1, buyer2,
         buyer3, buyer4, buyer5, buyer6, buyerSignature, paymentDeadline, paymentForm);
    int error = begin(INVOICE, "INVOICE", number, 0);
    if (error) return error;
    print("%s, copies: %d", type, copies);
    print("SELLER:");
    print_lines(seller1, seller2, seller3);
    print_lines(seller4, seller5, seller6);
    print("BUYER:");
    print_lines(buyer1, buyer2, buyer3);
    print_lines(buyer4, buyer5, buyer6);
    print("payment: %s, due %s", paymentForm, paymentDeadline);
    if (printSignatureFields) print("signatures: seller %s ......  buyer %s ......", sellerSignature, buyerSignature);
    return 0;
}

/* Pharmacy valuations */

static void print_priced(int price, int quantity, int decimalPoint, int rate, int payment)
{
    print("price %s, value %s %c, payment %s", MONEY(price), MONEY(line_value(price, quantity, decimalPoint)),
          'A' + rate - 1, MONEY(payment));
}

static void print_medicine(const char *name, const char *formAndDose, const char *packageContent, int quantity,
                           int decimalPoint, const char *unit)
{
    print("%s, %s, %s  %s %s", name, formAndDose, packageContent, decimal(quantity, decimalPoint), unit);
}

int MedicineValuation(const char *name, const char *formAndDose, const char *packageContent, int quantity,
                      int decimalPoint, const char *unit, const char *accepted, const char *prepared, const char *released,
                      const char *prescription, int price, int rate, int payment, const char *line1, const char *line2,
                      const char *line3)
{
    CALL("MedicineValuation %s %s %s %d %d %s %s %s %s %s %d %d %d %s %s %s", name, formAndDose, packageContent,
         quantity, decimalPoint, unit, accepted, prepared, released, prescription, price, rate, payment, line1, line2, line3);
    NEED(state == NONE, E_DOCUMENT_OPEN);
    NEED(RATE_OK(rate), E_TAX_RATE);
    print("MEDICINE VALUATION %s", prescription);
    print("accepted %s, prepared %s, released %s", accepted, prepared, released);
    print_medicine(name, formAndDose, packageContent, quantity, decimalPoint, unit);
    print_priced(price, quantity, decimalPoint, rate, payment);
    print_lines(line1, line2, line3);
    return document_end();
}

int CompoundingMedicineValuationBegin(const char *name, const char *formAndDose, const char *packageContent, int quantity,
                                      int decimalPoint, const char *unit, const char *accepted, const char *prepared,
                                      const char *released, const char *prescription)
{
    CALL("CompoundingMedicineValuationBegin %s %s %s %d %d %s %s %s %s %s", name, formAndDose, packageContent, quantity,
         decimalPoint, unit, accepted, prepared, released, prescription);
    NEED(state == NONE, E_DOCUMENT_OPEN);
    state = COMPOUND;
    print("COMPOUNDED MEDICINE VALUATION %s", prescription);
    print("accepted %s, prepared %s, released %s", accepted, prepared, released);
    print_medicine(name, formAndDose, packageContent, quantity, decimalPoint, unit);
    return 0;
}

int AddMedicineComponent(const char *name, int quantity, int decimalPoint, const char *unit, int value)
{
    CALL("AddMedicineComponent %s %d %d %s %d", name, quantity, decimalPoint, unit, value);
    NEED(state == COMPOUND || state == PRESCRIPTION_COMPOUND, E_COMPONENT);
    print("  component %s  %s %s  %s", name, decimal(quantity, decimalPoint), unit, MONEY(value));
    return 0;
}

static void print_value(int value, int rate, int payment)
{
    print("value %s %c, payment %s", MONEY(value), 'A' + rate - 1, MONEY(payment));
}

int CompoundingMedicineValuationEnd(int value, int rate, int payment, const char *line1, const char *line2, const char *line3)
{
    CALL("CompoundingMedicineValuationEnd %d %d %d %s %s %s", value, rate, payment, line1, line2, line3);
    NEED(state == COMPOUND, E_NO_DOCUMENT);
    NEED(RATE_OK(rate), E_TAX_RATE);
    print_value(value, rate, payment);
    print_lines(line1, line2, line3);
    return document_end();
}

int PrescriptionValuationBegin(const char *accepted, const char *prepared, const char *released, const char *prescription)
{
    CALL("PrescriptionValuationBegin %s %s %s %s", accepted, prepared, released, prescription);
    NEED(state == NONE, E_DOCUMENT_OPEN);
    state = PRESCRIPTION;
    print("PRESCRIPTION VALUATION %s", prescription);
    print("accepted %s, prepared %s, released %s", accepted, prepared, released);
    return 0;
}

int AddMedicineValuation(const char *name, const char *formAndDose, const char *packageContent, int quantity,
                         int decimalPoint, const char *unit, int price, int rate, int payment)
{
    CALL("AddMedicineValuation %s %s %s %d %d %s %d %d %d", name, formAndDose, packageContent, quantity, decimalPoint,
         unit, price, rate, payment);
    NEED(state == PRESCRIPTION, E_NO_DOCUMENT);
    NEED(RATE_OK(rate), E_TAX_RATE);
    print_medicine(name, formAndDose, packageContent, quantity, decimalPoint, unit);
    print_priced(price, quantity, decimalPoint, rate, payment);
    return 0;
}

int AddCompoundingMedicineValuationBegin(const char *name, const char *formAndDose, const char *packageContent,
                                         int quantity, int decimalPoint, const char *unit)
{
    CALL("AddCompoundingMedicineValuationBegin %s %s %s %d %d %s", name, formAndDose, packageContent, quantity,
         decimalPoint, unit);
    NEED(state == PRESCRIPTION, E_NO_DOCUMENT);
    state = PRESCRIPTION_COMPOUND;
    print_medicine(name, formAndDose, packageContent, quantity, decimalPoint, unit);
    return 0;
}

int AddCompoundingMedicineValuationEnd(int value, int rate, int payment)
{
    CALL("AddCompoundingMedicineValuationEnd %d %d %d", value, rate, payment);
    NEED(state == PRESCRIPTION_COMPOUND, E_NO_DOCUMENT);
    NEED(RATE_OK(rate), E_TAX_RATE);
    state = PRESCRIPTION;
    print_value(value, rate, payment);
    return 0;
}

int PrescriptionValuationEnd(int value, int payment, const char *line1, const char *line2, const char *line3)
{
    CALL("PrescriptionValuationEnd %d %d %s %s %s", value, payment, line1, line2, line3);
    NEED(state == PRESCRIPTION, E_NO_DOCUMENT);
    print("PRESCRIPTION TOTAL value %s, payment %s", MONEY(value), MONEY(payment));
    print_lines(line1, line2, line3);
    return document_end();
}

/* Reports, settings and reads */

int PrintResume(void)
{
    CALL("PrintResume");
    print("[printing resumed]");
    return 0;
}

static void print_totals(const long *sums)
{
    long total = 0;
    for (int i = 0; i < 7; i++) {
        print("%c %s  %s", 'A' + i, rate_text(i + 1), MONEY(sums[i]));
        total += sums[i];
    }
    print("TOTAL %s", MONEY(total));
}

int DailyReport(int unconditionally)
{
    CALL("DailyReport %d", unconditionally);
    NEED(state == NONE, E_BUSY);
    int sold = 0;
    for (int i = 0; i < 7; i++) sold |= totals[i] != 0;
    if (!sold && !unconditionally) return 0;
    NEED(days < MAX_DAYS, E_MEMORY);
    print("DAILY REPORT %d", printer_date());
    print_totals(totals);
    day[days] = printer_date();
    memcpy(dayTotals[days++], totals, sizeof totals);
    memset(totals, 0, sizeof totals);
    return document_end();
}

int PeriodReport(int fiscal, int year1, int month1, int day1, int year2, int month2, int day2)
{
    CALL("PeriodReport %d %d %d %d %d %d %d", fiscal, year1, month1, day1, year2, month2, day2);
    NEED(state == NONE, E_BUSY);
    int from = year1 * 10000 + month1 * 100 + day1, to = year2 * 10000 + month2 * 100 + day2, count = 0;
    NEED(from <= to, E_PERIOD);
    long sums[7] = { 0 };
    for (int d = 0; d < days; d++) {
        if (day[d] < from || day[d] > to) continue;
        count++;
        for (int i = 0; i < 7; i++) sums[i] += dayTotals[d][i];
    }
    print("%sPERIOD REPORT %d - %d, daily reports: %d", fiscal ? "FISCAL " : "", from, to, count);
    print_totals(sums);
    return document_end();
}

int SetVAT(int *count, int a, int b, int c, int d, int e, int f, int g)
{
    CALL("SetVAT %d %d %d %d %d %d %d", a, b, c, d, e, f, g);
    NEED(state == NONE, E_BUSY);
    int given[7] = { a, b, c, d, e, f, g };
    memcpy(rates, given, sizeof rates);
    *count = 7;
    print("TAX RATES");
    for (int i = 0; i < 7; i++) print("%c %s", 'A' + i, rate_text(i + 1));
    return document_end();
}

int ReadVAT(int *count, int *a, int *b, int *c, int *d, int *e, int *f, int *g)
{
    CALL("ReadVAT");
    int *out[7] = { a, b, c, d, e, f, g };
    for (int i = 0; i < 7; i++) *out[i] = rates[i];
    *count = 7;
    return 0;
}

int ChangeTime(int hour, int minute)
{
    CALL("ChangeTime %d %d", hour, minute);
    NEED(hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59, E_TIME);
    time_t now = printer_time();
    struct tm t = *localtime(&now);
    t.tm_hour = hour;
    t.tm_min = minute;
    t.tm_sec = 0;
    clockOffset += mktime(&t) - now;
    print("[clock set to %02d:%02d]", hour, minute);
    return save();
}

int pReadClock(char *clock)
{
    CALL("pReadClock");
    time_t now = printer_time();
    strftime(clock, 256, "%Y-%m-%d %H:%M:%S", localtime(&now));
    return 0;
}

int pReadUniqueNumber(char *number)
{
    CALL("pReadUniqueNumber");
    snprintf(number, 256, "%s", setting("ELZABDR_UNIQUE_NUMBER", "STD 00000001"));
    return 0;
}

int pReadTotal(char *text)
{
    CALL("pReadTotal");
    int length = 0;
    for (int i = 0; i < 7; i++) length += snprintf(text + length, 256 - length, i ? "\t%ld" : "%ld", totals[i]);
    return 0;
}
