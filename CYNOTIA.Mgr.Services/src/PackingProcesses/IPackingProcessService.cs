/*
 * Declares create, update and delete for packing processes, each returning an ErrorOr result.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.PackingProcesses.Models;

namespace CYNOTIA.Mgr.Services.PackingProcesses;

public interface IPackingProcessService
{
    /// <summary>
    /// Returns the new process's Guid; create and update share one input model.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePackingProcess data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePackingProcess data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
}
