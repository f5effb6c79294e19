/*
 * Deletes every row of a set that matches a predicate in repeated server-side passes, each
 * removing at most _deleteBatchSize rows, without loading the entities into the context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core {
  public partial class PickTicketService : PickTicketServiceBase, IPickTicketService {
    private static async Task DeleteExistingGeneratedChildrenAsync<TEntity>(DbSet<TEntity> set, Expression<Func<TEntity, bool>> predicate)
                where TEntity : UniqueKeyedBaseEntity {
      var matching = set.Where(predicate);
      IQueryable<TEntity> page = set.Where(e => matching.Take(_deleteBatchSize).Select(x => x.Id).Contains(e.Id));
      int removed;
      // The page query is rebuilt on each pass, so rows already deleted drop out. A pass that
      // removes fewer rows than the batch size ends the loop.
      do {
        removed = await page.ExecuteDeleteAsync().ConfigureAwait(false);
      } while (removed == _deleteBatchSize);
    }
  }
}
