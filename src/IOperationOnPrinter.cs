/*
 * Printer operations send commands, then expose a Report and XML answer.
 */
using System.Xml.Linq;

namespace Receipt
{
    interface IOperationOnPrinter {
        void SendToPrinter();
        Report GetReport();
        XElement GetXmlAnswer();
    }
}
