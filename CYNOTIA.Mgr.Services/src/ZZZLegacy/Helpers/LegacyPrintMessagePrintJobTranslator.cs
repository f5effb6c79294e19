/*
 * Copies state between a legacy print message and a print job with its document, in either
 * direction, by plain field assignment and enum mapping. ApplyToPrintJob and ApplyToPrintMessage
 * mirror each other and share the purpose-name helpers and the document type mapping, so a mapping
 * changed in one direction should be matched in the other. Custom field 5 is a DateTime on the
 * message side and an ISO 8601 round-trip string on the document side, and each direction converts
 * it. Neither method touches a database; both only change the objects passed in.
 */
using System.Globalization;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Constants;
using CYNOTIA.Mgr.Dom.Entities.Enums;

#pragma warning disable CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Helpers;

/// <summary>
///     Translates between a legacy print message (old print agent) and the print job and document it
///     mirrors, both ways. Printer purposes carry the legacy default printer's name ("Printer1",
///     "Printer2"; "Unused" for none); document types map to the job's file formats by name.
/// </summary>
public static class LegacyPrintMessagePrintJobTranslator
{
    public static string MapDefaultPrinterToPurposeName(DefaultPrinter defaultPrinter) => defaultPrinter switch
    {
        DefaultPrinter.Printer1 => nameof(DefaultPrinter.Printer1),
        DefaultPrinter.Printer2 => nameof(DefaultPrinter.Printer2),
        _ => PrinterTypeConstants.Unused,
    };

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts a numeric string; a null or
    /// unrecognised name gives None.
    /// </summary>
    public static DefaultPrinter MapPurposeNameToDefaultPrinter(string? purposeName)
        => Enum.TryParse(purposeName, out DefaultPrinter printer) ? printer : DefaultPrinter.None;

    /// <summary>The name of the PrintJobDocumentFileFormat the legacy document type becomes.</summary>
    public static string MapDocumentType(DocumentType documentType) => (documentType switch
    {
        DocumentType.PDF => PrintJobDocumentFileFormat.Pdf,
        DocumentType.HTML => PrintJobDocumentFileFormat.Html,
        DocumentType.PNG => PrintJobDocumentFileFormat.Png,
        DocumentType.JPG => PrintJobDocumentFileFormat.Jpg,
        _ => PrintJobDocumentFileFormat.Txt,
    }).ToString();

    /// <summary>
    /// Takes a format name such as the string MapDocumentType produces and returns the extension
    /// without a dot; MD has its own arm here, so a document whose format name is MD gets md.
    /// </summary>
    public static string GetFileExtension(string newDocumentType)
    {
        // The parse result is not checked: a name that fails to parse leaves format at the enum's
        // default value, and the switch still runs on it.
        Enum.TryParse(newDocumentType, out PrintJobDocumentFileFormat format);
        return format switch
        {
            PrintJobDocumentFileFormat.Html => "html",
            PrintJobDocumentFileFormat.Pdf => "pdf",
            PrintJobDocumentFileFormat.Png => "png",
            PrintJobDocumentFileFormat.Jpg => "jpg",
            PrintJobDocumentFileFormat.MD => "md",
            _ => "txt",
        };
    }

    /// <summary>
    /// Writes the message's state onto the job and the document; the station id, purpose id and
    /// data URL are resolved by the caller. Hold and any other unlisted message status become
    /// Paused, and the reverse mapping turns Paused back into Hold.
    /// </summary>
    public static void ApplyToPrintJob(PrintMessage message, PrintJob printJob, Document document,
        Guid? printStationId, Guid? printPurposeId, string? dataUrl)
    {
        printJob.AssignedPrintStationId = printStationId;
        printJob.PrintPurposeId = printPurposeId;
        printJob.Status = message.PrintStatus switch
        {
            PrintMessageStatus.Pending => PrintJobStatus.Ready,
            PrintMessageStatus.InProgress => PrintJobStatus.SentToAgent,
            PrintMessageStatus.Printed => PrintJobStatus.Printed,
            PrintMessageStatus.Error => PrintJobStatus.Error,
            _ => PrintJobStatus.Paused,
        };
        printJob.PrintedUtc = message.PrintedDateTime;

        document.Name = message.DocumentName ?? string.Empty;
        document.RefNumber = message.ReferenceNumber;
        // The type goes through its format name and back so both directions share MapDocumentType;
        // PDF becomes the string Pdf and parses to PrintJobDocumentFileFormat.Pdf, and any type
        // without an arm ends up as Txt.
        document.DataFormat = Enum.Parse<PrintJobDocumentFileFormat>(MapDocumentType(message.DocumentType));
        document.CustomField1 = message.CustomField1;
        document.CustomField2 = message.CustomField2;
        document.CustomField3 = message.CustomField3;
        document.CustomField4 = message.CustomField4;
        // The round-trip "o" format is used so ApplyToPrintMessage can parse the value back with
        // RoundtripKind and keep the DateTime kind.
        document.CustomField5 = message.CustomField5?.ToString("o", CultureInfo.InvariantCulture);
        // A null dataUrl leaves the document's current data URL and its modified time as they are;
        // only a new URL stamps DataModifiedUtc.
        if (dataUrl != null)
        {
            document.DataUrl = dataUrl;
            document.DataModifiedUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Inverse of ApplyToPrintJob, but lossy. SentToAgent, ReceivedByAgent and SentToPrinter all
    /// become InProgress, and Completed becomes Printed. A job at Completed therefore comes back as
    /// Printed, and applying that message to a job again gives PrintJobStatus.Printed.
    /// </summary>
    public static void ApplyToPrintMessage(PrintJob printJob, Document document, PrintMessage message,
        string? printStationName, string? purposeName, int? printerId, string? documentData)
    {
        message.Queue = printStationName ?? string.Empty;
        // The purpose name is matched against the DefaultPrinter member names, the counterpart of
        // MapDefaultPrinterToPurposeName.
        message.DefaultPrinter = MapPurposeNameToDefaultPrinter(purposeName);
        message.PrinterId = printerId;
        message.PrintStatus = printJob.Status switch
        {
            PrintJobStatus.Ready => PrintMessageStatus.Pending,
            PrintJobStatus.SentToAgent or PrintJobStatus.ReceivedByAgent or PrintJobStatus.SentToPrinter => PrintMessageStatus.InProgress,
            PrintJobStatus.Printed or PrintJobStatus.Completed => PrintMessageStatus.Printed,
            PrintJobStatus.Error => PrintMessageStatus.Error,
            _ => PrintMessageStatus.Hold,
        };
        message.PrintedDateTime = printJob.PrintedUtc;
        message.DocumentName = document.Name;
        message.ReferenceNumber = document.RefNumber;
        // Formats without a legacy type, MD among them, fall to TXT.
        message.DocumentType = document.DataFormat switch
        {
            PrintJobDocumentFileFormat.Pdf => DocumentType.PDF,
            PrintJobDocumentFileFormat.Html => DocumentType.HTML,
            PrintJobDocumentFileFormat.Png => DocumentType.PNG,
            PrintJobDocumentFileFormat.Jpg => DocumentType.JPG,
            _ => DocumentType.TXT,
        };
        message.DocumentData = documentData;
        message.CustomField1 = document.CustomField1;
        message.CustomField2 = document.CustomField2;
        message.CustomField3 = document.CustomField3;
        message.CustomField4 = document.CustomField4;
        // A custom field 5 that is null or not a parseable date gives null rather than an error.
        message.CustomField5 = DateTime.TryParse(document.CustomField5, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime cf5) ? cf5 : null;
    }
}
