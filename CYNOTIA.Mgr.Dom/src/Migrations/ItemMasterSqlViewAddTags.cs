/*
 * Redefines the SQL Server view ItemMastersView so that each item row also carries its tag values
 * as one comma-separated string, and restores the tagless definition when the migration is rolled
 * back. Both directions drop the view and recreate it in full from raw SQL rather than altering
 * it. The view joins each ItemMasters row to its locations and zones, and to pre-aggregated sets
 * for aliases, cycle-count tasks, inventory, committed pick quantities and tags. Up and Down
 * differ only in the tags set and its output column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom.Entities;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <summary>
    /// Migration to add Tags to the ItemMastersView, which aggregates item tags from the ItemMasterTags table and Tags table.
    /// </summary>
    [DbContext(typeof(ManagerContext))]
    [Migration("20260423192321_ItemMasterSqlViewAddTags")]
    public partial class ItemMasterSqlViewAddTags : Migration
    {
        /// <summary>
        /// Applies the new view definition. The SQL drops any existing view first, so it does not
        /// depend on which earlier definition is present; running it again yields the same view. A
        /// failure after the drop batch leaves the database with no view until the migration is
        /// re-run.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[ItemMastersView]
            GO

            CREATE VIEW [dbo].[ItemMastersView]
            AS
            WITH itemAliases AS (
                SELECT
                    iam.ItemMastersId,
                    STRING_AGG(CAST(ia.Value AS VARCHAR(MAX)), ',') AS ItemAliases
                FROM dbo.ItemAliases ia
                    INNER JOIN dbo.ItemAliasItemMaster iam ON ia.Id = iam.ItemAliasesId
                GROUP BY iam.ItemMastersId
            ),

            cycleCountTasks AS (
                SELECT
                    wqt.ItemMasterId,
                    COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks wqt
                WHERE wqt.Type = 0              -- CycleCount
                    AND wqt.ItemMasterId IS NOT NULL
                GROUP BY wqt.ItemMasterId
            ),

            inventorySummary AS (
                SELECT
                    i.ItemMasterId,
                    SUM(i.Quantity) AS OnHand,
                    SUM(CASE WHEN l.LocType = 5 THEN i.Quantity ELSE 0 END) AS HeldQty,
                    MAX(i.LastCycleCountDateTime) AS LastCycleCountDateTime
                FROM dbo.Inventories i
                    INNER JOIN dbo.Locations l ON l.Id = i.LocationId
                GROUP BY i.ItemMasterId
            ),

            committedQuantities AS (
                SELECT
                    ptl.TargetItemMasterId AS ItemMasterId,
                    SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS CommittedQty
                FROM dbo.PickTicketLines ptl
                    INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                    LEFT JOIN (
                        SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
                        FROM dbo.Picks
                        GROUP BY PickTicketLineId
                    ) p ON p.PickTicketLineId = ptl.Id
                WHERE pt.Status IN (0, 1)           -- Pending, InProgress
                    AND ptl.PickStatus IN (0, 1)    -- NotPicked, PartiallyPicked
                GROUP BY ptl.TargetItemMasterId
            ),

            itemTags AS (
                SELECT
                    it.ItemMasterId,
                    STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
                FROM dbo.ItemMasterTags it
                    INNER JOIN dbo.Tags t ON t.Id = it.TagId
                GROUP BY it.ItemMasterId
            )

            SELECT
                -- Identity
                im.Id,
                im.ItemNumber,
                im.MasterItemNumber,
                im.ItemDescription,
                im.Category,
                im.SubCategory,
                im.Department,
                ia.ItemAliases,
                im.IsActive,

                -- Physical Properties
                im.ItemWeight,
                im.ItemCube,
                im.Length,
                im.Width,
                im.Height,
                im.CaseQuantity,
                im.ImageUrl,

                -- Requirements
                im.RequireLotNumber,
                im.RequireSerialNumber,
                im.RequireProductionDate,

                -- Stocking & Replenishment
                hl.Id AS HomeLocationId,
                hl.Name AS HomeLocationName,
                pl.Id AS PreferredPutawayLocationId,
                pl.Name AS PutawayLocationName,
                replenZone.Id AS ReplenishmentZoneId,
                replenZone.Name AS ReplenishmentZoneName,
                putZone.Id AS PutawayZoneId,
                putZone.Name AS PutawayZoneName,
                im.EnableRestock,
                im.ReorderPoint,
                im.PickfaceMinQuantity,
                im.PickfaceMaxQuantity,
                im.FacilityMinQuantity,
                im.FacilityMaxQuantity,
                im.CellMaxQuantity,

                -- Cost & Value
                im.UnitCost,
                im.Value AS MsrpValue,

                -- Tags
                tg.Tags,

                -- Inventory & Cycle Counts
                COALESCE(inv.OnHand, 0) AS OnHandQty,
                COALESCE(inv.HeldQty, 0) AS HeldQty,
                COALESCE(cq.CommittedQty, 0) AS CommittedQty,
                COALESCE(inv.OnHand, 0) - COALESCE(cq.CommittedQty, 0) - COALESCE(inv.HeldQty, 0) AS AvailableQty,
                COALESCE(cct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks,
                inv.LastCycleCountDateTime,

                -- Custom Fields
                im.CustomField1,
                im.CustomField2,
                im.CustomField3,
                im.CustomField4

            FROM dbo.ItemMasters im
                LEFT JOIN dbo.Locations hl ON im.HomeLocationId = hl.Id
                LEFT JOIN dbo.Locations pl ON im.PreferredPutawayLocationId = pl.Id
                LEFT JOIN dbo.Zones replenZone ON replenZone.Id = im.ReplenishmentZoneId
                LEFT JOIN dbo.Zones putZone ON putZone.Id = im.PutawayZoneId
                LEFT JOIN itemAliases ia ON im.Id = ia.ItemMastersId
                LEFT JOIN cycleCountTasks cct ON cct.ItemMasterId = im.Id
                LEFT JOIN inventorySummary inv ON inv.ItemMasterId = im.Id
                LEFT JOIN committedQuantities cq ON cq.ItemMasterId = im.Id
                LEFT JOIN itemTags tg ON im.Id = tg.ItemMasterId
            GO");
        }

        /// <summary>
        /// Rolls back by recreating the view exactly as it was before tags were added. Any query or
        /// entity mapping that reads the Tags column fails against the rolled-back view.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Same drop-and-create pattern and GO batch split as Up, with the itemTags CTE, its
            // join and the Tags column removed. The committedQuantities CTE is therefore the last
            // one, with no trailing comma. All other columns and their derivations match Up, so
            // HeldQty, CommittedQty and AvailableQty keep the same values after a rollback. Any
            // change made to the shared parts of the view in Up has to be repeated here, or Down
            // restores an older shape of those columns.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[ItemMastersView]
            GO

            CREATE VIEW [dbo].[ItemMastersView]
            AS
            WITH itemAliases AS (
                SELECT
                    iam.ItemMastersId,
                    STRING_AGG(CAST(ia.Value AS VARCHAR(MAX)), ',') AS ItemAliases
                FROM dbo.ItemAliases ia
                    INNER JOIN dbo.ItemAliasItemMaster iam ON ia.Id = iam.ItemAliasesId
                GROUP BY iam.ItemMastersId
            ),

            cycleCountTasks AS (
                SELECT
                    wqt.ItemMasterId,
                    COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks wqt
                WHERE wqt.Type = 0              -- CycleCount
                    AND wqt.ItemMasterId IS NOT NULL
                GROUP BY wqt.ItemMasterId
            ),

            inventorySummary AS (
                SELECT
                    i.ItemMasterId,
                    SUM(i.Quantity) AS OnHand,
                    SUM(CASE WHEN l.LocType = 5 THEN i.Quantity ELSE 0 END) AS HeldQty,
                    MAX(i.LastCycleCountDateTime) AS LastCycleCountDateTime
                FROM dbo.Inventories i
                    INNER JOIN dbo.Locations l ON l.Id = i.LocationId
                GROUP BY i.ItemMasterId
            ),

            committedQuantities AS (
                SELECT
                    ptl.TargetItemMasterId AS ItemMasterId,
                    SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS CommittedQty
                FROM dbo.PickTicketLines ptl
                    INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                    LEFT JOIN (
                        SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
                        FROM dbo.Picks
                        GROUP BY PickTicketLineId
                    ) p ON p.PickTicketLineId = ptl.Id
                WHERE pt.Status IN (0, 1)           -- Pending, InProgress
                    AND ptl.PickStatus IN (0, 1)    -- NotPicked, PartiallyPicked
                GROUP BY ptl.TargetItemMasterId
            )

            SELECT
                -- Identity
                im.Id,
                im.ItemNumber,
                im.MasterItemNumber,
                im.ItemDescription,
                im.Category,
                im.SubCategory,
                im.Department,
                ia.ItemAliases,
                im.IsActive,

                -- Physical Properties
                im.ItemWeight,
                im.ItemCube,
                im.Length,
                im.Width,
                im.Height,
                im.CaseQuantity,
                im.ImageUrl,

                -- Requirements
                im.RequireLotNumber,
                im.RequireSerialNumber,
                im.RequireProductionDate,

                -- Stocking & Replenishment
                hl.Id AS HomeLocationId,
                hl.Name AS HomeLocationName,
                pl.Id AS PreferredPutawayLocationId,
                pl.Name AS PutawayLocationName,
                replenZone.Id AS ReplenishmentZoneId,
                replenZone.Name AS ReplenishmentZoneName,
                putZone.Id AS PutawayZoneId,
                putZone.Name AS PutawayZoneName,
                im.EnableRestock,
                im.ReorderPoint,
                im.PickfaceMinQuantity,
                im.PickfaceMaxQuantity,
                im.FacilityMinQuantity,
                im.FacilityMaxQuantity,
                im.CellMaxQuantity,

                -- Cost & Value
                im.UnitCost,
                im.Value AS MsrpValue,

                -- Inventory & Cycle Counts
                COALESCE(inv.OnHand, 0) AS OnHandQty,
                COALESCE(inv.HeldQty, 0) AS HeldQty,
                COALESCE(cq.CommittedQty, 0) AS CommittedQty,
                COALESCE(inv.OnHand, 0) - COALESCE(cq.CommittedQty, 0) - COALESCE(inv.HeldQty, 0) AS AvailableQty,
                COALESCE(cct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks,
                inv.LastCycleCountDateTime,

                -- Custom Fields
                im.CustomField1,
                im.CustomField2,
                im.CustomField3,
                im.CustomField4

            FROM dbo.ItemMasters im
                LEFT JOIN dbo.Locations hl ON im.HomeLocationId = hl.Id
                LEFT JOIN dbo.Locations pl ON im.PreferredPutawayLocationId = pl.Id
                LEFT JOIN dbo.Zones replenZone ON replenZone.Id = im.ReplenishmentZoneId
                LEFT JOIN dbo.Zones putZone ON putZone.Id = im.PutawayZoneId
                LEFT JOIN itemAliases ia ON im.Id = ia.ItemMastersId
                LEFT JOIN cycleCountTasks cct ON cct.ItemMasterId = im.Id
                LEFT JOIN inventorySummary inv ON inv.ItemMasterId = im.Id
                LEFT JOIN committedQuantities cq ON cq.ItemMasterId = im.Id
            GO");
        }
    }
}
