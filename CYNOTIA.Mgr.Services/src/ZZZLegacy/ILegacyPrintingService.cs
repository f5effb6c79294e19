/*
 * Declares print job storage and lookup for legacy web APIs. Jobs are read by id, date, device,
 * queue or reference number. They are inserted singly or in bulk, marked printed, errored or for
 * reprint, and removed by id or reference number. Reads return lists or a nullable single job, and
 * writes report through LegacyImportResponse. Printers are listed as LegacyImportPrinter records,
 * optionally by device.
 */
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for legacy web APIs only.
/// </summary>
[Obsolete("This is used for legacy web APIs only.")]
public interface ILegacyPrintingService
{
    Task<List<LegacyImportPrinter>> GetPrintersAsync();
    Task<List<LegacyImportPrinter>> GetPrintersByDeviceAsync(string device);
    Task<LegacyPrintJob?> GetPrintJobAsync(int id);
    Task<IEnumerable<LegacyPrintJob>> GetPrintJobsAsync(IEnumerable<int> ids);
    Task<List<LegacyPrintJob>> GetPrintMessagesAsync();
    Task<List<LegacyPrintJob>> GetPrintMessagesByDateAsync(DateTime date);
    Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferenceAsync(string device, string referenceNumber);
    /// <summary>
    /// Adds an all flag to the device and reference lookup; the Printer1 and Printer2 variants take
    /// the same two strings without it.
    /// </summary>
    Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferenceNumberAsync(string device, string referenceNumber, bool all);
    Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferencePrinter1Async(string device, string referenceNumber);
    Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferencePrinter2Async(string device, string referenceNumber);
    Task<List<LegacyPrintJob>> GetPrintMessagesByPrintQueueAsync(string queue);
    Task<List<LegacyPrintJob>> GetPrintMessagesByReferenceNumberAsync(string refNumber);
    /// <summary>
    /// Returns a non-nullable string for the station matched to a device.
    /// </summary>
    Task<string> GetPrintStationByDeviceAsync(string device);
    Task<LegacyImportResponse> InsertAndPrintAsync(LegacyPrintJob job, string device);
    Task<LegacyImportResponse> InsertMultiplePrintJobsAsync(List<LegacyPrintJob> jobs);
    Task<LegacyImportResponse> InsertPrintJobAsync(LegacyPrintJob message);
    Task<LegacyImportResponse> MarkMultiplePrintJobsPrintedAsync(List<int> ids);
    Task<LegacyImportResponse> MarkPrintJobErroredAsync(int id);
    /// <summary>
    /// The only write here that takes a caller-supplied callback, an Action of ReprintMessage.
    /// </summary>
    Task<LegacyImportResponse> MarkPrintJobForReprintAsync(int id, Action<ReprintMessage> reprintAction);
    Task<LegacyImportResponse> MarkPrintJobPrintedAsync(int id);
    /// <summary>
    /// One overload takes only a reference number, and the other also takes a device.
    /// </summary>
    Task<LegacyImportResponse> PrintMessageAsync(string referenceNumber);
    Task<LegacyImportResponse> PrintMessageAsync(string referenceNumber, string device);
    /// <summary>
    /// Takes a list of int ids, while the next method removes by a list of reference number
    /// strings.
    /// </summary>
    Task<LegacyImportResponse> RemovePrintJobAsync(List<int> ids);
    Task<LegacyImportResponse> RemovePrintJobByReferenceNumbersAsync(List<string> referenceNumbers);
    Task<LegacyImportResponse> UpdatePrintMessageAsync(LegacyPrintJob job);
}
