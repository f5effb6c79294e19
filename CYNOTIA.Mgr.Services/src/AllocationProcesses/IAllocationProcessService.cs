using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.AllocationProcesses.Models;

namespace CYNOTIA.Mgr.Services.AllocationProcesses;

/// <summary>
/// CRUD contract for <see cref="AllocationProcess"/> rows. The id is an AP header's
/// <see cref="IAllocationProcessRef"/> back-pointer — for an <see cref="AllocationPipeline"/> the
/// pipeline's own id, for a <see cref="WaveRule"/> the id of either its
/// <see cref="WaveRule.PipelineProcess"/> or its <see cref="WaveRule.BaselineAllocationProcess"/>.
/// </summary>
public interface IAllocationProcessService
{
    /// <summary>
    /// The id is an AP header's back-pointer, not the process row's own key. For a pipeline it is
    /// the pipeline id; for a wave rule it may be either its pipeline process id or its baseline
    /// process id.
    /// </summary>
    Task<ErrorOr<AllocationProcess>> GetAllocationProcessAsync(Guid id);
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateAllocationProcess data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateAllocationProcess data, string updatedBy);
    /// <summary>
    /// Takes the same back-pointer id as the get call.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
}
