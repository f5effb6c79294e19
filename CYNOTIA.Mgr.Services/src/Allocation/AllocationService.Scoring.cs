using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Allocation;

public partial class AllocationService
{
    /// <summary>
    /// Score of one inventory row for a line (higher is picked first), from the process's three
    /// inventory factors, each raw score in 0..1 times its Multiplier and Weight, divided by
    /// InventoryWeightSum (0 when the weights sum to 0):
    /// InventoryAge — older stock first: age in days / (age + 30);
    /// LotExpiration — sooner expiry first: 1 / (1 + days left), 0 without a lot expiration date;
    /// QuantityUsage — rows that cover the line in one pick first: min(on hand, line) / line.
    /// </summary>
    private double CalculateInventoryScore(AllocationInventoryAutoProcess autoProcess, Inventory inventory, int quantity)
    {
        var weightSum = autoProcess.InventoryWeightSum();
        if (weightSum <= 0)
        {
            return 0;
        }

        var now = DateTime.UtcNow;
        var ageDays = Math.Max(0, (now - inventory.CreateDateTime).TotalDays);
        var ageScore = ageDays / (ageDays + 30);

        var expirationScore = 0d;
        if (inventory.Lot?.ExpirationDate is { } expires)
        {
            expirationScore = 1 / (1 + Math.Max(0, (expires - now).TotalDays));
        }

        var usageScore = quantity <= 0 ? 0 : Math.Min(inventory.Quantity, quantity) / (double)quantity;

        var total = autoProcess.InventoryAge.Weight * autoProcess.InventoryAge.Multiplier * ageScore
            + autoProcess.LotExpiration.Weight * autoProcess.LotExpiration.Multiplier * expirationScore
            + autoProcess.QuantityUsage.Weight * autoProcess.QuantityUsage.Multiplier * usageScore;

        return total / weightSum;
    }
}
