/*
 * Holds the raw SQL for the Lots grid, which returns one row per lot with counts of its items,
 * locations and pick lines.
 */
namespace CYNOTIA.Mgr.Services.Lots.Constants;

/// <summary>
/// The LEFT JOIN keeps lots without inventory, giving them zero item and location counts. LineCount
/// comes from correlated subqueries, so the inventory join cannot multiply it. It counts pick
/// ticket lines not folded into any consolidation line, plus the consolidation lines carrying this
/// lot. For example, 3 lines with 2 of them consolidated into one line for this lot give 1 + 1 = 2.
/// </summary>
internal static class LotServiceConstants
{
    /// <summary>
    /// Gathers the data for the lots grid view
    /// </summary>
    public static readonly string LotGridDataSql = @"
            SELECT
                l.Id,
                l.LotNumber,
                l.ExpirationDate,
                l.CreatedDateTime,
                l.UpdatedDateTime,
                COUNT(DISTINCT inv.ItemMasterId) AS ItemCount,
                COUNT(DISTINCT inv.LocationId) AS LocationCount,
                (
                    (
                        SELECT COUNT(*)
                        FROM dbo.PickTicketLines ptl
                        WHERE ptl.LotId = l.Id
                          AND NOT EXISTS (
                              SELECT 1
                              FROM dbo.PickTicketConsolidationLines pcl
                              WHERE pcl.PickTicketLineId = ptl.Id
                          )
                    )
                  + (SELECT COUNT(*) FROM dbo.PickTicketConsolidationLines WHERE LotId = l.Id)
                ) AS LineCount
            FROM dbo.Lots AS l
            LEFT JOIN dbo.Inventories AS inv ON inv.LotId = l.Id
            GROUP BY
                l.Id,
                l.LotNumber,
                l.CreatedDateTime,
                l.UpdatedDateTime,
                l.ExpirationDate;";
}
