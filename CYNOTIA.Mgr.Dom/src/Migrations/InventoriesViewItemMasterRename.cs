/*
 * Defines an Entity Framework Core migration, bound to ManagerContext, that replaces the
 * InventoriesView database view through raw SQL. Up drops any existing view and recreates it. The
 * new view joins each inventory record to its item master, location, zones, facility, users, lot
 * and serial, and adds case-based, allocated and value figures. Down only drops the view. The
 * migration runner calls Up or Down depending on direction, and the identifier in the Migration
 * attribute orders this migration among the context's others.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522154022_InventoriesViewItemMasterRename")]
    public partial class InventoriesViewItemMasterRename : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The GO lines split the script into separate batches, which the SQL Server provider
            // sends one at a time; CREATE VIEW must open its own batch. The allocatedQuantities
            // expression sums each open, located pick line's ordered quantity minus its picks, per
            // item and pick location: a line for 10 with picks of 3 and 1 contributes 6, and one
            // with no picks contributes 10. The cq apply turns a case quantity of 0 or NULL into
            // 1, so 25 units with case quantity 12 give 2.08 cases, and with 0 give 25.00. Each
            // matching serial yields its own row for an inventory record.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[InventoriesView]
            GO

            CREATE VIEW [dbo].[InventoriesView]
            AS
            WITH allocatedQuantities AS (
	            SELECT
		            ptl.ItemMasterId AS ItemMasterId,
		            ptl.PickLocationId,
		            SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS AllocatedQty
	            FROM dbo.PickTicketLines ptl
	            INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
	            INNER JOIN dbo.ItemMasters im ON im.Id = ptl.ItemMasterId
	            LEFT JOIN (
		            SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
		            FROM dbo.Picks
		            GROUP BY PickTicketLineId
	            ) p ON p.PickTicketLineId = ptl.Id
	            WHERE ptl.PickLocationId IS NOT NULL
		            AND pt.Status IN (0, 1)          -- Available, InProgress
		            AND ptl.PickStatus IN (0, 1)     -- NotPicked, PartiallyPicked
	            GROUP BY ptl.PickLocationId, ptl.ItemMasterId
            )

            SELECT
                -- Identity
                inv.Id,
                inv.ItemMasterId,
                im.ItemNumber,
                im.MasterItemNumber,
                im.ItemDescription,
                im.Category,
                im.SubCategory,

                -- Item Properties
                im.ItemWeight,
                im.ItemCube,
                im.CaseQuantity AS CaseQty,
                im.RequireLotNumber,
                im.RequireSerialNumber,
                im.RequireProductionDate,
                im.CustomField1,
                im.CustomField2,
                im.CustomField3,
                im.CustomField4,

                -- Item Stocking
                im.HomeLocationId,
                itemHomeLoc.Name AS HomeLocation,
                itemPutZone.Name AS ItemPutawayZone,
                im.EnableRestock AS ItemReplenishment,
                im.PickfaceMinQuantity,
                im.PickfaceMaxQuantity,
                im.FacilityMinQuantity,
                im.FacilityMaxQuantity,
                im.CellMaxQuantity,

                -- Location
                inv.LocationId,
                l.Name AS LocationName,
                l.DisplayName AS LocationDisplayName,
                l.LocType,
                CASE l.LocType
                    WHEN 0 THEN 'Pick'
                    WHEN 1 THEN 'Prepick'
                    WHEN 2 THEN 'Ship'
                    WHEN 3 THEN 'Receive'
                    WHEN 4 THEN 'Reserve'
                    WHEN 5 THEN 'Hold'
                    WHEN 6 THEN 'Backstock'
                    ELSE NULL
                END AS LocationType,
                l.Row,
                l.Bay,
                l.Tier,
                l.Slot,
                l.[Group],
                l.FacilityId,
                f.Name AS FacilityName,
                l.ZoneId,
                locZone.Name AS LocationZone,
                l.PutawayZoneId,
                locPutZone.Name AS LocationPutawayZone,
                l.PickSequence,
                l.AllocationSequence,
                l.PutawaySequence,
                l.PickLast,
                l.CycleCountStatus,

                -- Quantities & Allocation
                inv.Quantity AS Quantity,
                ROUND(CAST(inv.Quantity AS numeric(10, 2)) / cq.EffectiveCaseQty, 2) AS CaseQuantity,
                COALESCE(aq.AllocatedQty, 0) AS AllocatedQty,
                ROUND(COALESCE(aq.AllocatedQty / cq.EffectiveCaseQty, 0), 2) AS AllocatedCaseQty,

                -- Lot
                lot.LotNumber AS Lot,
                lot.ExpirationDate AS LotExpiration,

	            -- Serial
	            s.SerialNumber,

                -- Cost & Value
                COALESCE(im.UnitCost, 0) AS UnitCost,
                im.Value AS MsrpValue,
                COALESCE(im.UnitCost, 0) * inv.Quantity AS InventoryValue,

                -- Audit
                inv.CreateDateTime,
                inv.UserId,
                u.UserName,
                inv.UpdatedDateTime,
                inv.LastCycleCountDateTime,
                inv.LastCycleCountUserId,
                ccu.UserName AS LastCycleCountUserName

            FROM dbo.Inventories inv
                INNER JOIN dbo.ItemMasters im ON im.Id = inv.ItemMasterId
                CROSS APPLY (
                    SELECT CAST(COALESCE(NULLIF(im.CaseQuantity, 0), 1) AS numeric(10, 2)) AS EffectiveCaseQty
                ) cq
                INNER JOIN dbo.Locations l ON l.Id = inv.LocationId
                LEFT JOIN dbo.Users u ON u.Id = inv.UserId
                LEFT JOIN dbo.Zones itemPutZone ON itemPutZone.Id = im.PutawayZoneId
                LEFT JOIN dbo.Zones locZone ON locZone.Id = l.ZoneId
                LEFT JOIN dbo.Zones locPutZone ON locPutZone.Id = l.PutawayZoneId
                LEFT JOIN dbo.Facilities f ON f.Id = l.FacilityId
                LEFT JOIN dbo.Locations itemHomeLoc ON itemHomeLoc.Id = im.HomeLocationId
                LEFT JOIN dbo.Users ccu ON ccu.Id = inv.LastCycleCountUserId
                LEFT JOIN dbo.Lots lot ON inv.LotId = lot.Id
	            LEFT JOIN dbo.Serials s ON s.InventoryId = inv.Id
                LEFT JOIN allocatedQuantities aq ON inv.ItemMasterId = aq.ItemMasterId AND inv.LocationId = aq.PickLocationId
            GO");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back removes InventoriesView entirely and recreates nothing, so queries that
            // read the view fail until Up runs again. IF EXISTS keeps the drop from failing when
            // the view is already absent, matching the same guard at the start of Up.
            migrationBuilder.Sql(@"DROP VIEW IF EXISTS [dbo].[InventoriesView]");
        }

    }
}
