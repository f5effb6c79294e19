/*
 * Manages tag rows and their links to orders, pick tickets, order fulfillments and shipping
 * packages. The Guid-based methods work on the join tables directly, and each one picks a join set
 * by TaggableEntityType. EntityExistsAsync and LoadLinksAsync turn an unknown type into a
 * validation error before NewLink is reached. ResolveAndAttachAsync and ReplaceAttachedTagsAsync
 * instead change a Tag collection the caller owns and never save. Setting and attaching both pass
 * values through Normalize and ResolveTagsAsync, which reuse tracked or stored tags before
 * creating new ones.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Tags.Models;

namespace CYNOTIA.Mgr.Services.Tags;

/// <summary>
/// Tags are shared rows keyed by value; an entity holds them through its join table (OrderTag,
/// PickTicketTag, OrderFulfillmentTag, ShippingPackageTag). Values are trimmed, blank values are
/// skipped, and values that differ only in case name the same tag.
/// </summary>
public class TagService(ManagerContext db) : ITagService
{
    private readonly ManagerContext _db = db;

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateTag data)
    {
        // A null Value becomes empty and fails the blank check instead of throwing; ' Rush ' is
        // stored as 'Rush'.
        string value = data.Value?.Trim() ?? string.Empty;
        if (value.Length == 0)
        {
            return Error.Validation("General.Validation", "Tag value can't be blank.");
        }

        // The check runs on the trimmed value, so ' Rush' collides with a stored 'Rush'.
        if (await _db.Tags.AnyAsync(t => t.Value == value).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"A tag already exists with the value '{value}'.");
        }

        DateTime now = DateTime.UtcNow;
        var tag = new Tag { Value = value, CreatedDateTime = now, UpdatedDateTime = now };

        _db.Tags.Add(tag);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Id is read after the save, by which time it is set.
        return tag.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateTag data)
    {
        // Same trimming and blank rule as CreateAsync, checked before the tag is looked up.
        string value = data.Value?.Trim() ?? string.Empty;
        if (value.Length == 0)
        {
            return Error.Validation("General.Validation", "Tag value can't be blank.");
        }

        Tag? tag = await _db.Tags.FirstOrDefaultAsync(t => t.Id == id).ConfigureAwait(false);
        if (tag is null)
        {
            return Error.NotFound("General.NotFound", "Could not find tag.");
        }

        // Leaving out this tag's own id lets an update that keeps the same value succeed.
        if (await _db.Tags.AnyAsync(t => t.Value == value && t.Id != id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"A tag already exists with the value '{value}'.");
        }

        tag.Value = value;
        tag.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The join rows go with the tag (cascade), so every entity holding it loses it.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        Tag? tag = await _db.Tags.FirstOrDefaultAsync(t => t.Id == id).ConfigureAwait(false);
        if (tag is null)
        {
            return Error.NotFound("General.NotFound", "Could not find tag.");
        }

        _db.Tags.Remove(tag);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> AssignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType)
    {
        // The tag is checked before the entity, so a missing tag is reported even when the entity
        // is missing too.
        if (!await _db.Tags.AnyAsync(t => t.Id == tagId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find tag.");
        }

        return await AssignExistingAsync(tagId, entityId, entityType).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> AssignByValueAsync(string tagValue, Guid entityId, TaggableEntityType entityType)
    {
        string value = tagValue?.Trim() ?? string.Empty;
        // Projecting the Guid makes FirstOrDefaultAsync return Guid.Empty when no tag matches,
        // which is the not-found signal below.
        Guid tagId = await _db.Tags
            .Where(t => t.Value == value)
            .Select(t => t.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (tagId == Guid.Empty)
        {
            return Error.NotFound("General.NotFound", $"Could not find tag '{value}'.");
        }

        return await AssignExistingAsync(tagId, entityId, entityType).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UnassignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType)
    {
        // There is no entity or tag lookup here. An unknown entity type comes back from
        // LoadLinksAsync as a validation error. A missing entity, a missing tag or an absent link
        // all end in the NotFound below.
        var links = await LoadLinksAsync(entityId, entityType, [tagId]).ConfigureAwait(false);
        if (links.IsError)
        {
            return links.Errors;
        }

        if (links.Value.Count == 0)
        {
            return Error.NotFound("General.NotFound", "The tag is not assigned to this entity.");
        }

        // The links are plain objects; the context works out each one's join type when removing
        // them.
        _db.RemoveRange(links.Value);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Values with no tag yet create one; the entity ends up holding exactly the listed tags.
    /// </summary>
    public async Task<ErrorOr<Success>> SetEntityTagsAsync(Guid entityId, TaggableEntityType entityType, List<string> tagValues)
    {
        // Checked first so that an unsupported type fails before any tag is created.
        var exists = await EntityExistsAsync(entityId, entityType).ConfigureAwait(false);
        if (exists.IsError)
        {
            return exists.Errors;
        }

        if (!exists.Value)
        {
            return Error.NotFound("General.NotFound", $"Could not find {entityType}.");
        }

        // New tags created for this call record 'API' as UpdatedBy; no cancellation token is
        // passed.
        List<Tag> wanted = await ResolveTagsAsync(Normalize(tagValues), "API", default).ConfigureAwait(false);
        var wantedIds = wanted.Select(t => t.Id).ToHashSet();

        // Value is read without an IsError check because the type already passed
        // EntityExistsAsync, so a join set exists for it.
        var current = await LoadLinksAsync(entityId, entityType, null).ConfigureAwait(false);
        // Example: the entity holds A and B and the list is B and C. The A link is removed here
        // and a C link is added below.
        _db.RemoveRange(current.Value.Where(l => !wantedIds.Contains(TagIdOf(l))));

        var held = current.Value.Select(TagIdOf).ToHashSet();
        foreach (Tag tag in wanted.Where(t => !held.Contains(t.Id)))
        {
            _db.Add(NewLink(entityId, entityType, tag.Id));
        }

        // One save writes the new tags, the removed links and the added links together; an empty
        // list removes every link.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Adds the tags for the values the collection does not hold yet; nothing is saved here, the
    /// caller's save stores new tags and links together.
    /// </summary>
    public async Task ResolveAndAttachAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default)
    {
        // Values the collection already holds, in any case, are dropped: with 'Rush' attached, '
        // rush ' adds nothing.
        var missing = Normalize(values)
            .Where(v => !targetCollection.Any(t => string.Equals(t.Value, v, StringComparison.OrdinalIgnoreCase)))
            .ToList();

        foreach (Tag tag in await ResolveTagsAsync(missing, updatedBy, cancellationToken).ConfigureAwait(false))
        {
            targetCollection.Add(tag);
        }
    }

    public async Task ReplaceAttachedTagsAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default)
    {
        // Example: holding Rush and Fragile, the values 'rush' and 'Hold' drop Fragile, keep Rush
        // as stored and add Hold.
        var wanted = Normalize(values).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // ToList takes a snapshot so the loop can remove from the collection it is reading.
        foreach (Tag tag in targetCollection.Where(t => !wanted.Contains(t.Value)).ToList())
        {
            targetCollection.Remove(tag);
        }

        // The raw values are passed on; ResolveAndAttachAsync normalizes them again and adds only
        // those still missing.
        await ResolveAndAttachAsync(targetCollection, values, updatedBy, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Distinct keeps the first spelling, so ['Rush', ' rush ', '', 'Hold'] becomes ['Rush',
    /// 'Hold'], and a null list gives an empty one.
    /// </summary>
    private static List<string> Normalize(IEnumerable<string>? values) =>
        (values ?? [])
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Finds the tag for each value among tracked and stored tags, and adds a new tag for the rest,
    /// so two entities tagged in one unit of work share one new tag.
    /// </summary>
    private async Task<List<Tag>> ResolveTagsAsync(List<string> values, string updatedBy, CancellationToken cancellationToken)
    {
        // No values means no query and no new tags.
        if (values.Count == 0)
        {
            return [];
        }

        var known = new Dictionary<string, Tag>(StringComparer.OrdinalIgnoreCase);
        // Tracked tags come first, so a tag added earlier in this unit of work but not yet saved
        // is reused. TryAdd keeps the first of any tags that differ only in case.
        foreach (Tag local in _db.Tags.Local)
        {
            known.TryAdd(local.Value, local);
        }

        // Contains becomes a database IN query. Its matches are then looked up through the
        // dictionary, ignoring case, and TryAdd leaves any tracked entry in place.
        var stored = await _db.Tags
            .Where(t => values.Contains(t.Value))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        foreach (Tag tag in stored)
        {
            known.TryAdd(tag.Value, tag);
        }

        var result = new List<Tag>(values.Count);
        DateTime now = DateTime.UtcNow;
        foreach (string value in values)
        {
            // An unknown value gets a new Tag added to the context, stored by the next
            // SaveChangesAsync on this context.
            if (!known.TryGetValue(value, out Tag? tag))
            {
                tag = new Tag { Value = value, UpdatedBy = updatedBy, CreatedDateTime = now, UpdatedDateTime = now };
                _db.Tags.Add(tag);
                known[value] = tag;
            }

            result.Add(tag);
        }

        return result;
    }

    private async Task<ErrorOr<Success>> AssignExistingAsync(Guid tagId, Guid entityId, TaggableEntityType entityType)
    {
        var exists = await EntityExistsAsync(entityId, entityType).ConfigureAwait(false);
        if (exists.IsError)
        {
            return exists.Errors;
        }

        if (!exists.Value)
        {
            return Error.NotFound("General.NotFound", $"Could not find {entityType}.");
        }

        var links = await LoadLinksAsync(entityId, entityType, [tagId]).ConfigureAwait(false);
        // Value is read without an IsError check because EntityExistsAsync above has accepted the
        // type.
        if (links.Value.Count > 0)
        {
            return Error.Conflict("General.Conflict", "The tag is already assigned to this entity.");
        }

        _db.Add(NewLink(entityId, entityType, tagId));
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private static Error UnsupportedType(TaggableEntityType entityType) =>
        Error.Validation("General.Validation", $"Entity type '{entityType}' can't be tagged.");

    /// <summary>
    /// Each arm yields a bool or an Error, and both convert to ErrorOr&lt;bool&gt;; an unknown type
    /// gives the validation error.
    /// </summary>
    private async Task<ErrorOr<bool>> EntityExistsAsync(Guid entityId, TaggableEntityType entityType) =>
        entityType switch
        {
            TaggableEntityType.Order => await _db.Orders.AnyAsync(e => e.Id == entityId).ConfigureAwait(false),
            TaggableEntityType.PickTicket => await _db.PickTickets.AnyAsync(e => e.Id == entityId).ConfigureAwait(false),
            TaggableEntityType.OrderFulfillment => await _db.OrderFulfillments.AnyAsync(e => e.Id == entityId).ConfigureAwait(false),
            TaggableEntityType.ShippingPackage => await _db.ShippingPackages.AnyAsync(e => e.Id == entityId).ConfigureAwait(false),
            _ => UnsupportedType(entityType),
        };

    /// <summary>
    /// The entity's join rows, all of them or only those for tagIds.
    /// </summary>
    private async Task<ErrorOr<List<object>>> LoadLinksAsync(Guid entityId, TaggableEntityType entityType, Guid[]? tagIds)
    {
        // Each arm spreads its typed list into List<object>, so one result covers four join types.
        // A null tagIds matches every link of the entity.
        List<object> links = entityType switch
        {
            TaggableEntityType.Order => [.. await _db.OrderTags
                .Where(l => l.OrderId == entityId && (tagIds == null || tagIds.Contains(l.TagId)))
                .ToListAsync().ConfigureAwait(false)],
            TaggableEntityType.PickTicket => [.. await _db.PickTicketTags
                .Where(l => l.PickTicketId == entityId && (tagIds == null || tagIds.Contains(l.TagId)))
                .ToListAsync().ConfigureAwait(false)],
            TaggableEntityType.OrderFulfillment => [.. await _db.OrderFulfillmentTags
                .Where(l => l.OrderFulfillmentId == entityId && (tagIds == null || tagIds.Contains(l.TagId)))
                .ToListAsync().ConfigureAwait(false)],
            TaggableEntityType.ShippingPackage => [.. await _db.ShippingPackageTags
                .Where(l => l.ShippingPackageId == entityId && (tagIds == null || tagIds.Contains(l.TagId)))
                .ToListAsync().ConfigureAwait(false)],
            _ => null!,
        };

        // The null! arm marks an unknown type, which is turned here into the validation error.
        return links is null ? UnsupportedType(entityType) : links;
    }

    /// <summary>
    /// Returns Guid.Empty for an object that is not one of the four join types.
    /// </summary>
    private static Guid TagIdOf(object link) => link switch
    {
        OrderTag l => l.TagId,
        PickTicketTag l => l.TagId,
        OrderFulfillmentTag l => l.TagId,
        ShippingPackageTag l => l.TagId,
        _ => Guid.Empty,
    };

    /// <summary>
    /// Any type not listed builds a ShippingPackageTag. Callers reach this only after
    /// EntityExistsAsync has accepted the type, so only ShippingPackage lands in the default arm.
    /// </summary>
    private static object NewLink(Guid entityId, TaggableEntityType entityType, Guid tagId) => entityType switch
    {
        TaggableEntityType.Order => new OrderTag { OrderId = entityId, TagId = tagId },
        TaggableEntityType.PickTicket => new PickTicketTag { PickTicketId = entityId, TagId = tagId },
        TaggableEntityType.OrderFulfillment => new OrderFulfillmentTag { OrderFulfillmentId = entityId, TagId = tagId },
        _ => new ShippingPackageTag { ShippingPackageId = entityId, TagId = tagId },
    };
}
