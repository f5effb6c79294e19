/*
 * Stores and edits external links through the EF Core context. Reads are untracked and sorted,
 * while create, update and delete each validate or look the link up, change the tracked entity and
 * save at once. Outcomes come back as ErrorOr values, so blank titles, bad URLs and unknown ids
 * are returned to the caller rather than thrown. Create and update share Validate, so both apply
 * the same title and URL rules.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ExternalLinks.Models;

namespace CYNOTIA.Mgr.Services.ExternalLinks;

/// <summary>
/// Default implementation of IExternalLinkService. A link needs a title and an absolute URL.
/// </summary>
public class ExternalLinkService(ManagerContext db) : IExternalLinkService
{
    private readonly ManagerContext _db = db;

    /// <summary>
    /// Read without tracking, ordered by category, then title.
    /// </summary>
    public async Task<IEnumerable<ExternalLink>> GetAllExternalLinksAsync() =>
        await _db.ExternalLinks
            .AsNoTracking()
            .OrderBy(l => l.Category)
            .ThenBy(l => l.Title)
            .ToListAsync()
            .ConfigureAwait(false);

    public async Task<ErrorOr<int>> CreateAsync(AddOrUpdateExternalLink data)
    {
        // Validate returns null when the data is valid, and the empty property pattern matches
        // only a non-null Error, so nothing is added when a rule fails.
        if (Validate(data) is { } error)
        {
            return error;
        }

        // One timestamp serves both fields, so a new link starts with equal created and updated
        // times.
        DateTime now = DateTime.UtcNow;
        var link = new ExternalLink
        {
            Title = data.Title,
            Url = data.Url,
            Category = data.Category,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.ExternalLinks.Add(link);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Id is read after the save because the save fills in the key of the new row.
        return link.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateExternalLink data)
    {
        // This check runs before Validate, so data with no Id and a blank title reports the
        // missing Id.
        if (data.Id is null)
        {
            return Error.Validation("General.Validation", "External link id is required for update.");
        }

        if (Validate(data) is { } error)
        {
            return error;
        }

        // The query is tracked, so the property changes below are written by SaveChangesAsync.
        ExternalLink? link = await _db.ExternalLinks
            .FirstOrDefaultAsync(l => l.Id == data.Id)
            .ConfigureAwait(false);

        if (link is null)
        {
            return Error.NotFound("General.NotFound", "Could not find external link.");
        }

        link.Title = data.Title;
        link.Url = data.Url;
        link.Category = data.Category;
        // CreatedDateTime is left as it is; only the update time moves.
        link.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int externalLinkId)
    {
        ExternalLink? link = await _db.ExternalLinks
            .FirstOrDefaultAsync(l => l.Id == externalLinkId)
            .ConfigureAwait(false);

        if (link is null)
        {
            return Error.NotFound("General.NotFound", "Could not find external link.");
        }

        _db.ExternalLinks.Remove(link);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private static Error? Validate(AddOrUpdateExternalLink data)
    {
        if (string.IsNullOrWhiteSpace(data.Title))
        {
            return Error.Validation("General.Validation", "Title can't be blank.");
        }

        // Relative input such as "/docs", or an empty string, fails here because the URL must be
        // absolute.
        if (!Uri.TryCreate(data.Url, UriKind.Absolute, out _))
        {
            return Error.Validation("General.Validation", $"'{data.Url}' is not an absolute URL.");
        }

        return null;
    }
}
