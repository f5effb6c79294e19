/*
 * Pairs an available quantity with the lots behind it; the lot sequence starts empty rather than
 * null.
 */
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class GetAvailableQtyAtLocationResponse
{
    public GetAvailableQtyAtLocationResponse()
    {
        AvailableLots = [];
    }

    public int AvailableQty { get; set; }
    public IEnumerable<ServiceLot> AvailableLots { get; set; }
}
