/*
 * Finds which pick tickets' order processes enable a given allocation trigger. It reads every
 * ticket's trigger flags in one untracked query and filters them in memory, and the single-ticket
 * check reuses the batch filter.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Allocation;

public class AllocationTriggerResolver(ManagerContext db) : IAllocationTriggerResolver
{
	private readonly ManagerContext _db = db;

	public async Task<HashSet<Guid>> FilterByTriggerAsync(
		IReadOnlyList<Guid> pickTicketIds,
		AllocationTriggers trigger,
		CancellationToken cancellationToken = default)
	{
		// A None trigger must short-circuit, because HasFlag(None) is true for every value and
		// would otherwise return every ticket.
		if (pickTicketIds.Count == 0 || trigger == AllocationTriggers.None)
		{
			return [];
		}

		var rows = await _db.PickTickets.AsNoTracking()
			.Where(pt => pickTicketIds.Contains(pt.Id))
			.Select(pt => new
			{
				pt.Id,
				Triggers = pt.Order.OrderProcess == null
					? AllocationTriggers.None
					: pt.Order.OrderProcess.AllocationTriggers
			})
			.ToArrayAsync(cancellationToken).ConfigureAwait(false);

		// HasFlag requires every bit of trigger, so a combined trigger matches only tickets that
		// have all of its flags; unknown ids simply drop out.
		return rows
			.Where(x => x.Triggers.HasFlag(trigger))
			.Select(x => x.Id)
			.ToHashSet();
	}

	public async Task<bool> HasTriggerAsync(
		Guid pickTicketId,
		AllocationTriggers trigger,
		CancellationToken cancellationToken = default)
	{
		var ids = await FilterByTriggerAsync([pickTicketId], trigger, cancellationToken).ConfigureAwait(false);
		return ids.Count > 0;
	}
}
