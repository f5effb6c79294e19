/*
 * Contract for updating an existing assembly consolidation addressed by its Guid, with overloads
 * taking an ids-based or names-based input model plus a config and the updating user.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update;

public interface IAssemblyConsolidationUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateAssemblyConsolidationWithIds data, UpdateAssemblyConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateAssemblyConsolidationWithNames data, UpdateAssemblyConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default);
}
