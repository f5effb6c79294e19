/*
 * Finds an archived order by order number, returning null when there is none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Abst.OrderArchives;

public interface IOrderArchiveLookup
{
    Task<ArchivedOrder?> FindAsync(string orderNumber, CancellationToken cancellationToken = default);
}
