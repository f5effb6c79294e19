/*
 * Replaces the SQL Server view LocationView with a definition that adds two per-location inventory
 * totals, and restores the earlier definition on rollback. Both directions drop the view and then
 * recreate it. Each definition starts from Locations and left-joins zones, user, area, assigned
 * pick cells and cycle-count task counts. The Up version also joins an inventory aggregate. Each
 * joined aggregate is grouped to one row per location before the join, so a location never appears
 * more than once in the view.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260709221626_LocationViewAddInventoryTotals")]
    public partial class LocationViewAddInventoryTotals : Migration
    {
        /// <summary>
        /// Applying the migration rebuilds the view so that it also exposes UniqueItemCount and
        /// TotalQtyOnHand. Every earlier column keeps its name and meaning.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CREATE VIEW has to be the only statement in its batch, so the GO lines keep it apart
            // from the DROP; the SQL Server provider splits Sql text into batches at GO.
            // STRING_AGG has no WITHIN GROUP, so the query does not fix the order of the cell
            // names. The aggregates are computed in CTEs rather than by joining Inventories
            // directly, because a direct join would repeat each location once per inventory row.
            // Example: rows for item A with quantity 5, item A with 3 and item B with 2 give
            // UniqueItemCount 2 and TotalQtyOnHand 10. A location with no inventory or no Type 0
            // tasks gets no CTE row, and COALESCE turns the resulting NULLs into 0.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[LocationView]
            GO

            CREATE VIEW [dbo].[LocationView]
            AS
            WITH locCells as (
                SELECT cl.LocationsId, STRING_AGG(c.Name,', ') as AssignedCells
                FROM dbo.CellPickCellLocation cl
                INNER JOIN dbo.CellPickCells c ON cl.PickCellsId = c.Id
                GROUP BY cl.LocationsId
            ),
            aggregateCycleCountTasks as (
                SELECT wqt.LocationId AS LocationId, COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks AS wqt
	            WHERE wqt.Type = 0 AND wqt.LocationId IS NOT NULL
                GROUP BY wqt.LocationId
            ),
            aggregateInventory as (
                SELECT i.LocationId AS LocationId
                    , COUNT(DISTINCT i.ItemMasterId) AS UniqueItemCount
                    , SUM(i.Quantity) AS TotalQtyOnHand
                FROM dbo.Inventories AS i
                GROUP BY i.LocationId
            )
            SELECT LC.Id
                , LC.Name
                , LC.DisplayName
                , LC.LocType AS LocationType
                , Z.Name AS Zone
                , LC.PickSequence
                , LC.AllocationSequence
                , LC.PutawaySequence
                , LC.MultipleItems
                , LC.PickLast
                , Z1.Name AS PutawayZone
                , A.Name AS AreaName
                , LC.Size AS LocationSize
                , LC.[Group]
                , LC.CustomField1
                , LC.CustomField2
                , LC.CustomField3
                , LC.CustomField4
                , LC.CustomField5
                , LC.LastCycleCountDateTime
                , U.UserName AS CountedBy
                , LC.Aisle
                , LC.Row
                , LC.Bay
                , LC.Tier
                , LC.Slot
                , c.AssignedCells
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
                , COALESCE(ai.UniqueItemCount, 0) AS UniqueItemCount
                , COALESCE(ai.TotalQtyOnHand, 0) AS TotalQtyOnHand
            FROM dbo.Locations AS LC
                LEFT JOIN dbo.Zones AS Z ON Z.Id = LC.ZoneId
                LEFT JOIN dbo.Zones AS Z1 ON Z1.Id = LC.PutawayZoneId
                LEFT JOIN dbo.Users AS U ON U.Id = LC.LastCycleCountUserId
                LEFT JOIN dbo.Areas AS A ON A.Id = LC.AreaId
                LEFT JOIN locCells c ON lc.Id = c.LocationsId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.LocationId = LC.Id
	            LEFT OUTER JOIN aggregateInventory AS ai ON ai.LocationId = LC.Id
            GO");
        }

        /// <summary>
        /// Rolling back recreates the view exactly as it was before this migration, without the
        /// inventory CTE or its two columns.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This matches the Up script with aggregateInventory, its join and its two output
            // columns removed. It keeps the same DROP/GO/CREATE batch layout so that the view can
            // be rebuilt cleanly.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[LocationView]
            GO

            CREATE VIEW [dbo].[LocationView]
            AS
            WITH locCells as (
                SELECT cl.LocationsId, STRING_AGG(c.Name,', ') as AssignedCells
                FROM dbo.CellPickCellLocation cl
                INNER JOIN dbo.CellPickCells c ON cl.PickCellsId = c.Id
                GROUP BY cl.LocationsId
            ),
            aggregateCycleCountTasks as (
                SELECT wqt.LocationId AS LocationId, COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks AS wqt
	            WHERE wqt.Type = 0 AND wqt.LocationId IS NOT NULL
                GROUP BY wqt.LocationId
            )
            SELECT LC.Id
                , LC.Name
                , LC.DisplayName
                , LC.LocType AS LocationType
                , Z.Name AS Zone
                , LC.PickSequence
                , LC.AllocationSequence
                , LC.PutawaySequence
                , LC.MultipleItems
                , LC.PickLast
                , Z1.Name AS PutawayZone
                , A.Name AS AreaName
                , LC.Size AS LocationSize
                , LC.[Group]
                , LC.CustomField1
                , LC.CustomField2
                , LC.CustomField3
                , LC.CustomField4
                , LC.CustomField5
                , LC.LastCycleCountDateTime
                , U.UserName AS CountedBy
                , LC.Aisle
                , LC.Row
                , LC.Bay
                , LC.Tier
                , LC.Slot
                , c.AssignedCells
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
            FROM dbo.Locations AS LC
                LEFT JOIN dbo.Zones AS Z ON Z.Id = LC.ZoneId
                LEFT JOIN dbo.Zones AS Z1 ON Z1.Id = LC.PutawayZoneId
                LEFT JOIN dbo.Users AS U ON U.Id = LC.LastCycleCountUserId
                LEFT JOIN dbo.Areas AS A ON A.Id = LC.AreaId
                LEFT JOIN locCells c ON lc.Id = c.LocationsId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.LocationId = LC.Id
            GO");
        }
    }
}
