namespace CYNOTIA.Mgr.Services.PackOne.Constants;

internal static class PackOneServiceConstants
{
    /// <summary>
    /// Joined by scanned value within one batch; rows come back smallest quantity first. Because
    /// aliases are inner-joined, an item linked to no alias never matches, even by item number. An
    /// item matched by item number returns one row per alias, so three aliases give three rows for
    /// that line.
    /// </summary>
    public static readonly string PackOutScanSql = @"
            SELECT oh.Id AS OrderId, od.Quantity
            FROM dbo.Batches AS b
            INNER JOIN dbo.OrderHeaders AS oh ON oh.BatchId = b.Id
            INNER JOIN dbo.OrderDetails AS od ON od.OrderHeaderId = oh.Id
            INNER JOIN dbo.ItemMasters AS im ON im.Id = od.ItemMasterId
            INNER JOIN dbo.ItemAliasItemMaster AS iaim ON iaim.ItemMastersId = im.Id
            INNER JOIN dbo.ItemAliases AS ia ON ia.Id = iaim.ItemAliasesId
            WHERE
                b.Id = @batchId AND
                (im.ItemNumber = @data OR ia.Value = @data)
            ORDER BY od.Quantity;";
}
