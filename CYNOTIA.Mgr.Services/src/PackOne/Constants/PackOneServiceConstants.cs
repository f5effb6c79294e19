namespace CYNOTIA.Mgr.Services.PackOne.Constants;

internal static class PackOneServiceConstants
{
    /// <summary>
    /// Joined by scanned value within one batch; rows come back smallest quantity first. Aliases
    /// are checked with EXISTS, so an item linked to no alias still matches by item number, and
    /// each order line comes back once however many aliases its item has.
    /// </summary>
    public static readonly string PackOutScanSql = @"
            SELECT oh.Id AS OrderId, od.Quantity
            FROM dbo.Batches AS b
            INNER JOIN dbo.OrderHeaders AS oh ON oh.BatchId = b.Id
            INNER JOIN dbo.OrderDetails AS od ON od.OrderHeaderId = oh.Id
            INNER JOIN dbo.ItemMasters AS im ON im.Id = od.ItemMasterId
            WHERE
                b.Id = @batchId AND
                (im.ItemNumber = @data OR EXISTS (
                    SELECT 1
                    FROM dbo.ItemAliasItemMaster AS iaim
                    INNER JOIN dbo.ItemAliases AS ia ON ia.Id = iaim.ItemAliasesId
                    WHERE iaim.ItemMastersId = im.Id AND ia.Value = @data))
            ORDER BY od.Quantity;";
}
