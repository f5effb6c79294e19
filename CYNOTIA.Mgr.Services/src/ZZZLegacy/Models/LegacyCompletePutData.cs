/*
 * Mutable input carrying user, device, source and destination location ids, item, quantity, a
 * new-lot flag and optional lot details.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyCompletePutData
{
    public int UserId { get; set; }
    public int DeviceId { get; set; }
    public int FromLocId { get; set; }
    public int ToLocId { get; set; }
    public int ItemId { get; set; }
    public int Qty { get; set; }
    public bool NewlyTrackedLot { get; set; }
    /// <summary>
    /// Lot fields are nullable here, while the commit-task entity defaults them to empty strings.
    /// </summary>
    public string? LotNumber { get; set; }
    public string? LotExpirationDateTime { get; set; }
}
