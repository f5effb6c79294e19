/*
 * Picking process contract: lookup by id or by name, create, update and delete, plus linking carts
 * one at a time or in bulk. Writes that change a process or its links take an updatedBy string.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickingProcesses.Models;

namespace CYNOTIA.Mgr.Services.PickingProcesses;

public interface IPickingProcessService
{
    Task<ErrorOr<PickingProcess>> GetPickingProcessAsync(Guid id);
    Task<ErrorOr<PickingProcess>> GetPickingProcessAsync(string name);
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePickingProcess data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePickingProcess data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
    Task<ErrorOr<Guid>> AddCartAsync(Guid pickingProcessId, int cartId, string updatedBy);

    /// <summary>
    /// Links many carts to the process.
    /// </summary>
    Task<ErrorOr<CartLinkResult>> AddCartsAsync(
        Guid pickingProcessId,
        IEnumerable<int> cartIds,
        string updatedBy);

    /// <summary>
    /// Takes the link's own id, whereas RemoveCartsAsync takes the process id plus cart ids and
    /// returns an int.
    /// </summary>
    Task<ErrorOr<Success>> RemoveCartAsync(Guid pickingProcessToCartId);

    /// <summary>Bulk-unlinks the process from the given carts.</summary>
    Task<ErrorOr<int>> RemoveCartsAsync(Guid pickingProcessId, IEnumerable<int> cartIds);
}
