/*
 * Describes one pick ticket line for display: expected against picked quantity, item details, lot
 * and serial requirements, location, cart and item aliases. The constructor fills most strings and
 * the alias sequence with empty values, but Notes is left unset and so starts null.
 */
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketLineResponse
{
    public PickTicketLineResponse()
    {
        ItemNumber = string.Empty;
        ItemDescription = string.Empty;
        ItemImageUrl = string.Empty;
        Location = string.Empty;
        CartLabel = string.Empty;
        ItemAliases = [];
    }

    public Guid Id { get; set; }
    public Guid PickTicketId { get; set; }
    public int LineNumber { get; set; }
    public int ExpectedQuantity { get; set; }
    public int PickedQuantity { get; set; }
    public int ItemId { get; set; }
    public string ItemNumber { get; set; }
    public string ItemDescription { get; set; }
    public string ItemImageUrl { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public int PickSequence { get; set; }
    /// <summary>
    /// LocationId may be null while Location defaults to an empty string; the two are not kept in
    /// step here.
    /// </summary>
    public int? LocationId { get; set; }
    public string Location { get; set; }
    public int LocType { get; set; }
    public int PickStatus { get; set; }
    public int? CartId { get; set; }
    public string CartLabel { get; set; }
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
    public string Notes { get; set; }
}
