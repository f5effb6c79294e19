/*
 * Makes sure a work-order pick ticket belongs to an assembly consolidation and returns that
 * consolidation's id. The ticket's own link is used first. Otherwise the first consolidation found
 * for the same order gets the ticket attached, and if there is none a new consolidation is created
 * from this ticket alone. Only the linked and attached paths then run the projection from the pick
 * ticket; the creation path returns right after creating. A failing step returns its errors and
 * stops the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core
{
    public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
    {
        public async Task<ErrorOr<Guid>> EnsureConsolidationFromPickTicketAsync(
            Guid pickTicketId,
            string createdBy,
            CancellationToken cancellationToken)
        {
            // Read-only query of just the fields needed; the work-order test is a type check on
            // the ticket's related order.
            var pickTicket = await _db.PickTickets
                .AsNoTracking()
                .Where(p => p.Id == pickTicketId)
                .Select(p => new
                {
                    p.Id,
                    p.OrderId,
                    p.PickTicketConsolidationId,
                    IsFromWorkOrder = p.Order is WorkOrder
                })
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            if (pickTicket == null)
            {
                return ProductionRunErrors.PickTicketNotFound;
            }

            if (!pickTicket.IsFromWorkOrder)
            {
                return ProductionRunErrors.PickTicketNotWorkOrder(pickTicketId);
            }

            Guid consolidationId;
            // An existing link skips the lookup and the attach and goes straight to the
            // projection.
            if (pickTicket.PickTicketConsolidationId != null)
            {
                consolidationId = pickTicket.PickTicketConsolidationId.Value;
            }
            else
            {
                // Filters by order alone with no ordering, so when several match, which one is
                // chosen is not fixed. The nullable cast makes no match come back as null rather
                // than an empty Guid.
                var openConsolidationId = await _db.AssemblyConsolidations
                    .Where(c => c.OrderId == pickTicket.OrderId)
                    .Select(c => (Guid?)c.Id)
                    .FirstOrDefaultAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (openConsolidationId == null)
                {
                    var created = await _consolidationCreateService.CreateAsync(
                            new CreateAssemblyConsolidationWithIds
                            {
                                PickTicketIds = new List<Guid> { pickTicketId }
                            },
                            new CreateAssemblyConsolidationConfig(),
                            createdBy,
                            cancellationToken)
                        .ConfigureAwait(false);

                    if (created.IsError)
                    {
                        return created.Errors;
                    }

                    // Returns here without running the projection below.
                    return created.Value;
                }

                var attach = await _consolidationService
                    .AttachPickTicketAsync(openConsolidationId.Value, pickTicketId, cancellationToken)
                    .ConfigureAwait(false);

                if (attach.IsError)
                {
                    return attach.Errors;
                }

                // Only reached after a successful attach, so the projection runs only once the
                // ticket is linked.
                consolidationId = openConsolidationId.Value;
            }

            // Trigger projection
            var projectResult = await _consolidationService
                .ProjectFromPickTicketAsync(pickTicketId, cancellationToken)
                .ConfigureAwait(false);

            if (projectResult.IsError)
            {
                return projectResult.Errors;
            }

            return consolidationId;
        }
    }
}
