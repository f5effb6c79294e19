using ErrorOr;
using System;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Integrations;

/// <summary>
/// Registry rows move through PHANTOM, PROVISIONING, LIVE, FAILED and DEPROVISIONED states through
/// these calls.
/// </summary>
public interface IIntegrationProvisioningService
{
    /// <summary>
    /// Creates a PHANTOM Standard row in the Standard registry. The row is hidden from
    /// Search/Obtain until the artifact-install pipeline later promotes it via
    /// <see cref="SetLiveAsync"/>. No-op (returns the existing id) if the registry
    /// already contains a non-deleted row at this key.
    /// </summary>
    Task<ErrorOr<Guid>> PreInsertStandardAsync(
        string integrationKey,
        string? displayName,
        string? description,
        string updatedBy);

    /// <summary>Promotes a PHANTOM Standard row to LIVE and bumps DataVersion.</summary>
    Task<ErrorOr<Success>> SetLiveAsync(string integrationKey, string updatedBy);

    /// <summary>Marks the registry row FAILED.</summary>
    Task<ErrorOr<Success>> SetFailedAsync(string integrationKey, string reason, string updatedBy);

    /// <summary>
    /// Marks the registry row FAILED only if it is currently in PROVISIONING.
    /// Returns Success(true) when the row was transitioned, Success(false) when the row was
    /// already LIVE/DEPROVISIONED/FAILED — preserving the existing visibility state.
    /// Use this from failure-recovery paths that should not clobber a row that was concurrently
    /// promoted to LIVE (e.g. an Install transaction rollback firing after another transaction
    /// already completed Phase 3).
    /// </summary>
    Task<ErrorOr<bool>> SetFailedIfProvisioningAsync(string integrationKey, string reason, string updatedBy);

    /// <summary>
    /// Marks the registry row as removed after the last file-only integration artifact has
    /// been deleted. The row remains historical for audit/provenance and is hidden from
    /// Search/Obtain via dataVersions.
    /// </summary>
    Task<ErrorOr<Success>> SetDeprovisionedAsync(string integrationKey, string updatedBy);
}
