using ErrorOr;
using CYNOTIA.Mgr.Services.WorkOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Update;

/// <summary>
/// Service for updating work orders and all its subcomponents.
/// </summary>
public interface IWorkOrderUpdateService
{
    /// <summary>Updates using mapping IDs.</summary>
    Task<ErrorOr<Success>> UpdateAsync(Guid orderId, UpdateWorkOrderWithIds data, UpdateWorkOrderConfig config, string updatedBy);

    /// <summary>Updates using mapping names (client, zone, location, item).</summary>
    Task<ErrorOr<Success>> UpdateAsync(string orderNumber, string client, UpdateWorkOrderWithNames data, UpdateWorkOrderConfig config, string updatedBy);

    /// <summary>
    /// Partially updates the work order identified by <paramref name="orderNumber"/> and <paramref name="client"/>: only the fields named in
    /// <paramref name="providedFields"/> are applied; anything that isn't provided is 
    /// left untouched (see <see cref="PatchWorkOrder"/>).
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(string orderNumber, string client, PatchWorkOrder data, HashSet<string> providedFields);
}
