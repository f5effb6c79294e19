/*
 * A link row that joins a PickingProcess, keyed by Guid, to a Cart, keyed by int. Both navigations
 * start as null! until assigned.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PickingProcessToCart : UniqueKeyedBaseEntity
{
    public PickingProcessToCart()
    {
        PickingProcess = null!;
        Cart = null!;
    }

    public Guid PickingProcessId { get; set; }

    public PickingProcess PickingProcess { get; set; }

    public int CartId { get; set; }

    public Cart Cart { get; set; }
}
