/*
 * Records moving a quantity from a legacy PoDetailReceipt into a location by a user, with the time
 * it happened. The receipt reaches these rows through its Putaways list. The class is obsolete.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Putaway
/// </summary>
[Obsolete("Deprecated in favor of new receiving structure. Will be removed in a future version.")]
public class Putaway : LegacyEntity
{
    public int Quantity { get; set; }

    public DateTime? PutawayDateTime { get; set; }

    public int? PoDetailReceiptId { get; set; }

    public PoDetailReceipt PoDetailReceipt { get; set; }

    public int? PutawayLocationId { get; set; }

    public Location PutawayLocation { get; set; }

    public int? PutawayUserId { get; set; }

    public User PutawayUser { get; set; }
}
