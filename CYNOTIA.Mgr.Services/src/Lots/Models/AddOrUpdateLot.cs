namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// The editable fields of a lot.
/// </summary>
public class AddOrUpdateLot
{
    public string LotNumber { get; set; } = string.Empty;

    public DateTime? ExpirationDate { get; set; }
}
