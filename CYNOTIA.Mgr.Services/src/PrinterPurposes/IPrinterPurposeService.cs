/*
 * Printer purpose contract with name lookup, creation and two update overloads.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PrinterPurposes;

public interface IPrinterPurposeService
{
    Task<Guid?> GetIdAsync(string name);
    /// <summary>
    /// Returns a plain PrinterPurpose rather than ErrorOr.
    /// </summary>
    Task<PrinterPurpose> GetUnusedPurposeAsync();
    Task<ErrorOr<Guid>> CreateAsync(string name, string createdBy);
    /// <summary>
    /// This overload takes currentName, nextName and updatedBy, while the other takes only a name.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(string currentName, string nextName, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(string name);
}
