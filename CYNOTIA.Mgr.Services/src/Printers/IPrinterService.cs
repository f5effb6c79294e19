/*
 * Printer contract: GetIdAsync returns a nullable Guid, while create, update and delete return
 * ErrorOr results.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Printers.Models;

namespace CYNOTIA.Mgr.Services.Printers;
public interface IPrinterService
{
    Task<Guid?> GetIdAsync(string name);

    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrinter data, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrinter data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid printerId);
}
