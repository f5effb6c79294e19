/*
 * Replaces the SQL Server view ItemMastersView through two raw SQL migration steps. Up drops the
 * view and recreates it with two extra columns, PreferredPutawayLocationId and
 * PutawayLocationName, taken from a second join on Locations for the item's preferred putaway
 * location. Down drops the view and recreates it without those columns. Apart from that, both
 * scripts build the same view: one row per ItemMasters row, joined to its home location, its
 * replenishment and putaway zones, and four per-item aggregates. The DbContext and Migration
 * attributes bind the class to ManagerContext and give it the id that orders it among that
 * context's migrations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260423173604_ItemsPutawayLocation")]
    public partial class ItemsPutawayLocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The GO after DROP VIEW splits the script into separate batches, because SQL Server
            // requires CREATE VIEW to be the first statement in its batch. Every CTE groups by
            // item id, so each LEFT JOIN adds at most one row per item. Items with no inventory,
            // picks or aliases still appear, with 0 quantities and NULL aliases and cycle-count
            // date. OnHand sums all stock, and HeldQty sums only stock in LocType 5 locations, so
            // AvailableQty = OnHand - Committed - Held. For example, 100 on hand, 15 held and an
            // open 30-unit line with 10 picked give 100 - 20 - 15 = 65. The result can fall below
            // zero.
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

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores the view as it stands before Up, with the same CTEs and quantity arithmetic
            // but a single join on Locations, aliased l, for the home location, so
            // PreferredPutawayLocationId and PutawayLocationName leave the column list. Committed
            // quantity counts only lines on tickets with Status 0 or 1 whose PickStatus is 0 or 1.
            // Each line adds its Quantity minus the quantity already summed from Picks, and ISNULL
            // treats a line with no picks as 0 picked. STRING_AGG has no WITHIN GROUP clause, so
            // the order of aliases in the comma list is not fixed.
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
                l.Id AS HomeLocationId,
                l.Name AS HomeLocationName,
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
                LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.Id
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
