/*
 * An Entity Framework Core migration that replaces two SQL Server views through raw SQL. Up
 * rebuilds InventoryView so that the last cycle count date and user come from each inventory row
 * rather than from its location. It also rebuilds ItemMasterView to add each item's total on-hand
 * quantity and its latest cycle count date. Down drops both views and recreates them exactly as
 * they stood before. Each script drops the view first so that it can be rerun, and the GO line
 * splits the text into separate batches because CREATE VIEW must be the first statement in its
 * batch.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240617201311_LastCycleCountOnItemAndInventorySqlViews")]
    public partial class LastCycleCountOnItemAndInventorySqlViews : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql($@"
            DROP VIEW IF EXISTS dbo.InventoryView
            GO

            CREATE VIEW [dbo].[InventoryView]
            AS
            WITH alloc as (
                SELECT od.ItemMasterId
                ,od.PickLocationId
                ,Sum(CAST(QUANTITY AS numeric(10, 2)) * CASE od.UnitOfMeasure WHEN 1 THEN IM.CaseQuantity ELSE 1 END) AS AllocatedQty
                FROM OrderDetails od 
                INNER JOIN ItemMasters im ON im.Id = od.ItemMasterId
                WHERE  (od.PickLocationId IS NOT NULL) AND (od.Status  in (0,1))
                GROUP BY PickLocationId, ItemMasterId
            )
            SELECT IV.Id
                , IM.ItemNumber
                , IV.ItemMasterId
                , IM.ItemDescription
                , IV.LocationId
                , LC.Name AS LocationName
                , LC.DisplayName AS LocationDisplayName
                , IV.Quantity AS EaQuantity
                , ROUND(CAST(IV.Quantity AS numeric(10, 2)) / CAST(COALESCE(NULLIF(IM.CaseQuantity,0),1) AS numeric(10, 2)), 2) AS CaseQuantity
                , IV.CreateDateTime
                , IV.UserId
                , U.UserName
                , IV.UpdatedDateTime
                , LC.ZoneId
                , Z2.Name AS LocationZone
                , LC.PutawayZoneId
                , Z3.Name AS LocationPutawayZone
                , LC.CycleCountStatus
                , LC.PickSequence
                , LC.AllocationSequence
                , LC.PutawaySequence
                , LC.PickLast
                , LC.[Group]
                , IV.LastCycleCountDateTime
                , IV.LastCycleCountUserId
                , U1.UserName AS LastCycleCountUserName
                , LC.AreaId
                , A.Name AS AreaName
                , IM.RequireLotNumber
                , IM.RequireSerialNumber
                , IM.RequireProductionDate
                , IM.HomeLocationId
                , LC2.Name AS HomeLocation
                , Z1.Name AS ItemPutawayZone
                , IM.EnableRestock AS ItemReplenishment
                , IM.PickfaceMaxQuantity
                , IM.PickfaceMinQuantity
                , IM.AreaMaxQuantity
                , IM.AreaMinQuantity
                , IM.CellMaxQuantity
                , IM.ItemWeight
                , IM.ItemCube
                , IM.Category
                , IM.SubCategory
                , IM.CaseQuantity AS CaseQty
                , IM.MasterItemNumber
                , IM.CustomField1
                , IM.CustomField2
                , IM.CustomField3
                , IM.CustomField4
                , LC.LocType
                , LC.ROW
                , LC.BAY
                , LC.TIER
                , LC.SLOT
                , CASE LC.LocType
                WHEN 0 THEN 'Pick' 
                WHEN 1 THEN 'Prepick' 
                WHEN 2 THEN 'Ship' 
                WHEN 3 THEN 'Receive' 
                WHEN 4 THEN 'Reserve' 
                WHEN 5 THEN 'Hold'
                WHEN 6 THEN 'Backstock'
                ELSE NULL END AS LocationType
                , COALESCE(alloc.AllocatedQty,0) AS AllocatedQty
                , ROUND(COALESCE((alloc.AllocatedQty / CAST(COALESCE(NULLIF(IM.CaseQuantity,0),1) AS numeric(10, 2))),0),2)  AS AllocatedCaseQty
                , LOT.LotNumber as Lot
                , COALESCE(IM.UnitCost,0) as UnitCost
                , IM.Value as MsrpValue
                , (COALESCE(IM.UnitCost,0) * IV.Quantity) as InventoryValue
            FROM   dbo.Inventories AS IV 
                INNER JOIN dbo.ItemMasters AS IM ON IM.Id = IV.ItemMasterId
                INNER JOIN dbo.Locations AS LC ON LC.Id = IV.LocationId
                LEFT OUTER JOIN dbo.Users AS U ON U.Id = IV.UserId
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN dbo.Zones AS Z2 ON Z2.Id = LC.ZoneId
                LEFT OUTER JOIN dbo.Zones AS Z3 ON Z3.Id = LC.PutawayZoneId
                LEFT OUTER JOIN dbo.Areas AS A ON A.Id = LC.AreaId
                LEFT OUTER JOIN dbo.Locations AS LC2 ON LC2.Id = IM.HomeLocationId
                LEFT OUTER JOIN dbo.Users AS U1 ON U1.Id = IV.LastCycleCountUserId
                LEFT OUTER JOIN dbo.Lots AS LOT ON IV.LotId = LOT.Id
                LEFT OUTER JOIN alloc ON iv.ItemMasterId = alloc.ItemMasterId AND iv.LocationId = alloc.PickLocationId
            ");

			// Rebuilds ItemMasterView with one row per item master, because every join is a left
			// join on a source that has at most one row per item. aggregateItemAliases joins all
			// of an item's alias values with ", " through the ItemAliasItemMaster link table.
			// aggregateCycleCountTasks counts WorkQueueTasks of Type 0 per item and ignores tasks
			// with no item. The INV derived table sums Inventories.Quantity per item and takes the
			// latest LastCycleCountDateTime. MAX skips NULL dates, so that date is NULL only when
			// the item has no inventory rows or none of them has been counted. An item with no
			// inventory shows 0 on hand, and an item with no tasks shows 0 tasks. ItemZones is
			// always NULL here and only keeps the column in the view's shape.
			migrationBuilder.Sql($@"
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

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
        {
			// Restores the earlier InventoryView. It matches the Up definition except that
			// LastCycleCountDateTime and LastCycleCountUserId are read from the location (LC), and
			// the cycle count user name is joined on LC.LastCycleCountUserId. Every inventory row
			// in a location therefore shows that location's last count. Allocation, case quantity
			// and value columns are computed exactly as in Up, so anything that reads the view
			// keeps the same column set after a rollback.
			migrationBuilder.Sql($@"
            DROP VIEW IF EXISTS dbo.InventoryView
            GO

            CREATE VIEW [dbo].[InventoryView]
            AS
            WITH alloc as (
                SELECT od.ItemMasterId
                ,od.PickLocationId
                ,Sum(CAST(QUANTITY AS numeric(10, 2)) * CASE od.UnitOfMeasure WHEN 1 THEN IM.CaseQuantity ELSE 1 END) AS AllocatedQty
                FROM OrderDetails od 
                INNER JOIN ItemMasters im ON im.Id = od.ItemMasterId
                WHERE  (od.PickLocationId IS NOT NULL) AND (od.Status  in (0,1))
                GROUP BY PickLocationId, ItemMasterId
            )
            SELECT IV.Id
                , IM.ItemNumber
                , IV.ItemMasterId
                , IM.ItemDescription
                , IV.LocationId
                , LC.Name AS LocationName
                , LC.DisplayName AS LocationDisplayName
                , IV.Quantity AS EaQuantity
                , ROUND(CAST(IV.Quantity AS numeric(10, 2)) / CAST(COALESCE(NULLIF(IM.CaseQuantity,0),1) AS numeric(10, 2)), 2) AS CaseQuantity
                , IV.CreateDateTime
                , IV.UserId
                , U.UserName
                , IV.UpdatedDateTime
                , LC.ZoneId
                , Z2.Name AS LocationZone
                , LC.PutawayZoneId
                , Z3.Name AS LocationPutawayZone
                , LC.CycleCountStatus
                , LC.PickSequence
                , LC.AllocationSequence
                , LC.PutawaySequence
                , LC.PickLast
                , LC.[Group]
                , LC.LastCycleCountDateTime
                , LC.LastCycleCountUserId
                , U1.UserName AS LastCycleCountUserName
                , LC.AreaId
                , A.Name AS AreaName
                , IM.RequireLotNumber
                , IM.RequireSerialNumber
                , IM.RequireProductionDate
                , IM.HomeLocationId
                , LC2.Name AS HomeLocation
                , Z1.Name AS ItemPutawayZone
                , IM.EnableRestock AS ItemReplenishment
                , IM.PickfaceMaxQuantity
                , IM.PickfaceMinQuantity
                , IM.AreaMaxQuantity
                , IM.AreaMinQuantity
                , IM.CellMaxQuantity
                , IM.ItemWeight
                , IM.ItemCube
                , IM.Category
                , IM.SubCategory
                , IM.CaseQuantity AS CaseQty
                , IM.MasterItemNumber
                , IM.CustomField1
                , IM.CustomField2
                , IM.CustomField3
                , IM.CustomField4
                , LC.LocType
                , LC.ROW
                , LC.BAY
                , LC.TIER
                , LC.SLOT
                , CASE LC.LocType
                WHEN 0 THEN 'Pick' 
                WHEN 1 THEN 'Prepick' 
                WHEN 2 THEN 'Ship' 
                WHEN 3 THEN 'Receive' 
                WHEN 4 THEN 'Reserve' 
                WHEN 5 THEN 'Hold'
                WHEN 6 THEN 'Backstock'
                ELSE NULL END AS LocationType
                , COALESCE(alloc.AllocatedQty,0) AS AllocatedQty
                , ROUND(COALESCE((alloc.AllocatedQty / CAST(COALESCE(NULLIF(IM.CaseQuantity,0),1) AS numeric(10, 2))),0),2)  AS AllocatedCaseQty
                , LOT.LotNumber as Lot
                , COALESCE(IM.UnitCost,0) as UnitCost
                , IM.Value as MsrpValue
                , (COALESCE(IM.UnitCost,0) * IV.Quantity) as InventoryValue
            FROM   dbo.Inventories AS IV 
                INNER JOIN dbo.ItemMasters AS IM ON IM.Id = IV.ItemMasterId
                INNER JOIN dbo.Locations AS LC ON LC.Id = IV.LocationId
                LEFT OUTER JOIN dbo.Users AS U ON U.Id = IV.UserId
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN dbo.Zones AS Z2 ON Z2.Id = LC.ZoneId
                LEFT OUTER JOIN dbo.Zones AS Z3 ON Z3.Id = LC.PutawayZoneId
                LEFT OUTER JOIN dbo.Areas AS A ON A.Id = LC.AreaId
                LEFT OUTER JOIN dbo.Locations AS LC2 ON LC2.Id = IM.HomeLocationId
                LEFT OUTER JOIN dbo.Users AS U1 ON U1.Id = LC.LastCycleCountUserId
                LEFT OUTER JOIN dbo.Lots AS LOT ON IV.LotId = LOT.Id
                LEFT OUTER JOIN alloc ON iv.ItemMasterId = alloc.ItemMasterId AND iv.LocationId = alloc.PickLocationId
            ");

            // Restores the earlier ItemMasterView. It has no INV derived table, so
            // OnHandInventoryQty and LastCycleCountDateTime are no longer in the view's columns.
            // Any query or mapped entity that reads those two columns fails after this rollback
            // runs. The alias and task-count aggregates and all other columns stay the same as in
            // Up.
            migrationBuilder.Sql($@"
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
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
            FROM dbo.ItemMasters AS IM 
                LEFT OUTER JOIN dbo.Locations L ON IM.HomeLocationId = L.Id
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = IM.ReplenishmentZoneId 
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN aggregateItemAliases AS A ON IM.Id = A.ItemMastersId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.ItemMasterId = IM.Id
            ");
		}
    }
}
