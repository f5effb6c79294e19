/*
 * Rebuilds two SQL Server views over item master data so that each item row also lists the names
 * of its dedicated locations, taken from the ItemMasterLocation link table. Down rebuilds both
 * views without that column. Each script drops its view with IF EXISTS and then creates it again,
 * so it runs whether or not the view is already there. Only view definitions change here; no table
 * or data is touched. Up and Down each handle ItemMastersView first and ItemMasterView second.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <inheritdoc />
[DbContext(typeof(ManagerContext))]
[Migration("20260603212031_AddDedicatedLocationsToItemsGrid")]
public partial class AddDedicatedLocationsToItemsGrid : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Adds a dedicatedLocations CTE that joins item-location links to Locations and joins one
        // string per item into the DedicatedLocations column, placed between PutawayZoneName and
        // EnableRestock. Names are sorted and joined with a bare comma, as in "A1,B2". Each CAST
        // to VARCHAR(MAX) lets STRING_AGG return more than 8000 bytes without failing. Every CTE
        // is LEFT JOINed, so an item with no links gets NULL for its lists and 0 for its COALESCEd
        // quantities. The GO lines split the script into batches, because CREATE VIEW must be the
        // first statement in its batch.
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
                    ptl.ItemMasterId AS ItemMasterId,
                    SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS CommittedQty
                FROM dbo.PickTicketLines ptl
                    INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                    LEFT JOIN (
                        SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
                        FROM dbo.Picks
                        GROUP BY PickTicketLineId
                    ) p ON p.PickTicketLineId = ptl.Id
                WHERE pt.Status IN (0, 1)           -- Available, InProgress
                    AND ptl.PickStatus IN (0, 1)    -- NotPicked, PartiallyPicked
                GROUP BY ptl.ItemMasterId
            ),

            itemTags AS (
                SELECT
                    it.ItemMasterId,
                    STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
                FROM dbo.ItemMasterTags it
                    INNER JOIN dbo.Tags t ON t.Id = it.TagId
                GROUP BY it.ItemMasterId
            ),

            dedicatedLocations AS (
                SELECT
                    iml.DedicatedItemsId AS ItemMasterId,
                    STRING_AGG(CAST(l.Name AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY l.Name) AS DedicatedLocations
                FROM dbo.ItemMasterLocation iml
                    INNER JOIN dbo.Locations l ON l.Id = iml.DedicatedLocationsId
                GROUP BY iml.DedicatedItemsId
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
                im.FulfillmentType,
                CASE im.FulfillmentType
                    WHEN 0 THEN 'Item'
                    WHEN 1 THEN 'Bundle'
                    WHEN 2 THEN 'Kit'
                    WHEN 3 THEN 'KitConfigurable'
                END AS FulfillmentTypeName,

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
                dl.DedicatedLocations,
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
                LEFT JOIN dedicatedLocations dl ON dl.ItemMasterId = im.Id
            GO");

        // Recreates ItemMasterView with an aggregateDedicatedLocations CTE, which adds a
        // DedicatedLocations column after LocName. Here the names are joined with a comma and a
        // space and no WITHIN GROUP clause is given, so their order is not fixed and can differ
        // from the sorted list in ItemMastersView. There is no CAST, so the joined string takes
        // the type of the Name column. On-hand quantity comes from an inline subquery over
        // Inventories with no join to Locations. Because of that, every inventory row counts, and
        // no held or committed amounts are taken off.
        migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.ItemMasterView
            GO

            CREATE VIEW [dbo].[ItemMasterView]
            AS
            WITH aggregateItemAliases as (
                SELECT iam.ItemMastersId, String_agg(ia.Value,', ') as ItemAliases
                FROM ItemAliases ia
                INNER JOIN ItemAliasItemMaster iam ON ia.Id = iam.ItemAliasesId
                GROUP BY ItemMastersId
            ),
            aggregateCycleCountTasks as (
                SELECT wqt.ItemMasterId AS ItemMasterId, COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks AS wqt
	            WHERE wqt.Type = 0 AND wqt.ItemMasterId IS NOT NULL
	            GROUP BY wqt.ItemMasterId
            ),
            aggregateDedicatedLocations as (
                SELECT iml.DedicatedItemsId AS ItemMasterId, String_agg(l.Name,', ') as DedicatedLocations
                FROM dbo.ItemMasterLocation iml
                INNER JOIN dbo.Locations l ON l.Id = iml.DedicatedLocationsId
                GROUP BY iml.DedicatedItemsId
            )
            SELECT IM.Id
                , IM.ItemNumber
                , IM.ItemDescription
                , IM.Category
                , IM.SubCategory
                , IM.ItemWeight
                , IM.ImageUrl
                , IM.Department
                , IM.ItemCube
                , IM.Length
                , IM.Width
                , IM.Height
                , IM.ReorderPoint
                , IM.RequireLotNumber
                , IM.RequireSerialNumber
                , IM.CellMaxQuantity
                , L.Name AS LocName --Home Location
                , adl.DedicatedLocations
                , IM.RequireProductionDate
                , IM.PickfaceMaxQuantity
                , IM.PickfaceMinQuantity
                , IM.EnableRestock
                , IM.CaseQuantity
                , IM.MasterItemNumber
                , IM.AreaMaxQuantity
                , IM.AreaMinQuantity
                , IM.CustomField1
                , IM.CustomField2
                , IM.CustomField3
                , IM.CustomField4
                , Z.[Name] AS Zone --Replenishment Zone
                , Z1.[Name] AS PutawayZone
                , NULL AS ItemZones
                , a.ItemAliases
                , IM.IsActive
                , IM.Value as MsrpValue
                , IM.UnitCost
	            , COALESCE(INV.OnHand, 0) AS OnHandInventoryQty
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
	            , INV.LastCycleCountDateTime
            FROM dbo.ItemMasters AS IM
                LEFT OUTER JOIN dbo.Locations L ON IM.HomeLocationId = L.Id
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = IM.ReplenishmentZoneId
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN aggregateItemAliases AS A ON IM.Id = A.ItemMastersId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.ItemMasterId = IM.Id
                LEFT OUTER JOIN aggregateDedicatedLocations AS adl ON adl.ItemMasterId = IM.Id
	            LEFT OUTER JOIN (
		            SELECT ItemMasterId, SUM(Quantity) AS OnHand, MAX(LastCycleCountDateTime) AS LastCycleCountDateTime
		            FROM dbo.Inventories
		            GROUP BY ItemMasterId
	            ) AS INV ON INV.ItemMasterId = IM.Id
            ");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Restore the original view (pre-dedicated locations)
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
                    ptl.ItemMasterId AS ItemMasterId,
                    SUM(ptl.Quantity - ISNULL(p.PickedQty, 0)) AS CommittedQty
                FROM dbo.PickTicketLines ptl
                    INNER JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                    LEFT JOIN (
                        SELECT PickTicketLineId, SUM(Quantity) AS PickedQty
                        FROM dbo.Picks
                        GROUP BY PickTicketLineId
                    ) p ON p.PickTicketLineId = ptl.Id
                WHERE pt.Status IN (0, 1)           -- Available, InProgress
                    AND ptl.PickStatus IN (0, 1)    -- NotPicked, PartiallyPicked
                GROUP BY ptl.ItemMasterId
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
                im.FulfillmentType,
                CASE im.FulfillmentType
                    WHEN 0 THEN 'Item'
                    WHEN 1 THEN 'Bundle'
                    WHEN 2 THEN 'Kit'
                    WHEN 3 THEN 'KitConfigurable'
                END AS FulfillmentTypeName,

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

        // Puts ItemMasterView back to its form without dedicated locations: the
        // aggregateDedicatedLocations CTE, its join and the DedicatedLocations column are removed.
        // Every other column and join matches the Up version, so readers of this view only lose
        // that one column after a rollback.
        migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.ItemMasterView
            GO

            CREATE VIEW [dbo].[ItemMasterView]
            AS
            WITH aggregateItemAliases as (
                SELECT iam.ItemMastersId, String_agg(ia.Value,', ') as ItemAliases
                FROM ItemAliases ia
                INNER JOIN ItemAliasItemMaster iam ON ia.Id = iam.ItemAliasesId
                GROUP BY ItemMastersId
            ),
            aggregateCycleCountTasks as (
                SELECT wqt.ItemMasterId AS ItemMasterId, COUNT(*) AS TotalCycleCountTasks
                FROM dbo.WorkQueueTasks AS wqt
	            WHERE wqt.Type = 0 AND wqt.ItemMasterId IS NOT NULL
	            GROUP BY wqt.ItemMasterId
            )
            SELECT IM.Id
                , IM.ItemNumber
                , IM.ItemDescription
                , IM.Category
                , IM.SubCategory
                , IM.ItemWeight
                , IM.ImageUrl
                , IM.Department
                , IM.ItemCube
                , IM.Length
                , IM.Width
                , IM.Height
                , IM.ReorderPoint
                , IM.RequireLotNumber
                , IM.RequireSerialNumber
                , IM.CellMaxQuantity
                , L.Name AS LocName --Home Location
                , IM.RequireProductionDate
                , IM.PickfaceMaxQuantity
                , IM.PickfaceMinQuantity
                , IM.EnableRestock
                , IM.CaseQuantity
                , IM.MasterItemNumber
                , IM.AreaMaxQuantity
                , IM.AreaMinQuantity
                , IM.CustomField1
                , IM.CustomField2
                , IM.CustomField3
                , IM.CustomField4
                , Z.[Name] AS Zone --Replenishment Zone
                , Z1.[Name] AS PutawayZone
                , NULL AS ItemZones
                , a.ItemAliases
                , IM.IsActive
                , IM.Value as MsrpValue
                , IM.UnitCost
	            , COALESCE(INV.OnHand, 0) AS OnHandInventoryQty
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
	            , INV.LastCycleCountDateTime
            FROM dbo.ItemMasters AS IM
                LEFT OUTER JOIN dbo.Locations L ON IM.HomeLocationId = L.Id
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = IM.ReplenishmentZoneId
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN aggregateItemAliases AS A ON IM.Id = A.ItemMastersId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.ItemMasterId = IM.Id
	            LEFT OUTER JOIN (
		            SELECT ItemMasterId, SUM(Quantity) AS OnHand, MAX(LastCycleCountDateTime) AS LastCycleCountDateTime
		            FROM dbo.Inventories
		            GROUP BY ItemMasterId
	            ) AS INV ON INV.ItemMasterId = IM.Id
            ");
    }
}
