/*
 * Changes the database schema for allocation sort ordering and order fulfillment numbering, and
 * redefines two SQL Server views. Up makes the allocation trigger column required, adds four
 * integer columns, and then rebuilds InventoryView and DeviceView from raw SQL. Down reverses
 * these steps. The SQL views are dropped and recreated rather than altered, so each script runs
 * again cleanly whatever state the view is in.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20250515212719_AllocSortSequencingPlusSqlViewAdditionsAndSomeCleanup")]
    public partial class AllocSortSequencingPlusSqlViewAdditionsAndSomeCleanup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing NULL values cannot stay once the column becomes NOT NULL, so 0 is the value
            // supplied for them. Down makes the column nullable again but does not turn those
            // zeros back into NULL.
            migrationBuilder.AlterColumn<int>(
                name: "AllocationTriggers",
                table: "OrderProcesses",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // Adding a NOT NULL column with a default gives every existing order header a
            // FulfillmentNumber of 0. Any code that reads this column cannot tell older rows apart
            // by it.
            migrationBuilder.AddColumn<int>(
                name: "FulfillmentNumber",
                table: "OrderHeaders",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // All existing manual order sort rows start at Sequence 0. Ordering among those rows
            // is tied until new values are written.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "AllocationManualOrderSorts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // As with the order sorts, existing manual order-line sort rows all receive Sequence
            // 0.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "AllocationManualOrderLineSorts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing manual inventory sort rows also get Sequence 0. So all three sort tables
            // begin with tied sequences.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "AllocationManualInventorySorts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // SQL Server requires CREATE VIEW to begin its own batch, so the GO after the DROP is
            // needed. This version adds LotExpiration from the lot join. The alloc CTE sums open
            // quantities (status 0 or 1) per item and pick location, in eaches. For example, 3
            // lines at unit of measure 1 with CaseQuantity 12 give 36; add 5 at another unit and
            // the total is 41. A NULL CaseQuantity on a case line makes that product NULL, so SUM
            // skips it. Inventory with no matching item or location is dropped by the inner joins.
            // Values past numeric(10,2) range, above 99,999,999.99, overflow the cast.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[InventoryView]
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
	            , LOT.ExpirationDate as LotExpiration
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
            GO
            ");

            // The GO after the DROP lets CREATE VIEW begin its own batch. Left joins keep devices
            // that have no location or print station, with NULL names. CONCAT turns NULL parts
            // into empty strings, so major 2, minor NULL and build 7 reads "2..7". A full
            // fulfillment version reads like "1.4.0 (52)".
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[DeviceView]
            GO

            CREATE VIEW [dbo].[DeviceView]
            AS
            SELECT
	            d.Id,
	            d.Name,
	            d.DeviceKey,
	            d.IpAddress,
	            d.MacAddress,
	            l.Id AS ShipLocationId,
	            l.Name AS ShipLocation,
	            ps.Id AS PrintStationId,
	            ps.Name AS PrintStation,
	            d.LastUserName,
	            d.LastSeenDateTime,
	            CONCAT(d.AppVersionMajor, '.', d.AppVersionMinor, '.', d.AppVersionBuild) AS FusionAppVersion,
	            d.iOSVersion AS FusioniOSVersion,
	            d.iOSDeviceModel AS FusioniOSDeviceModel,
	            CONCAT(d.FulfillmentVersionMajor, '.', d.FulfillmentVersionMinor, '.', d.FulfillmentVersionPatch, ' (', d.FulfillmentVersionBuild, ')') AS FulfillmentAppVersion,
	            d.FulfillmentiOSVersion,
	            d.FulfillmentiOSDeviceModel
            FROM dbo.Devices AS d
            LEFT JOIN dbo.Locations AS l ON l.Id = d.LocationId
            LEFT JOIN dbo.PrintStations AS ps ON ps.Id = d.PrintStationId
            GO
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops FulfillmentNumber along with any values written since Up ran.
            migrationBuilder.DropColumn(
                name: "FulfillmentNumber",
                table: "OrderHeaders");

            // Removing Sequence discards the manual order sort ordering stored in it.
            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "AllocationManualOrderSorts");

            // Removing Sequence discards the manual order-line sort ordering.
            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "AllocationManualOrderLineSorts");

            // Removing Sequence discards the manual inventory sort ordering.
            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "AllocationManualInventorySorts");

            // The column becomes nullable again, but rows keep the 0 that Up filled in rather than
            // returning to NULL.
            migrationBuilder.AlterColumn<int>(
                name: "AllocationTriggers",
                table: "OrderProcesses",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Recreates InventoryView without the LotExpiration column, so readers of the view
            // must not expect it after a rollback. In both versions, CaseQuantity divides eaches
            // by the item's case quantity and uses 1 when that is 0 or NULL. For example, 30
            // eaches with a case quantity of 12 give 2.50, while a case quantity of 0 gives 30.00.
            // AllocatedCaseQty works the same way: 41/12 rounds to 3.42, and rows with no
            // allocation show 0. LocType values outside 0 to 6 show a NULL LocationType.
            // InventoryValue counts a missing unit cost as 0.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[InventoryView]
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
            GO
            ");

            // Down only drops DeviceView and does not recreate it. After a rollback, queries
            // against DeviceView fail until Up runs again.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[DeviceView]
            GO
            ");
        }
    }
}
