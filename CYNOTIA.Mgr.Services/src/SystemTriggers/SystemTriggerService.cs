/*
 * Reads and writes HostTrigger rows. The three reads run without tracking. Create and update never
 * attach the caller's object: CopyFields moves the nine settings onto a new or loaded entity, and
 * only that entity is saved. Both pass through ValidateTrigger first.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

#pragma warning disable CS0618 // HostTrigger is obsolete but still stored.

namespace CYNOTIA.Mgr.Services.SystemTriggers;

/// <summary>
/// Default implementation of ISystemTriggerService over the HostTriggers table. A trigger needs a
/// URL to call; reads are untracked and ordered by id.
/// </summary>
public class SystemTriggerService : ISystemTriggerService
{
    private readonly ManagerContext _db;

    public SystemTriggerService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<IEnumerable<HostTrigger>> GetAllTriggersAsync()
    {
        // The returned triggers are detached, so editing them changes nothing until they are
        // passed to UpdateAsync.
        return await _db.HostTriggers
            .AsNoTracking()
            .OrderBy(t => t.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Yields an empty list, not null, when no trigger has the given type.
    /// </summary>
    public async Task<IEnumerable<HostTrigger>> GetTriggersByTypeAsync(HostTriggerType triggerType)
    {
        return await _db.HostTriggers
            .AsNoTracking()
            .Where(t => t.TriggerType == triggerType)
            .OrderBy(t => t.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Null when no trigger has that id.
    /// </summary>
    public async Task<HostTrigger?> GetTriggerByIdAsync(int id)
    {
        return await _db.HostTriggers
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.Id == id)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The id the caller set on <paramref name="trigger"/> is ignored; the database assigns it.
    /// </summary>
    public async Task<ErrorOr<int>> CreateAsync(HostTrigger trigger)
    {
        if (ValidateTrigger(trigger) is { } error)
        {
            return error;
        }

        // A fresh entity keeps the caller's instance out of the context, so that instance is never
        // tracked or saved by reference.
        var created = new HostTrigger();
        CopyFields(trigger, created);

        _db.HostTriggers.Add(created);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return created.Id;
    }

    /// <summary>
    /// Overwrites every field of the stored trigger with the same id.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(HostTrigger trigger)
    {
        // Validating first also guards the lookup below, which reads trigger.Id and would fail on
        // a null trigger.
        if (ValidateTrigger(trigger) is { } error)
        {
            return error;
        }

        // Loaded with tracking so the values CopyFields writes are saved.
        var stored = await _db.HostTriggers
            .FirstOrDefaultAsync(t => t.Id == trigger.Id)
            .ConfigureAwait(false);

        if (stored == null)
        {
            return Error.NotFound("General.NotFound", "Could not find trigger.");
        }

        CopyFields(trigger, stored);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int triggerId)
    {
        var stored = await _db.HostTriggers
            .FirstOrDefaultAsync(t => t.Id == triggerId)
            .ConfigureAwait(false);

        if (stored == null)
        {
            return Error.NotFound("General.NotFound", "Could not find trigger.");
        }

        _db.HostTriggers.Remove(stored);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private static Error? ValidateTrigger(HostTrigger trigger)
    {
        // Null is checked before the URL because every later step reads the trigger's fields.
        if (trigger == null)
        {
            return Error.Validation("General.Validation", "Trigger can't be null.");
        }

        // The URL must hold some non-space text; it is stored as given, without trimming.
        if (string.IsNullOrWhiteSpace(trigger.URL))
        {
            return Error.Validation("General.Validation", "Trigger URL can't be blank.");
        }

        return null;
    }

    /// <summary>
    /// Id is not copied, so an update never changes the stored key.
    /// </summary>
    private static void CopyFields(HostTrigger source, HostTrigger target)
    {
        target.TriggerStatus = source.TriggerStatus;
        target.HttpMethod = source.HttpMethod;
        target.DataFormat = source.DataFormat;
        target.TriggerType = source.TriggerType;
        // A null Queue is stored as an empty string.
        target.Queue = source.Queue ?? string.Empty;
        target.URL = source.URL;
        target.EnableRetry = source.EnableRetry;
        target.RetryCount = source.RetryCount;
        target.RetryWait = source.RetryWait;
    }
}
