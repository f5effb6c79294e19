using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Deprecated in favor of the LPN implementation.
///     <br />
///     Will be removed in a future version.
/// </summary>
[Obsolete("Deprecated in favor of the LPN implementation. Will be removed in a future version.")]
public class CartCompartment : LegacyEntity
{
    public CartCompartment()
    {
        // CartType starts null, but CartTypeId is required.
        CartType = null;
        OrderHeaders = new HashSet<OrderHeader>();
        PoDetailReceipts = new HashSet<PoDetailReceipt>();
    }

    public string CompartmentName { get; set; }
    public int Sequence { get; set; }
    /// <summary>
    /// RowIdx and ColIdx give the compartment's position in the grid set by CartType Rows and Cols.
    /// </summary>
    public int RowIdx { get; set; }
    public int ColIdx { get; set; }
    public int CartTypeId { get; set; }
    public CartType CartType { get; set; }
    public ICollection<OrderHeader> OrderHeaders { get; set; }
    public ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }
}
