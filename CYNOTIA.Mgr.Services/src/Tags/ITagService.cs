using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Tags.Models;

namespace CYNOTIA.Mgr.Services.Tags;

public interface ITagService
{
    // CRUD Operations
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateTag data);
    /// <summary>
    /// Create and update share AddOrUpdateTag.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateTag data);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
    /// <summary>
    /// Takes the tag id; AssignByValueAsync does the same job starting from the tag's value.
    /// </summary>
    Task<ErrorOr<Success>> AssignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType);
    /// <summary>
    /// Assigns a tag to an entity given the tag's value (rather than its id).
    /// Returns NotFound if no active tag exists with the given value. Returns
    /// Conflict if the tag is already assigned to this entity.
    /// </summary>
    Task<ErrorOr<Success>> AssignByValueAsync(string tagValue, Guid entityId, TaggableEntityType entityType);
    /// <summary>
    /// Needs both ids and the entity type, because a tag can be attached to several kinds of
    /// entity.
    /// </summary>
    Task<ErrorOr<Success>> UnassignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType);

    // Bulk operations
    /// <summary>
    /// Sets the complete tag list for an entity (add missing, remove unlisted)
    /// </summary>
    Task<ErrorOr<Success>> SetEntityTagsAsync(Guid entityId, TaggableEntityType entityType, List<string> tagValues);

    /// <summary>
    /// Resolve/attach canonical tags onto a live entity's aggregate collection.
    /// Used when the target collection is tracked by an active DbContext.
    /// </summary>
    Task ResolveAndAttachAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replace the currently attached tag collection for a tracked entity.
    /// Used by detached upsert flows that load a live aggregate and then apply
    /// a request-driven tag set.
    /// </summary>
    Task ReplaceAttachedTagsAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default);
}
