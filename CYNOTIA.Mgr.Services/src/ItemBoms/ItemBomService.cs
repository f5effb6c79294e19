/*
 * Authors and resolves bills of materials. Each ItemBom is one document per item and facility,
 * where a null facility means tenant-wide, and it holds numbered versions with component lines.
 * Write paths first run ValidateComponentsAsync, then find or create the document and build a
 * version with NewVersionAsync. When the version must go live, they call ActivateAsync, which ends
 * the open Active versions of the same document. Only the public methods call SaveChangesAsync, so
 * a new document, its version and the changes to its predecessors are written together.
 * GetActiveAsync reads without tracking and picks the version in force at a given instant,
 * preferring a facility-local document.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;

namespace CYNOTIA.Mgr.Services.ItemBoms;

/// <summary>
/// Default implementation of IItemBomService. A BOM document is kept per item and facility; its
/// versions go Draft → Active → Superseded or Retired, and only a Draft is edited.
/// </summary>
public class ItemBomService : IItemBomService
{
    private readonly ManagerContext _db;

    public ItemBomService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Always produces a Draft, even when the document already has versions; its number continues
    /// from the document's highest.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateBomAsync(CreateItemBom data, CancellationToken cancellationToken = default)
    {
        var validation = await ValidateComponentsAsync(data.ItemMasterId, data.Components, cancellationToken).ConfigureAwait(false);
        if (validation.IsError) return validation.Errors;

        var bom = await GetOrCreateBomAsync(data.ItemMasterId, data.FacilityId, cancellationToken).ConfigureAwait(false);
        var version = await NewVersionAsync(bom, data.OutputQuantity, data.Yield, data.Notes, data.Components, cancellationToken).ConfigureAwait(false);
        // NewVersionAsync sets no status, so the Draft status is set here before the save.
        version.Status = ItemBomVersionStatus.Draft;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return version.Id;
    }

    public async Task<ErrorOr<Guid>> AddVersionAsync(AddItemBomVersion data, CancellationToken cancellationToken = default)
    {
        // These checks run before any database access, so a bad status or window is reported even
        // for an unknown item. Active with any date gives ActiveWithWindow. A Draft whose
        // expiration equals its effective date gives InvalidWindow, because equal times fail the
        // <= test.
        if (data.Status is not (ItemBomVersionStatus.Draft or ItemBomVersionStatus.Active))
            return ItemBomErrors.InvalidStatus(data.Status);
        if (data.Status == ItemBomVersionStatus.Active && (data.EffectiveDatetime.HasValue || data.ExpirationDatetime.HasValue))
            return ItemBomErrors.ActiveWithWindow;
        if (data.EffectiveDatetime.HasValue && data.ExpirationDatetime.HasValue && data.ExpirationDatetime <= data.EffectiveDatetime)
            return ItemBomErrors.InvalidWindow;

        var validation = await ValidateComponentsAsync(data.ItemMasterId, data.Components, cancellationToken).ConfigureAwait(false);
        if (validation.IsError) return validation.Errors;

        // Unlike CreateBomAsync, this never creates the document: adding a version for an item
        // with no BOM at that facility returns BomNotFound.
        var bom = await _db.ItemBoms
            .FirstOrDefaultAsync(b => b.ItemMasterId == data.ItemMasterId && b.FacilityId == data.FacilityId, cancellationToken)
            .ConfigureAwait(false);
        if (bom is null) return ItemBomErrors.BomNotFound(data.ItemMasterId);

        var version = await NewVersionAsync(bom, data.OutputQuantity, data.Yield, data.Notes, data.Components, cancellationToken).ConfigureAwait(false);
        if (data.Status == ItemBomVersionStatus.Active)
        {
            // Activation starts now, so any current Active version of the document is superseded
            // immediately.
            await ActivateAsync(bom.Id, version, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            version.Status = ItemBomVersionStatus.Draft;
            // Without an effective date, EffectiveFromUtc keeps the value NewVersionAsync left. If
            // that is still the default, PublishVersionAsync reads it as "take effect on publish".
            if (data.EffectiveDatetime.HasValue) version.EffectiveFromUtc = data.EffectiveDatetime.Value;
            version.EffectiveThroughUtc = data.ExpirationDatetime;
        }

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return version.Id;
    }

    public async Task<ErrorOr<Success>> UpdateDraftComponentsAsync(Guid versionId, IReadOnlyList<DraftItemBomComponent> components, CancellationToken cancellationToken = default)
    {
        // ItemBom supplies the parent item id that validation needs, and Components are loaded so
        // the diff below sees every existing line.
        var version = await _db.ItemBomVersions
            .Include(v => v.ItemBom)
            .Include(v => v.Components)
            .FirstOrDefaultAsync(v => v.Id == versionId, cancellationToken)
            .ConfigureAwait(false);
        if (version is null) return ItemBomErrors.VersionNotFound(versionId);
        // Active, Superseded and Retired versions are refused with a Conflict; only a Draft is
        // edited.
        if (version.Status != ItemBomVersionStatus.Draft) return ItemBomErrors.NotDraft(versionId, version.Status);

        var validation = await ValidateComponentsAsync(version.ItemBom.ItemMasterId, components, cancellationToken).ConfigureAwait(false);
        if (validation.IsError) return validation.Errors;

        // Lines kept by item are updated in place; the others are removed or added.
        var wanted = components.ToDictionary(c => c.ItemMasterId);
        foreach (var existing in version.Components.ToList())
        {
            if (wanted.Remove(existing.ItemMasterId, out var component))
            {
                existing.Sequence = component.Sequence;
                existing.Quantity = component.Quantity;
            }
            else
            {
                version.Components.Remove(existing);
                // The line is dropped from the loaded collection and also marked for deletion in
                // the context, so the save deletes its row.
                _db.ItemBomComponents.Remove(existing);
            }
        }
        foreach (var component in wanted.Values)
        {
            // New lines get a time-ordered version-7 GUID and point at this version explicitly.
            var line = new ItemBomComponent
            {
                Id = Guid.CreateVersion7(),
                ItemBomVersionId = version.Id,
                Sequence = component.Sequence,
                ItemMasterId = component.ItemMasterId,
                Quantity = component.Quantity
            };
            _db.ItemBomComponents.Add(line);
            version.Components.Add(line);
        }
        version.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// A Draft with no start date takes effect now; one with a future start date stays scheduled
    /// and the version it replaces runs until then.
    /// </summary>
    public async Task<ErrorOr<Success>> PublishVersionAsync(Guid versionId, CancellationToken cancellationToken = default)
    {
        var version = await _db.ItemBomVersions
            .Include(v => v.Components)
            .FirstOrDefaultAsync(v => v.Id == versionId, cancellationToken)
            .ConfigureAwait(false);
        if (version is null) return ItemBomErrors.VersionNotFound(versionId);
        if (version.Status != ItemBomVersionStatus.Draft) return ItemBomErrors.NotDraft(versionId, version.Status);
        // A version with no component lines can't be published.
        if (version.Components.Count == 0) return ItemBomErrors.NoComponents;

        var now = DateTime.UtcNow;
        // A Draft with a future start keeps it, and ActivateAsync ends the current version at that
        // time but leaves it Active until then. A Draft with no start, or a past one, supersedes
        // the current version at once.
        var effectiveFrom = version.EffectiveFromUtc == default ? now : version.EffectiveFromUtc;
        await ActivateAsync(version.ItemBomId, version, effectiveFrom, cancellationToken).ConfigureAwait(false);

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RetireVersionAsync(Guid versionId, CancellationToken cancellationToken = default)
    {
        var version = await _db.ItemBomVersions
            .FirstOrDefaultAsync(v => v.Id == versionId, cancellationToken)
            .ConfigureAwait(false);
        if (version is null) return ItemBomErrors.VersionNotFound(versionId);
        // Only an Active version can be retired, and that includes one whose start is still in the
        // future.
        if (version.Status != ItemBomVersionStatus.Active) return ItemBomErrors.NotActive(versionId, version.Status);

        var now = DateTime.UtcNow;
        version.Status = ItemBomVersionStatus.Retired;
        // The end is only ever pulled in, never extended. An Active version already set to end
        // before now keeps its earlier end.
        if (version.EffectiveThroughUtc is null || version.EffectiveThroughUtc > now)
            version.EffectiveThroughUtc = now;
        version.UpdatedDateTime = now;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Creates a version from the staged components and makes it the Active one at once.
    /// </summary>
    public async Task<ErrorOr<Guid>> SetActiveAsync(SetActiveItemBom data, CancellationToken cancellationToken = default)
    {
        var validation = await ValidateComponentsAsync(data.ItemMasterId, data.Components, cancellationToken).ConfigureAwait(false);
        if (validation.IsError) return validation.Errors;

        // Unlike AddVersionAsync, this creates the document when the item has none for that
        // facility.
        var bom = await GetOrCreateBomAsync(data.ItemMasterId, data.FacilityId, cancellationToken).ConfigureAwait(false);
        var version = await NewVersionAsync(bom, data.OutputQuantity, data.Yield, data.Notes, data.Components, cancellationToken).ConfigureAwait(false);
        await ActivateAsync(bom.Id, version, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return version.Id;
    }

    public async Task<ErrorOr<ItemBomVersion>> GetActiveAsync(int itemMasterId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default)
    {
        // A candidate needs an active document, an Active version, and asOfUtc inside
        // [EffectiveFromUtc, EffectiveThroughUtc), with the end exclusive. Tenant-wide documents
        // always compete with the requested facility's. AsSplitQuery loads components and
        // substitutes in separate queries instead of one joined result.
        var candidates = await _db.ItemBomVersions
            .AsNoTracking()
            .Include(v => v.ItemBom)
            .Include(v => v.Components)
                .ThenInclude(c => c.Substitutes)
            .AsSplitQuery()
            .Where(v => v.ItemBom.ItemMasterId == itemMasterId
                        && v.ItemBom.IsActive
                        && v.Status == ItemBomVersionStatus.Active
                        && (v.ItemBom.FacilityId == null || v.ItemBom.FacilityId == facilityId)
                        && v.EffectiveFromUtc <= asOfUtc
                        && (v.EffectiveThroughUtc == null || v.EffectiveThroughUtc > asOfUtc))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // A facility-local version wins over a tenant-wide one.
        var version = candidates
            .OrderBy(v => v.ItemBom.FacilityId == null ? 1 : 0)
            .ThenByDescending(v => v.EffectiveFromUtc)
            .FirstOrDefault();
        // The ordering puts facility-local versions (key 0) before tenant-wide ones (key 1), then
        // the latest start first. So a tenant-wide version that started later still loses to a
        // local one in force. No candidate gives ActiveVersionNotFound.
        if (version is null) return ItemBomErrors.ActiveVersionNotFound(itemMasterId);

        // Components are sorted by Sequence in memory. The entity is untracked, so replacing the
        // collection writes nothing back.
        version.Components = version.Components.OrderBy(c => c.Sequence).ToList();
        return version;
    }

    private async Task<ErrorOr<Success>> ValidateComponentsAsync(int itemMasterId, IReadOnlyList<DraftItemBomComponent> components, CancellationToken cancellationToken)
    {
        // Checks return the first failure in this order: missing parent, empty list, then per line
        // a self-reference or a quantity of zero or less, then unknown component items.
        if (!await _db.ItemMasters.AnyAsync(i => i.Id == itemMasterId, cancellationToken).ConfigureAwait(false))
            return ItemBomErrors.ItemMasterNotFound(itemMasterId);
        if (components.Count == 0)
            return ItemBomErrors.NoComponents;

        foreach (var component in components)
        {
            if (component.ItemMasterId == itemMasterId) return ItemBomErrors.SelfReference(itemMasterId);
            if (component.Quantity <= 0) return ItemBomErrors.InvalidQuantity(component.ItemMasterId);
        }

        // Distinct ids are checked in one query, and only the first missing id in request order is
        // reported. For example, ids 4, 5 and 6 with 5 and 6 absent give ComponentNotFound(5).
        var ids = components.Select(c => c.ItemMasterId).Distinct().ToList();
        var found = await _db.ItemMasters.Where(i => ids.Contains(i.Id)).Select(i => i.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
        var missing = ids.Except(found).ToList();
        if (missing.Count > 0) return ItemBomErrors.ComponentNotFound(missing[0]);

        return Result.Success;
    }

    private async Task<ItemBom> GetOrCreateBomAsync(int itemMasterId, Guid? facilityId, CancellationToken cancellationToken)
    {
        // A new document is only added to the context here; the caller's save writes it together
        // with its first version.
        var bom = await _db.ItemBoms
            .FirstOrDefaultAsync(b => b.ItemMasterId == itemMasterId && b.FacilityId == facilityId, cancellationToken)
            .ConfigureAwait(false);
        if (bom is not null) return bom;

        var now = DateTime.UtcNow;
        bom = new ItemBom
        {
            Id = Guid.CreateVersion7(),
            ItemMasterId = itemMasterId,
            FacilityId = facilityId,
            IsActive = true,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };
        _db.ItemBoms.Add(bom);
        return bom;
    }

    private async Task<ItemBomVersion> NewVersionAsync(ItemBom bom, int outputQuantity, decimal yield, string? notes, IReadOnlyList<DraftItemBomComponent> components, CancellationToken cancellationToken)
    {
        // Numbering continues from the highest stored version. The nullable cast makes MaxAsync
        // yield null instead of throwing on no rows, so the first version gets 1; that includes a
        // document created but not yet saved.
        var lastNumber = await _db.ItemBomVersions
            .Where(v => v.ItemBomId == bom.Id)
            .Select(v => (int?)v.VersionNumber)
            .MaxAsync(cancellationToken)
            .ConfigureAwait(false) ?? 0;

        var now = DateTime.UtcNow;
        var version = new ItemBomVersion
        {
            Id = Guid.CreateVersion7(),
            ItemBomId = bom.Id,
            VersionNumber = lastNumber + 1,
            OutputQuantity = outputQuantity,
            Yield = yield,
            Notes = notes ?? string.Empty,
            CreatedDateTime = now,
            UpdatedDateTime = now,
            Components = components.Select(c => new ItemBomComponent
            {
                Id = Guid.CreateVersion7(),
                Sequence = c.Sequence,
                ItemMasterId = c.ItemMasterId,
                Quantity = c.Quantity
            }).ToList()
        };
        // Adding the version also stages the component lines reachable through its Components
        // collection.
        _db.ItemBomVersions.Add(version);
        return version;
    }

    /// <summary>
    /// Makes the version Active from the given time. Open Active versions of the same BOM end
    /// then, and are Superseded when that time is not in the future.
    /// </summary>
    private async Task ActivateAsync(Guid bomId, ItemBomVersion version, DateTime effectiveFrom, CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        // Collects the other Active versions of the same document, including ones whose start is
        // still ahead.
        var current = await _db.ItemBomVersions
            .Where(v => v.ItemBomId == bomId && v.Id != version.Id && v.Status == ItemBomVersionStatus.Active)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        foreach (var previous in current)
        {
            // A predecessor that is open, or ends after effectiveFrom, is cut to end at
            // effectiveFrom; one that ends earlier keeps its end. With a future effectiveFrom it
            // stays Active, so GetActiveAsync still returns it until then. With effectiveFrom now
            // or earlier, it becomes Superseded at once.
            if (previous.EffectiveThroughUtc is null || previous.EffectiveThroughUtc > effectiveFrom)
                previous.EffectiveThroughUtc = effectiveFrom;
            if (effectiveFrom <= now)
                previous.Status = ItemBomVersionStatus.Superseded;
            previous.UpdatedDateTime = now;
        }

        version.Status = ItemBomVersionStatus.Active;
        version.EffectiveFromUtc = effectiveFrom;
        version.UpdatedDateTime = now;
    }
}
