/*
 * Manages picking processes and the links that restrict carts to them, all through one database
 * context, and reports every outcome as an ErrorOr value rather than throwing for expected
 * failures. Create and update validate the name and check it against existing names ignoring case
 * before writing. Cart links are added one at a time or in bulk. Before any cart is linked,
 * CartsCarryingOtherWorkAsync screens out carts that already hold pick ticket lines for a process
 * they are not linked to. Inserts are guarded by a pre-check plus a catch for duplicate-key errors
 * from SQL Server, so a race between two callers becomes a Conflict result.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickingProcesses.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PickingProcesses;

public class PickingProcessService : IPickingProcessService
{
    /// <summary>
    /// Shared by every method; pending adds, removes and edits are written only when
    /// SaveChangesAsync runs, except in RemoveCartsAsync, which deletes directly in the database.
    /// </summary>
    private readonly ManagerContext _db;

    public PickingProcessService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Loaded without tracking, so changes a caller makes to the returned entity are not saved by a
    /// later SaveChangesAsync on this context.
    /// </summary>
    public async Task<ErrorOr<PickingProcess>> GetPickingProcessAsync(Guid id)
    {
        PickingProcess? entity = await _db.PickingProcesses
            .AsNoTracking()
            .FirstOrDefaultAsync(o => o.Id == id)
            .ConfigureAwait(false);

        if (entity is null)
        {
            return Error.NotFound(description: "Could not find picking process.");
        }

        return entity;
    }

    public async Task<ErrorOr<PickingProcess>> GetPickingProcessAsync(string name)
    {
        // Whitespace-only names are rejected here, while CreateAsync and UpdateAsync reject only
        // null or empty names, so "  " can be stored but not looked up.
        if (string.IsNullOrWhiteSpace(name))
        {
            return Error.Validation(description: "Order process name can't be blank.");
        }

        // Compared with plain ==, unlike the upper-cased comparison used in CreateAsync and
        // UpdateAsync.
        PickingProcess? entity = await _db.PickingProcesses
            .AsNoTracking()
            .FirstOrDefaultAsync(o => o.Name == name)
            .ConfigureAwait(false);

        if (entity is null)
        {
            return Error.NotFound(description: $"Could not find picking process, '{name}'.");
        }

        return entity;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePickingProcess data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation(description: "Name can't be blank.");
        }

        // Upper-casing both sides makes the duplicate check ignore case: an existing "Zone A"
        // blocks a new "ZONE a".
        if (await _db.PickingProcesses.AnyAsync(a => a.Name.ToUpper().Equals(data.Name.ToUpper())).ConfigureAwait(false))
        {
            return Error.Conflict(description: "A Picking Process with the same name already exists.");
        }

        // One timestamp is shared by the process and its links, so their created and updated times
        // match exactly.
        DateTime now = DateTime.UtcNow;

        PickingProcess pickingProcess = new()
        {
            Name = data.Name,
            Description = data.Description,
            PickMethod = data.PickMethod,
            BgColor = data.BgColor,
            FgColor = data.FgColor,
            UpdatedBy = updatedBy,
            UpdatedDateTime = now,
            CreatedDateTime = now,
        };

        // Only staged here; if the cart check below fails, the method returns before
        // SaveChangesAsync and this call writes nothing.
        _db.PickingProcesses.Add(pickingProcess);

        if (data.CartIds is not null && data.CartIds.Count > 0)
        {
            // Duplicates are removed so the count comparison below is fair: [3, 3, 5] becomes [3,
            // 5], and two found carts then mean both exist.
            List<int> cartIds = data.CartIds.Distinct().ToList();

            List<int> existingCartIds = await _db.Carts
                .Where(c => cartIds.Contains(c.Id))
                .Select(c => c.Id)
                .ToListAsync()
                .ConfigureAwait(false);

            // A mismatch means at least one id does not exist: requested [3, 5] with only cart 3
            // found gives 1 against 2, so NotFound.
            if (existingCartIds.Count != cartIds.Count)
            {
                return Error.NotFound(description: "One or more carts could not be found.");
            }

            // The links are attached through the navigation collection without setting
            // PickingProcessId, so EF fills it from the new process when saving.
            pickingProcess.Carts.AddRange(existingCartIds.Select(cartId => new PickingProcessToCart
            {
                CartId = cartId,
                UpdatedBy = updatedBy,
                UpdatedDateTime = now,
                CreatedDateTime = now,
            }));
        }

        // Writes the process and its links in one call; the Id is read only after this so that any
        // database-generated key has been assigned.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return pickingProcess.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePickingProcess data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation(description: "Name can't be blank.");
        }

        // The process's own Id is excluded, so renaming "Zone A" to "ZONE A" on the same record is
        // allowed.
        if (await _db.PickingProcesses.AnyAsync(a => a.Name.ToUpper().Equals(data.Name.ToUpper()) && a.Id != data.Id).ConfigureAwait(false))
        {
            return Error.Conflict(description: "A Picking Process with the same name already exists.");
        }

        // Tracked query, so the property assignments below are detected and written by
        // SaveChangesAsync.
        PickingProcess? pickingProcess = await _db.PickingProcesses
            .FirstOrDefaultAsync(o => o.Id == data.Id)
            .ConfigureAwait(false);

        if (pickingProcess is null)
        {
            return Error.NotFound(description: "Picking Process not found.");
        }

        // Only scalar fields are updated; data.CartIds is not read here, so existing cart links
        // stay as they are.
        pickingProcess.Name = data.Name;
        pickingProcess.Description = data.Description;
        pickingProcess.PickMethod = data.PickMethod;
        pickingProcess.BgColor = data.BgColor;
        pickingProcess.FgColor = data.FgColor;
        pickingProcess.UpdatedBy = updatedBy;
        pickingProcess.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        PickingProcess? pickingProcess = await _db.PickingProcesses
            .FirstOrDefaultAsync(a => a.Id == id)
            .ConfigureAwait(false);

        if (pickingProcess is null)
        {
            return Error.NotFound(description: "Picking Process not found.");
        }

        _db.PickingProcesses.Remove(pickingProcess);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Checks run in a fixed order (existing link, process, cart, other work), and the first
    /// failure decides which error the caller sees.
    /// </summary>
    public async Task<ErrorOr<Guid>> AddCartAsync(Guid pickingProcessId, int cartId, string updatedBy)
    {
        bool alreadyLinked = await _db.PickingProcessesToCarts
            .AnyAsync(pc => pc.PickingProcessId == pickingProcessId && pc.CartId == cartId)
            .ConfigureAwait(false);

        if (alreadyLinked)
        {
            return Error.Conflict(description: "Cart is already linked to this Picking Process.");
        }

        bool processExists = await _db.PickingProcesses
            .AnyAsync(pp => pp.Id == pickingProcessId)
            .ConfigureAwait(false);

        if (!processExists)
        {
            return Error.NotFound(description: "Picking Process not found.");
        }

        bool cartExists = await _db.Carts
            .AnyAsync(c => c.Id == cartId)
            .ConfigureAwait(false);

        if (!cartExists)
        {
            return Error.NotFound(description: "Cart not found.");
        }

        // Reject if the cart is carrying pick ticket lines of a different Picking Process
        // that this cart is not restricted to.
        List<(int Id, string Label)> skipped = await CartsCarryingOtherWorkAsync(pickingProcessId, new List<int> { cartId }).ConfigureAwait(false);
        if (skipped.Count > 0)
        {
            return Error.Conflict(description: $"Cart '{skipped[0].Label}' is carrying work for another picking process. Clear it before restricting it.");
        }

        DateTime now = DateTime.UtcNow;

        PickingProcessToCart link = NewLink(pickingProcessId, cartId, updatedBy, now);

        _db.PickingProcessesToCarts.Add(link);

        // The pre-check can be passed by two callers at once; the database's unique constraint
        // then rejects the second insert, which is reported as the same Conflict.
        try
        {
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateException ex) when (IsUniqueViolation(ex))
        {
            return Error.Conflict(description: "Cart is already linked to this Picking Process.");
        }

        return link.Id;
    }

    /// <summary>
    /// Returns how many links were created and the labels of carts that were skipped; carts already
    /// linked are dropped quietly and appear in neither.
    /// </summary>
    public async Task<ErrorOr<CartLinkResult>> AddCartsAsync(Guid pickingProcessId, IEnumerable<int> cartIds, string updatedBy)
    {
        List<int> requested = cartIds.Distinct().ToList();
        if (requested.Count == 0)
        {
            return new CartLinkResult(0, Array.Empty<string>());
        }

        bool processExists = await _db.PickingProcesses
            .AnyAsync(pp => pp.Id == pickingProcessId)
            .ConfigureAwait(false);

        if (!processExists)
        {
            return Error.NotFound(description: "Picking Process not found.");
        }

        List<int> existingCartIds = await _db.Carts
            .Where(c => requested.Contains(c.Id))
            .Select(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // Same rule as CreateAsync: any unknown id fails the whole request, and nothing is linked.
        if (existingCartIds.Count != requested.Count)
        {
            return Error.NotFound(description: "One or more carts could not be found.");
        }

        List<int> alreadyLinked = await _db.PickingProcessesToCarts
            .Where(pc => pc.PickingProcessId == pickingProcessId && requested.Contains(pc.CartId))
            .Select(pc => pc.CartId)
            .ToListAsync()
            .ConfigureAwait(false);

        // Example: existing [1, 2, 3] with cart 2 already linked gives candidates [1, 3].
        List<int> candidates = existingCartIds.Except(alreadyLinked).ToList();

        // Skip (don't restrict) carts carrying pick ticket lines of a different Picking
        // Process. Surface them so the caller can warn the operator that those carts were not added.
        List<(int Id, string Label)> skipped = await CartsCarryingOtherWorkAsync(pickingProcessId, candidates).ConfigureAwait(false);
        HashSet<int> skippedIds = skipped.Select(s => s.Id).ToHashSet();

        DateTime now = DateTime.UtcNow;

        // Continuing the example, if cart 3 is skipped, only cart 1 is linked and the result is
        // (1, [label of cart 3]).
        List<int> toLink = candidates.Where(id => !skippedIds.Contains(id)).ToList();

        _db.PickingProcessesToCarts.AddRange(toLink.Select(cartId =>
            NewLink(pickingProcessId, cartId, updatedBy, now)));

        try
        {
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateException ex) when (IsUniqueViolation(ex))
        {
            // Another caller linked one of these carts to this process between our existence check and insert.
            return Error.Conflict(description: "One or more carts were linked to this Picking Process by someone else. Refresh and try again.");
        }

        return new CartLinkResult(toLink.Count, skipped.Select(s => s.Label).ToList());
    }

    // Candidate carts whose current pick ticket lines belong to a different Picking
    // Process that they are not restricted to, ordered by label.
    private async Task<List<(int Id, string Label)>> CartsCarryingOtherWorkAsync(Guid pickingProcessId, List<int> cartIds)
    {
        // An empty list returns at once, so no query is sent.
        if (cartIds.Count == 0)
        {
            return new List<(int Id, string Label)>();
        }

        // A cart qualifies when any of its current lines belongs to a ticket whose process is set,
        // is not the target process, and has no link to that cart. Example: a cart holding a line
        // for process P and linked to P is not flagged; the same cart without that link is
        // flagged.
        var carts = await _db.Carts
            .AsNoTracking()
            .Where(c => cartIds.Contains(c.Id) &&
                        c.CurrentCartPickTicketLines.Any(ptl =>
                            ptl.PickTicket.PickingProcessId != null
                            && ptl.PickTicket.PickingProcessId != pickingProcessId
                            && !c.PickingProcesses.Any(pc => pc.PickingProcessId == ptl.PickTicket.PickingProcessId)))
            .OrderBy(c => c.Label)
            .Select(c => new { c.Id, c.Label })
            .ToListAsync()
            .ConfigureAwait(false);

        // Converts the anonymous projection into the named tuple shape that the callers index by
        // Id and Label.
        return carts.Select(b => (b.Id, b.Label)).ToList();
    }

    /// <summary>
    /// 2601 and 2627 are the SQL Server error numbers for duplicate keys in a unique index and a
    /// unique constraint.
    /// </summary>
    private static bool IsUniqueViolation(DbUpdateException e) =>
        e.InnerException is SqlException { Number: 2601 or 2627 };

    /// <summary>
    /// ExecuteDeleteAsync issues a DELETE directly, without the change tracker or SaveChangesAsync;
    /// ids with no link are ignored, so the count returned can be lower than the number requested.
    /// </summary>
    public async Task<ErrorOr<int>> RemoveCartsAsync(Guid pickingProcessId, IEnumerable<int> cartIds)
    {
        List<int> requested = cartIds.Distinct().ToList();
        if (requested.Count == 0)
        {
            return 0;
        }

        int removed = await _db.PickingProcessesToCarts
            .Where(pc => pc.PickingProcessId == pickingProcessId && requested.Contains(pc.CartId))
            .ExecuteDeleteAsync()
            .ConfigureAwait(false);

        return removed;
    }

    /// <summary>
    /// Id is not set, so it comes from the entity's default or from the database on save.
    /// </summary>
    private static PickingProcessToCart NewLink(Guid pickingProcessId, int cartId, string updatedBy, DateTime now) => new()
    {
        PickingProcessId = pickingProcessId,
        CartId = cartId,
        UpdatedBy = updatedBy,
        UpdatedDateTime = now,
        CreatedDateTime = now,
    };

    /// <summary>
    /// Looks up the link row by its own Id rather than by the process and cart pair.
    /// </summary>
    public async Task<ErrorOr<Success>> RemoveCartAsync(Guid pickingProcessToCartId)
    {
        PickingProcessToCart? link = await _db.PickingProcessesToCarts
            .FirstOrDefaultAsync(pc => pc.Id == pickingProcessToCartId)
            .ConfigureAwait(false);

        if (link is null)
        {
            return Error.NotFound(description: "Cart is not linked to this Picking Process.");
        }

        _db.PickingProcessesToCarts.Remove(link);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
