/*
 * Contract for creating an assembly consolidation, with overloads whose input models carry either
 * ids or names, each returning the new consolidation's Guid.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;

public interface IAssemblyConsolidationCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(CreateAssemblyConsolidationWithIds data, CreateAssemblyConsolidationConfig config, string createdBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Guid>> CreateAsync(CreateAssemblyConsolidationWithNames data, CreateAssemblyConsolidationConfig config, string createdBy, CancellationToken cancellationToken = default);
}
