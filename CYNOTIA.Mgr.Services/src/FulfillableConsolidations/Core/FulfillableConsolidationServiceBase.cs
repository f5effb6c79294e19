/*
 * Resolves a packing process from either a name or a Guid id, using the database context inherited
 * from the pick ticket consolidation base. When no usable name or id is supplied, the lookup is
 * skipped. When a lookup matches nothing, a NotFound error naming the missing value is returned.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;
using Mediator;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public abstract class FulfillableConsolidationServiceBase : PickTicketConsolidationServiceBase
{
    protected FulfillableConsolidationServiceBase(ManagerContext db, IPublisher publisher) : base(db, publisher)
    {
    }

    protected async Task<ErrorOr<PackingProcess>> ResolvePackingProcessAsync(
        NameOrIdData<Guid> data,
        CancellationToken cancellationToken)
    {
        // Named data is looked up by name only, and any Id on it is ignored on this branch.
        if (data.IsNamedData)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return (PackingProcess)null!;
            }

            // AsNoTracking leaves the returned entity untracked by the context, so edits made to
            // it are not saved by SaveChanges.
            var pp = await _db.PackingProcesses
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Name == data.Name, cancellationToken)
                .ConfigureAwait(false);

            return pp is not null
                ? pp
                : Error.NotFound("PackingProcess.NotFound", $"Could not find packing process '{data.Name}'.");
        }

        if (data.Id is not Guid id)
        {
            return (PackingProcess)null!;
        }

        var byId = await _db.PackingProcesses
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);

        return byId is not null
            ? byId
            : Error.NotFound("PackingProcess.NotFound", $"Could not find packing process with id '{id}'.");
    }
}
