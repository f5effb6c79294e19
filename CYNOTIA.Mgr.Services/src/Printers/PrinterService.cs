/*
 * Looks up, creates, updates and deletes printers in PrintersNew. Create and update first check
 * the required text fields. They then resolve the printer purpose by name through
 * IPrinterPurposeService. When no purpose matches, they add a new PrinterPurpose and save it
 * before the printer is written. Unlike the print job services, no events are published.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Printers.Models;
using CYNOTIA.Mgr.Services.PrinterPurposes;

namespace CYNOTIA.Mgr.Services.Printers;

public class PrinterService : IPrinterService
{
    private readonly ManagerContext _db;
    private readonly IPrinterPurposeService _printerPurposeService;

    public PrinterService(ManagerContext db, IPrinterPurposeService printerPurposeService)
    {
        _db = db;
        _printerPurposeService = printerPurposeService;
    }

    /// <summary>
    /// Blank or null input returns null without a query. Otherwise the name is trimmed before
    /// matching, so "  Front  " finds a printer stored as "Front".
    /// </summary>
    public async Task<Guid?> GetIdAsync(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var trimmed = name.Trim();

        // The cast to Guid? makes a missing name return null instead of Guid.Empty. Names are
        // unique only per agent, so several rows can match, and FirstOrDefaultAsync takes one of
        // them.
        return await _db.PrintersNew.Where(p => p.Name == trimmed).Select(p => (Guid?)p.Id).FirstOrDefaultAsync().ConfigureAwait(false);
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrinter data, string createdBy)
    {
        if (data == null)
        {
            return Error.Validation(description: "Printer data can't be null.");
        }

        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation(description: "Printer Name can't be blank.");
        }

        if (string.IsNullOrWhiteSpace(data.MachineName))
        {
            return Error.Validation(description: "Printer Machine Name can't be blank.");
        }

        if (string.IsNullOrWhiteSpace(data.PrinterPurpose))
        {
            return Error.Validation(description: "Printer Purpose can't be blank.");
        }

        // Names must be unique only within a print agent; the same name under another PrintAgentId
        // is allowed. data.Name is compared as given, without trimming.
        var printerExists = await _db.PrintersNew.AnyAsync(p => p.Name == data.Name && p.PrintAgentId == data.PrintAgentId).ConfigureAwait(false);

        if (printerExists)
        {
            return Error.Conflict(description: $"A printer belonging to the same print agent already exists with the name {data.Name}.");
        }

        var printerPurposeId = await _printerPurposeService.GetIdAsync(data.PrinterPurpose).ConfigureAwait(false);

        // A missing purpose is created from the trimmed name and saved on its own so that its Id
        // can be used. That save is separate from the printer save, so the new purpose stays even
        // if the printer save fails.
        if (printerPurposeId == null)
        {
            var purpose = new PrinterPurpose { Name = data.PrinterPurpose.Trim() };
            _db.PrinterPurposes.Add(purpose);

            await _db.SaveChangesAsync().ConfigureAwait(false);

            printerPurposeId = purpose.Id;
        }

        var printer = new PrinterNew
        {
            Name = data.Name,
            MachineName = data.MachineName,
            PrinterPurposeId = printerPurposeId ?? Guid.Empty,
            PrintAgentId = data.PrintAgentId,
            UpdatedBy = createdBy,
        };

        _db.PrintersNew.Add(printer);

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return printer.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrinter data, string updatedBy)
    {
        if (data == null)
        {
            return Error.Validation(description: "Printer data can't be null.");
        }

        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation(description: "Printer Name can't be blank.");
        }

        if (string.IsNullOrWhiteSpace(data.MachineName))
        {
            return Error.Validation(description: "Printer Machine Name can't be blank.");
        }

        if (string.IsNullOrWhiteSpace(data.PrinterPurpose))
        {
            return Error.Validation(description: "Printer Purpose can't be blank.");
        }

        // Unlike CreateAsync, no name-per-agent conflict check runs before an update.
        var printer = await _db.PrintersNew.FirstOrDefaultAsync(i => i.Id == data.Id).ConfigureAwait(false);

        if (printer == null)
        {
            return Error.NotFound(description: "Could not find printer.");
        }

        var printerPurposeId = await _printerPurposeService.GetIdAsync(data.PrinterPurpose).ConfigureAwait(false);

        if (printerPurposeId == null)
        {
            var purpose = new PrinterPurpose { Name = data.PrinterPurpose.Trim() };
            _db.PrinterPurposes.Add(purpose);

            await _db.SaveChangesAsync().ConfigureAwait(false);

            printerPurposeId = purpose.Id;
        }

        printer.Name = data.Name;
        printer.MachineName = data.MachineName;
        printer.PrinterPurposeId = printerPurposeId ?? Guid.Empty;
        printer.PrintAgentId = data.PrintAgentId;
        printer.UpdatedDateTime = DateTime.UtcNow;
        printer.UpdatedBy = updatedBy;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid printerId)
    {
        // The entity is loaded so Remove can track it, and the row is deleted when
        // SaveChangesAsync runs.
        var printer = await _db.PrintersNew.FirstOrDefaultAsync(i => i.Id == printerId).ConfigureAwait(false);

        if (printer == null)
        {
            return Error.NotFound(description: "Printer not found.");
        }

        _db.PrintersNew.Remove(printer);

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
