/*
 * Carries one put: from and to location ids, item, quantity and lot data. Here the lot strings are
 * nullable, unlike the empty defaults on CommitReplenTaskEntity.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class CompletePutData
{
    public int UserId { get; set; }

    public int DeviceId { get; set; }

    public int FromLocationId { get; set; }

    public int ToLocationId { get; set; }

    public int ItemId { get; set; }

    public int Quantity { get; set; }

    public bool NewlyTrackedLot { get; set; }

    public string? LotNumber { get; set; }

    public string? LotExpirationDateTime { get; set; }
}
