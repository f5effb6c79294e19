/*
 * Tracks the provisioning lifecycle of integration definitions, which are looked up by their
 * string key in ManagerContext. PreInsertStandardAsync must run first, because it creates the row
 * or resets it to Provisioning. The Set methods then move that row to Live, Failed or
 * Deprovisioned, and they return NotFound for a key that was never pre-inserted. Each method finds
 * the row with FirstOrDefaultAsync, changes the status, error and audit fields, and saves at once.
 * Invalid input comes back as an ErrorOr error value rather than an exception.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Integrations.Models;

namespace CYNOTIA.Mgr.Services.Integrations;

public class IntegrationProvisioningService : IIntegrationProvisioningService
{
    /// <summary>
    /// The injected context is kept for the lifetime of the service, and each public method makes
    /// its own SaveChangesAsync call, so each call commits on its own.
    /// </summary>
    private readonly ManagerContext _db;

    public IntegrationProvisioningService(ManagerContext db)
    {
        _db = db;
    }

    // -------------------------------------------------------------------------
    // Pre-insert phase
    // -------------------------------------------------------------------------

    public async Task<ErrorOr<Guid>> PreInsertStandardAsync(
        string integrationKey,
        string displayName,
        string? description,
        string updatedBy)
    {
        // A null, empty or whitespace key is rejected before any database query; displayName and
        // updatedBy are not checked.
        if (string.IsNullOrWhiteSpace(integrationKey))
            return IntegrationProvisioningErrors.IntegrationKeyRequired;

        // One timestamp is taken so that a new row gets identical CreatedDateTime and
        // UpdatedDateTime values.
        var now = DateTime.UtcNow;

        // The match is on Key only; if several rows share a key, only the first one returned is
        // read or changed.
        var existing = await _db.IntegrationDefinitions
            .FirstOrDefaultAsync(i => i.Key == integrationKey)
            .ConfigureAwait(false);

        // A rerun on a Live key changes nothing and returns its id; on any other existing key it
        // puts the row back into Provisioning and clears any earlier error, Failed or
        // Deprovisioned included.
        if (existing?.ProvisioningStatus == IntegrationProvisioningStatus.Live)
            return existing.Id;

        // CreatedDateTime is left as it was on reuse; only the display text, status, error and
        // audit fields are overwritten.
        if (existing is not null)
        {
            existing.DisplayName = displayName;
            existing.Description = description;
            existing.ProvisioningStatus = IntegrationProvisioningStatus.Provisioning;
            existing.ProvisioningError = null;
            existing.UpdatedBy = updatedBy;
            existing.UpdatedDateTime = now;
            await _db.SaveChangesAsync().ConfigureAwait(false);
            return existing.Id;
        }

        // Id is not set here; it is read at the return only after SaveChangesAsync, by which point
        // EF has filled in any store-generated key.
        var integration = new IntegrationDefinition
        {
            Key = integrationKey,
            DisplayName = displayName,
            Description = description,
            ProvisioningStatus = IntegrationProvisioningStatus.Provisioning,
            UpdatedBy = updatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now
        };

        _db.IntegrationDefinitions.Add(integration);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return integration.Id;
    }

    // -------------------------------------------------------------------------
    // Phase transitions
    // -------------------------------------------------------------------------

    public async Task<ErrorOr<Success>> SetLiveAsync(string integrationKey, string updatedBy)
    {
        // SetLiveAsync does not check the current status, so a Failed or Deprovisioned row also
        // goes straight to Live, and any stored error text is wiped.
        if (string.IsNullOrWhiteSpace(integrationKey))
            return IntegrationProvisioningErrors.IntegrationKeyRequired;

        var integration = await _db.IntegrationDefinitions
            .FirstOrDefaultAsync(i => i.Key == integrationKey)
            .ConfigureAwait(false);

        if (integration is null)
            return IntegrationProvisioningErrors.NotFound(integrationKey);

        integration.ProvisioningStatus = IntegrationProvisioningStatus.Live;
        integration.ProvisioningError = null;
        integration.UpdatedBy = updatedBy;
        integration.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> SetFailedAsync(
        string integrationKey,
        string reason,
        string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(integrationKey))
            return IntegrationProvisioningErrors.IntegrationKeyRequired;

        // The reason becomes ProvisioningError, so a blank reason is refused; a whitespace-only
        // string such as "  " fails this check.
        if (string.IsNullOrWhiteSpace(reason))
            return IntegrationProvisioningErrors.ReasonRequired;

        var integration = await _db.IntegrationDefinitions
            .FirstOrDefaultAsync(i => i.Key == integrationKey)
            .ConfigureAwait(false);

        if (integration is null)
            return IntegrationProvisioningErrors.NotFound(integrationKey);

        // The status is overwritten whatever it was before, Live included;
        // SetFailedIfProvisioningAsync is the guarded form of this change.
        integration.ProvisioningStatus = IntegrationProvisioningStatus.Failed;
        integration.ProvisioningError = reason;
        integration.UpdatedBy = updatedBy;
        integration.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Sets the integration to Failed only if it is currently in Provisioning.
    /// Returns true if the transition was made, false if the status was already
    /// something else (e.g. Live).
    /// </summary>
    public async Task<ErrorOr<bool>> SetFailedIfProvisioningAsync(
        string integrationKey,
        string reason,
        string updatedBy)
    {
        // Validation failures and NotFound still come back as errors; the bool only says whether
        // the status changed.
        if (string.IsNullOrWhiteSpace(integrationKey))
            return IntegrationProvisioningErrors.IntegrationKeyRequired;

        if (string.IsNullOrWhiteSpace(reason))
            return IntegrationProvisioningErrors.ReasonRequired;

        var integration = await _db.IntegrationDefinitions
            .FirstOrDefaultAsync(i => i.Key == integrationKey)
            .ConfigureAwait(false);

        if (integration is null)
            return IntegrationProvisioningErrors.NotFound(integrationKey);

        // Example: a row that is already Live returns false, and no field is changed or saved.
        if (integration.ProvisioningStatus != IntegrationProvisioningStatus.Provisioning)
            return false; // already transitioned

        integration.ProvisioningStatus = IntegrationProvisioningStatus.Failed;
        integration.ProvisioningError = reason;
        integration.UpdatedBy = updatedBy;
        integration.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return true;
    }

    public async Task<ErrorOr<Success>> SetDeprovisionedAsync(string integrationKey, string updatedBy)
    {
        // The row is kept rather than deleted, so a later PreInsertStandardAsync on the same key
        // moves it back to Provisioning.
        if (string.IsNullOrWhiteSpace(integrationKey))
            return IntegrationProvisioningErrors.IntegrationKeyRequired;

        var integration = await _db.IntegrationDefinitions
            .FirstOrDefaultAsync(i => i.Key == integrationKey)
            .ConfigureAwait(false);

        if (integration is null)
            return IntegrationProvisioningErrors.NotFound(integrationKey);

        integration.ProvisioningStatus = IntegrationProvisioningStatus.Deprovisioned;
        // The error is cleared so that a deprovisioned row does not keep the text of an earlier
        // failure.
        integration.ProvisioningError = null;
        integration.UpdatedBy = updatedBy;
        integration.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
