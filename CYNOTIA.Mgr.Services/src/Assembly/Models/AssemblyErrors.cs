/*
 * Defines the ErrorOr errors for assembly work: a missing production run, run line or serial is
 * NotFound, and a missing serial or lot input is Validation.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Assembly.Models
{
    public static class AssemblyErrors
    {
        /// <summary>
        /// Each property builds a new Error on every read, and its stable code is what callers can
        /// match on.
        /// </summary>
        public static Error ProductionRunLineNotFound => Error.NotFound(
            code: "Assembly.ProductionRunLineNotFound",
            description: "Could not find the production run line.");

        public static Error ProductionRunNotFound => Error.NotFound(
            code: "Assembly.ProductionRunNotFound",
            description: "Could not find the production run.");

        /// <summary>
        /// The scanned serial number is placed in the message as received.
        /// </summary>
        public static Error SerialNotFound(string serialNumber) => Error.NotFound(
            code: "Assembly.SerialNotFound",
            description: $"No serial matches '{serialNumber}'.");

        /// <summary>
        /// These are Validation errors, unlike the NotFound errors above.
        /// </summary>
        public static Error SerialScanRequired => Error.Validation(
            code: "Assembly.SerialScanRequired",
            description: "A serial number is required.");

        public static Error LotNumberRequired => Error.Validation(
            code: "Assembly.LotNumberRequired",
            description: "A lot number is required.");
    }
}
