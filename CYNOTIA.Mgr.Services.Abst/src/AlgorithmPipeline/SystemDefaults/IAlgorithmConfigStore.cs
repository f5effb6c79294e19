/*
 * Storage for the algorithm configurations of one domain. Create and update take a
 * SystemDefaultDefinition; lookup by id and writes report failure through ErrorOr.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

public interface IAlgorithmConfigStore
{
    string Domain { get; }

    Task<IReadOnlyList<AlgorithmConfigRecord>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Failure comes back as errors inside ErrorOr rather than as null.
    /// </summary>
    Task<ErrorOr<AlgorithmConfigRecord>> GetAsync(Guid algorithmId, CancellationToken cancellationToken = default);

    /// <summary>
    /// By contrast, a name that is not found yields null.
    /// </summary>
    Task<AlgorithmConfigRecord?> FindByNameAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// isSystemDefault marks whether the new record is stored as a system default; the new record's
    /// id is returned on success.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(
        SystemDefaultDefinition definition,
        bool isSystemDefault,
        CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> UpdateAsync(
        Guid algorithmId,
        SystemDefaultDefinition definition,
        CancellationToken cancellationToken = default);
}
