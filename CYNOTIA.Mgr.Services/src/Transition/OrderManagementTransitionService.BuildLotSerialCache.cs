using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.Transition {
    public partial class OrderManagementTransitionService : IOrderManagementTransitionService {
        /// <summary>
        /// Builds a LotSerial cache from a header scope by enumerating every distinct
        /// LotNumber and SerialNumber on the OrderDetailLotSerial rows attached to the
        /// given headers, then resolving them via EnsureLotsAsync and EnsureSerialsAsync.
        /// When no scope is given, all OrderDetailLotSerial rows are considered.
        /// </summary>
        private async Task<LotSerialCache?> BuildLotSerialCacheAsync(
            IQueryable<OrderHeader>? headerScope,
            string updatedBy,
            CancellationToken cancellationToken) {
            // Step 1: enumerate distinct lot/serial names actually attached to this scope.
            var allHeaderLotSerials = headerScope is null
                ? dbContext.OrderDetailLotSerials
                : dbContext.OrderDetailLotSerials.Where(ls =>
                    headerScope.Any(oh => oh.Id == ls.OrderDetail!.OrderHeaderId));
            // The scope stays a server-side subquery, so nothing has run yet. Each ToListAsync
            // below makes its own database round trip, with null and empty names dropped and
            // duplicates removed by the database.
            List<string> lotNumbers = await allHeaderLotSerials
                .Where(ls => ls.LotNumber != null && ls.LotNumber != "")
                .Select(ls => ls.LotNumber)
                .Distinct()
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
            // One row can add to both lists when it carries both a lot and a serial number.
            List<string> serialNumbers = await allHeaderLotSerials
                .Where(ls => ls.SerialNumber != null && ls.SerialNumber != "")
                .Select(ls => ls.SerialNumber)
                .Distinct()
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Step 2: resolve the lot/serial names to ids.
            var lotModeMap = await EnsureLotsAsync(lotNumbers, updatedBy, cancellationToken).ConfigureAwait(false);
            // The awaits stay sequential because an EF Core DbContext does not allow concurrent
            // operations.
            var serialModeMap = await EnsureSerialsAsync(serialNumbers, updatedBy, cancellationToken).ConfigureAwait(false);

            // A cache is returned even when both lists are empty.
            var result = new LotSerialCache(lotModeMap, serialModeMap);
            return result;
        }
    }
}
