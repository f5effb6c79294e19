/*
 * Up redefines the item and location views so that each row carries a count of work-queue tasks
 * whose Type is 0, and it recreates the replenishment report function. Down recreates both views
 * without that count. Both directions run three SQL scripts in the same order: item view, location
 * view, then function. Each script drops its object if it exists before creating it, so the CREATE
 * statement does not fail on an object that is already there. EF Core's SQL Server provider splits
 * each script at its GO line into separate batches, which SQL Server needs because CREATE VIEW and
 * CREATE FUNCTION must be the first statement in a batch.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240522174112_ItemAndLocationCycleCountTotalsPlusReplenPlannerFix")]
    public partial class ItemAndLocationCycleCountTotalsPlusReplenPlannerFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The aggregateCycleCountTasks CTE counts WorkQueueTasks rows that have Type 0 and a
            // non-null ItemMasterId, giving one row per item. It is LEFT-joined, so items without
            // such tasks still appear, and COALESCE turns their missing count into 0 instead of
            // NULL. For example, an item with three type-0 tasks and one task of another type
            // shows 3, and an item with none shows 0. Aliases are joined into one ', '-separated
            // string per item with no WITHIN GROUP ordering, so their order in the string is not
            // fixed. Items without aliases get NULL there.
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
	            , COALESCE(acct.TotalCycleCountTasks, 0) AS TotalCycleCountTasks
            FROM dbo.ItemMasters AS IM 
                LEFT OUTER JOIN dbo.Locations L ON IM.HomeLocationId = L.Id
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = IM.ReplenishmentZoneId 
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN aggregateItemAliases AS A ON IM.Id = A.ItemMastersId
	            LEFT OUTER JOIN aggregateCycleCountTasks AS acct ON acct.ItemMasterId = IM.Id
            ");

            // The location view gets the same kind of count, taken from type-0 WorkQueueTasks
            // grouped by LocationId, with 0 for locations that have none. Every other source is
            // attached with a LEFT join: zone, putaway zone, last counting user, area, and the
            // locCells aggregate. A location missing any of these still appears, with NULL in the
            // matching column. locCells reaches pick cells through the CellPickCellLocation link
            // table and concatenates their names with ', '. This version also selects
            // CustomField5.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.LocationView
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
            ");

            // The function is recreated as an inline table-valued function built from CTEs. For
            // report type 0, backstockQty takes inventory in AreaType 1 areas; for other types it
            // takes inventory in zones with EnableReplenishment 0. It numbers those rows per item
            // and flag in ascending quantity, creation time or lot number when @locationSelectType
            // is 0, 1 or 2. Only rows 1 to 5 are kept: their quantities are summed and listed as
            // 'DisplayName [qty]' separated by ';', and row 1 becomes the recommended location.
            // pickfaceQty sums stock at the home location, in replenishment-enabled zones, or in
            // AreaType 0 areas for report types 2, 1 and 0. A NULL or empty filter skips name
            // matching, because NULLIF turns '' into NULL.
            migrationBuilder.Sql(@"
            DROP FUNCTION IF EXISTS dbo.fn_ReplenReportData
            GO

            CREATE FUNCTION [dbo].[fn_ReplenReportData] (
                @reportType int, -- Area, Zone, HomeLocation
                @openOrderType int, -- OpenOrders, OpenBatches
                @locationSelectType int, -- MinQuantity, AgeOfInventory, LotNumber
                @startDate datetime2,
                @endDate datetime2,
                @pickfaceFilter varchar(500), -- Comma separated list or null
                @backstockFilter varchar(500) -- Comma separated list or null
            )
            RETURNS TABLE
            AS
            RETURN (
            WITH backstockQty AS (
                SELECT
                    Id,
                    Sum(Quantity) AS Quantity,
                    STRING_AGG(Concat(DisplayName,' [',Quantity,']'),';') AS BackstockLocations,
                    STRING_AGG(LocationId,',') AS BackstockLocationIds,
                    Min(CASE WHEN locRow = 1 THEN Concat(DisplayName,' [',Quantity,']') ELSE NULL END) AS RecommendedLocation,
                    Min(CASE WHEN locRow = 1 THEN LocationId ELSE NULL END) AS RecommendedLocationId
                FROM  (
                    SELECT
                        im.Id,
                        l.Id AS LocationId,
                        l.DisplayName,
                        i.Quantity,
                        ROW_NUMBER() OVER (
                            PARTITION BY
                                i.ItemMasterId, z.EnableReplenishment
                            ORDER BY
                                CASE WHEN @locationSelectType = 0 THEN i.Quantity END ASC,
                                CASE WHEN @locationSelectType = 1 THEN i.CreateDateTime END ASC,
                                CASE WHEN @locationSelectType = 2 THEN lot.LotNumber END ASC
                        ) AS locRow
                    FROM
                        dbo.ItemMasters im
                        INNER JOIN dbo.Inventories i ON im.Id = i.ItemMasterId
                        INNER JOIN dbo.Locations l ON i.LocationId = l.Id
                        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                        LEFT JOIN dbo.Areas a ON l.AreaId = a.Id
                        LEFT JOIN dbo.Lots lot ON i.LotId = lot.Id
                    WHERE
                        im.IsActive = 1 AND
                        im.EnableRestock = 1 AND
                        EXISTS (SELECT Id FROM dbo.Inventories i WHERE im.Id = i.ItemMasterId) AND
                        CASE @reportType
                            WHEN 0 THEN -- Area
                                CASE
                                    WHEN a.AreaType = 1 THEN 1
                                    ELSE 0
                                END
                            ELSE
                                CASE
                                    WHEN z.EnableReplenishment = 0 THEN 1
                                    ELSE 0
                                END
                        END = 1 AND (
                            (@reportType = 0 AND a.Name IN (SELECT value FROM STRING_SPLIT(@backstockFilter,','))) OR
                            (@reportType <> 0 AND z.Name IN (SELECT value FROM STRING_SPLIT(@backstockFilter,',')))  OR
                            NULLIF(@backstockFilter,'') IS NULL
                        )
                ) b 
                WHERE locRow <= 5
                GROUP BY Id
            ),
            pickfaceQty AS (
                SELECT
                    im.Id,
                    Sum(i.Quantity) AS Quantity
                FROM
                    dbo.ItemMasters im
                    INNER JOIN dbo.Inventories i ON im.Id = i.ItemMasterId
                    INNER JOIN dbo.Locations l ON i.LocationId = l.Id
                    LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                    LEFT JOIN dbo.Areas a ON l.AreaId = a.Id
                WHERE
                    im.IsActive = 1 AND
                    im.EnableRestock = 1 AND
                    EXISTS (SELECT Id FROM dbo.Inventories i WHERE im.Id = i.ItemMasterId) AND
                    CASE @reportType
                        WHEN 2 THEN -- HomeLocation
                            CASE
                                WHEN im.HomeLocationId = i.LocationId THEN 1
                                ELSE 0
                            END
                        WHEN 1 THEN -- Zone
                            CASE
                                WHEN z.EnableReplenishment = 1 THEN 1
                                ELSE 0
                            END
                        WHEN 0 THEN -- Area
                            CASE
                                WHEN a.AreaType = 0 THEN 1
                                ELSE 0
                            END
                    END = 1 AND (
                        (@reportType = 0 AND a.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,','))) OR
                        (@reportType <> 0 AND z.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,','))) OR
                        NULLIF(@pickfaceFilter,'') IS NULL
                    )
                    GROUP BY im.Id
            ),
            openOrderQty AS (
                SELECT
                    od.ItemMasterId AS Id,
                    Sum(od.Quantity) Quantity
                FROM
                    dbo.OrderDetails od
                    INNER JOIN dbo.OrderHeaders h ON od.OrderHeaderId = h.Id
                WHERE
                    od.Status IN (0,1) AND
                    CASE @openOrderType
                        WHEN 0 THEN -- OpenOrders
                            CASE
                                WHEN h.ShipByDateTime BETWEEN @startDate AND @endDate THEN 1
                                ELSE 0
                            END
                        WHEN 1 THEN --OpenBatches
                            CASE
                                WHEN h.BatchId IS NOT NULL THEN 1
                                ELSE 0
                            END
                    END = 1
                GROUP BY od.ItemMasterId
            ),
            queuedQty AS (
                SELECT ItemMasterId, min(Priority) AS Priority, Sum(Qty) AS Quantity 
                FROM dbo.QueueRecords 
                WHERE Operation = 1 
                GROUP BY ItemMasterId 
            )
            SELECT
                Id,
                ItemNumber,
                ItemDescription,
                HomeLocationId,
                ItemZone,
                MinQty,
                MaxQty,
                OpenOrderQty,
                PickfaceQty,
                BackstockQty,
                QueuedQty,
                10 AS Priority,
                CASE
                    WHEN MaxQty > 1 THEN GREATEST(MaxQty - PickfaceQty, MinQty - PickfaceQty + OpenOrderQty)
                    ELSE MinQty - PickfaceQty + OpenOrderQty
                END AS NeededQty,
                CASE
                    WHEN MinQty <= 1 THEN LEAST(OpenOrderQty - PickfaceQty, BackstockQty)
                    WHEN MaxQty <= 1 THEN LEAST(MinQty - PickfaceQty + OpenOrderQty, BackstockQty)
                    ELSE LEAST(MaxQty - PickfaceQty, BackstockQty) 
                END AS SuggestedReplenQty,
                BackstockLocations AS SuggestedLocations,
                BackstockLocationIds AS SuggestedLocationIds,
                RecommendedLocation,
                RecommendedLocationId
            FROM (
                SELECT
                    im.Id,
                    im.ItemNumber,
                    im.ItemDescription,
                    l.DisplayName AS HomeLocationId,
                    z.Name AS ItemZone,
                    CASE WHEN @reportType = 0 THEN im.AreaMinQuantity ELSE im.PickfaceMinQuantity END AS MinQty,
                    CASE WHEN @reportType = 0 THEN im.AreaMaxQuantity ELSE im.PickfaceMaxQuantity END AS MaxQty,
                    COALESCE(o.Quantity, 0) AS OpenOrderQty,
                    COALESCE(p.Quantity, 0) AS PickfaceQty,
                    COALESCE(b.Quantity, 0) AS BackstockQty,
                    COALESCE(q.Quantity, 0) AS QueuedQty,
                    COALESCE(q.Priority, 10) AS Priority,
                    b.BackstockLocations,
                    b.BackstockLocationIds,
                    b.RecommendedLocation,
                    b.RecommendedLocationId
                FROM
                    dbo.ItemMasters im
                    LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.id
                    LEFT JOIN dbo.Zones z ON z.Id = CASE WHEN im.HomeLocationId IS NOT NULL THEN l.ZoneId ELSE im.ReplenishmentZoneId END
                    INNER JOIN backstockQty b ON b.Id = im.Id
                    LEFT JOIN pickfaceQty p ON p.Id = im.Id
                    LEFT JOIN openorderQty o ON o.Id = im.Id
                    LEFT JOIN queuedQty q ON q.ItemMasterId = im.Id
                WHERE
                    im.IsActive = 1 AND
                    im.EnableRestock = 1 AND
                    EXISTS (SELECT Id FROM dbo.Inventories i WHERE i.ItemMasterId = im.Id) AND
                    NOT EXISTS (SELECT Id FROM dbo.QueueRecords q WHERE q.Operation = 1 AND q.ItemMasterId = im.Id AND q.LocationId IS NOT NULL) AND
                    CASE
                        WHEN
                            z.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,',')) OR
                            z.Id IS NULL OR
                            NULLIF(@pickfaceFilter,'') IS NULL OR
                            @reportType = 0
                        THEN 1
                        ELSE 0
                    END = 1
            ) t
            WHERE
                (OpenOrderQty > PickFaceQty OR
                (PickfaceQty < MinQty AND MinQty > 1) OR
                PickfaceQty IS NULL)
                AND
                (CASE
                    WHEN MinQty <= 1 THEN LEAST(OpenOrderQty - PickfaceQty, BackstockQty)
                    WHEN MaxQty <= 1 THEN LEAST(MinQty - PickfaceQty + OpenOrderQty, BackstockQty)
                    ELSE LEAST(MaxQty - PickfaceQty, BackstockQty) 
                END - QueuedQty) > 0
            )
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The item view is restored without the cycle-count CTE and the TotalCycleCountTasks
            // column. The alias aggregation and every other column stay as in Up. After rollback,
            // any query that selects TotalCycleCountTasks from this view fails, because the column
            // no longer exists.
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
            FROM dbo.ItemMasters AS IM 
                LEFT OUTER JOIN dbo.Locations L ON IM.HomeLocationId = L.Id
                LEFT OUTER JOIN dbo.Zones AS Z ON Z.Id = IM.ReplenishmentZoneId 
                LEFT OUTER JOIN dbo.Zones AS Z1 ON Z1.Id = IM.PutawayZoneId
                LEFT OUTER JOIN aggregateItemAliases AS A ON IM.Id = A.ItemMastersId
            ");

            // The location view is restored without the per-location task count. It also selects
            // only CustomField1 through CustomField4, so CustomField5 drops out of the view on
            // rollback too.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS dbo.LocationView
            GO

            CREATE VIEW [dbo].[LocationView]
            AS
            WITH locCells as (
                SELECT cl.LocationsId, STRING_AGG(c.Name,', ') as AssignedCells
                FROM dbo.CellPickCellLocation cl
                INNER JOIN dbo.CellPickCells c ON cl.PickCellsId = c.Id
                GROUP BY cl.LocationsId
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
                , LC.LastCycleCountDateTime
                , U.UserName AS CountedBy
                , LC.Aisle
                , LC.Row
                , LC.Bay
                , LC.Tier
                , LC.Slot
                , c.AssignedCells
            FROM dbo.Locations AS LC
                LEFT JOIN dbo.Zones AS Z ON Z.Id = LC.ZoneId 
                LEFT JOIN dbo.Zones AS Z1 ON Z1.Id = LC.PutawayZoneId
                LEFT JOIN dbo.Users AS U ON U.Id = LC.LastCycleCountUserId
                LEFT JOIN dbo.Areas AS A ON A.Id = LC.AreaId
                LEFT JOIN locCells c ON lc.Id = c.LocationsId
            ");

            // The function body matches Up's, so its results are the same after rollback.
            // openOrderQty sums order lines with Status 0 or 1 whose header either ships between
            // @startDate and @endDate inclusive (@openOrderType 0) or has a BatchId (1). queuedQty
            // sums Operation 1 queue records. Items need backstock rows because that join is
            // INNER, and they are dropped if any Operation 1 record has a LocationId. Example: Min
            // 5, Max 20, pickface 3, open orders 4, backstock 30 and queued 2 give NeededQty
            // GREATEST(17, 6) = 17 and SuggestedReplenQty LEAST(17, 30) = 17. Since 17 − 2 > 0 and
            // 4 > 3, the item is returned.
            migrationBuilder.Sql(@"
            DROP FUNCTION IF EXISTS  dbo.fn_ReplenReportData
            GO

            CREATE FUNCTION [dbo].[fn_ReplenReportData] (
                @reportType int, -- Area, Zone, HomeLocation
                @openOrderType int, -- OpenOrders, OpenBatches
                @locationSelectType int, -- MinQuantity, AgeOfInventory, LotNumber
                @startDate datetime2,
                @endDate datetime2,
                @pickfaceFilter varchar(500), -- Comma separated list or null
                @backstockFilter varchar(500) -- Comma separated list or null
            )
            RETURNS TABLE
            AS
            RETURN (
            WITH backstockQty AS (
                SELECT
                    Id,
                    Sum(Quantity) AS Quantity,
                    STRING_AGG(Concat(DisplayName,' [',Quantity,']'),';') AS BackstockLocations,
                    STRING_AGG(LocationId,',') AS BackstockLocationIds,
                    Min(CASE WHEN locRow = 1 THEN Concat(DisplayName,' [',Quantity,']') ELSE NULL END) AS RecommendedLocation,
                    Min(CASE WHEN locRow = 1 THEN LocationId ELSE NULL END) AS RecommendedLocationId
                FROM  (
                    SELECT
                        im.Id,
                        l.Id AS LocationId,
                        l.DisplayName,
                        i.Quantity,
                        ROW_NUMBER() OVER (
                            PARTITION BY
                                i.ItemMasterId, z.EnableReplenishment
                            ORDER BY
                                CASE WHEN @locationSelectType = 0 THEN i.Quantity END ASC,
                                CASE WHEN @locationSelectType = 1 THEN i.CreateDateTime END ASC,
                                CASE WHEN @locationSelectType = 2 THEN lot.LotNumber END ASC
                        ) AS locRow
                    FROM
                        dbo.ItemMasters im
                        INNER JOIN dbo.Inventories i ON im.Id = i.ItemMasterId
                        INNER JOIN dbo.Locations l ON i.LocationId = l.Id
                        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                        LEFT JOIN dbo.Areas a ON l.AreaId = a.Id
                        LEFT JOIN dbo.Lots lot ON i.LotId = lot.Id
                    WHERE
                        im.IsActive = 1 AND
                        im.EnableRestock = 1 AND
                        EXISTS (SELECT Id FROM dbo.Inventories i WHERE im.Id = i.ItemMasterId) AND
                        CASE @reportType
                            WHEN 0 THEN -- Area
                                CASE
                                    WHEN a.AreaType = 1 THEN 1
                                    ELSE 0
                                END
                            ELSE
                                CASE
                                    WHEN z.EnableReplenishment = 0 THEN 1
                                    ELSE 0
                                END
                        END = 1 AND (
                            (@reportType = 0 AND a.Name IN (SELECT value FROM STRING_SPLIT(@backstockFilter,','))) OR
                            (@reportType <> 0 AND z.Name IN (SELECT value FROM STRING_SPLIT(@backstockFilter,',')))  OR
                            NULLIF(@backstockFilter,'') IS NULL
                        )
                ) b 
                WHERE locRow <= 5
                GROUP BY Id
            ),
            pickfaceQty AS (
                SELECT
                    im.Id,
                    Sum(i.Quantity) AS Quantity
                FROM
                    dbo.ItemMasters im
                    INNER JOIN dbo.Inventories i ON im.Id = i.ItemMasterId
                    INNER JOIN dbo.Locations l ON i.LocationId = l.Id
                    LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                    LEFT JOIN dbo.Areas a ON l.AreaId = a.Id
                WHERE
                    im.IsActive = 1 AND
                    im.EnableRestock = 1 AND
                    EXISTS (SELECT Id FROM dbo.Inventories i WHERE im.Id = i.ItemMasterId) AND
                    CASE @reportType
                        WHEN 2 THEN -- HomeLocation
                            CASE
                                WHEN im.HomeLocationId = i.LocationId THEN 1
                                ELSE 0
                            END
                        WHEN 1 THEN -- Zone
                            CASE
                                WHEN z.EnableReplenishment = 1 THEN 1
                                ELSE 0
                            END
                        WHEN 0 THEN -- Area
                            CASE
                                WHEN a.AreaType = 0 THEN 1
                                ELSE 0
                            END
                    END = 1 AND (
                        (@reportType = 0 AND a.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,','))) OR
                        (@reportType <> 0 AND z.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,','))) OR
                        NULLIF(@pickfaceFilter,'') IS NULL
                    )
                    GROUP BY im.Id
            ),
            openOrderQty AS (
                SELECT
                    od.ItemMasterId AS Id,
                    Sum(od.Quantity) Quantity
                FROM
                    dbo.OrderDetails od
                    INNER JOIN dbo.OrderHeaders h ON od.OrderHeaderId = h.Id
                WHERE
                    od.Status IN (0,1) AND
                    CASE @openOrderType
                        WHEN 0 THEN -- OpenOrders
                            CASE
                                WHEN h.ShipByDateTime BETWEEN @startDate AND @endDate THEN 1
                                ELSE 0
                            END
                        WHEN 1 THEN --OpenBatches
                            CASE
                                WHEN h.BatchId IS NOT NULL THEN 1
                                ELSE 0
                            END
                    END = 1
                GROUP BY od.ItemMasterId
            ),
            queuedQty AS (
                SELECT ItemMasterId, min(Priority) AS Priority, Sum(Qty) AS Quantity 
                FROM dbo.QueueRecords 
                WHERE Operation = 1 
                GROUP BY ItemMasterId 
            )
            SELECT
                Id,
                ItemNumber,
                ItemDescription,
                HomeLocationId,
                ItemZone,
                MinQty,
                MaxQty,
                OpenOrderQty,
                PickfaceQty,
                BackstockQty,
                QueuedQty,
                10 AS Priority,
                CASE
                    WHEN MaxQty > 1 THEN GREATEST(MaxQty - PickfaceQty, MinQty - PickfaceQty + OpenOrderQty)
                    ELSE MinQty - PickfaceQty + OpenOrderQty
                END AS NeededQty,
                CASE
                    WHEN MinQty <= 1 THEN LEAST(OpenOrderQty - PickfaceQty, BackstockQty)
                    WHEN MaxQty <= 1 THEN LEAST(MinQty - PickfaceQty + OpenOrderQty, BackstockQty)
                    ELSE LEAST(MaxQty - PickfaceQty, BackstockQty) 
                END AS SuggestedReplenQty,
                BackstockLocations AS SuggestedLocations,
                BackstockLocationIds AS SuggestedLocationIds,
                RecommendedLocation,
                RecommendedLocationId
            FROM (
                SELECT
                    im.Id,
                    im.ItemNumber,
                    im.ItemDescription,
                    l.DisplayName AS HomeLocationId,
                    z.Name AS ItemZone,
                    CASE WHEN @reportType = 0 THEN im.AreaMinQuantity ELSE im.PickfaceMinQuantity END AS MinQty,
                    CASE WHEN @reportType = 0 THEN im.AreaMaxQuantity ELSE im.PickfaceMaxQuantity END AS MaxQty,
                    COALESCE(o.Quantity, 0) AS OpenOrderQty,
                    COALESCE(p.Quantity, 0) AS PickfaceQty,
                    COALESCE(b.Quantity, 0) AS BackstockQty,
                    COALESCE(q.Quantity, 0) AS QueuedQty,
                    COALESCE(q.Priority, 10) AS Priority,
                    b.BackstockLocations,
                    b.BackstockLocationIds,
                    b.RecommendedLocation,
                    b.RecommendedLocationId
                FROM
                    dbo.ItemMasters im
                    LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.id
                    LEFT JOIN dbo.Zones z ON z.Id = CASE WHEN im.HomeLocationId IS NOT NULL THEN l.ZoneId ELSE im.ReplenishmentZoneId END
                    INNER JOIN backstockQty b ON b.Id = im.Id
                    LEFT JOIN pickfaceQty p ON p.Id = im.Id
                    LEFT JOIN openorderQty o ON o.Id = im.Id
                    LEFT JOIN queuedQty q ON q.ItemMasterId = im.Id
                WHERE
                    im.IsActive = 1 AND
                    im.EnableRestock = 1 AND
                    EXISTS (SELECT Id FROM dbo.Inventories i WHERE i.ItemMasterId = im.Id) AND
                    NOT EXISTS (SELECT Id FROM dbo.QueueRecords q WHERE q.Operation = 1 AND q.ItemMasterId = im.Id AND q.LocationId IS NOT NULL) AND
                    CASE
                        WHEN
                            z.Name IN (SELECT value FROM STRING_SPLIT(@pickfaceFilter,',')) OR
                            z.Id IS NULL OR
                            NULLIF(@pickfaceFilter,'') IS NULL OR
                            @reportType = 0
                        THEN 1
                        ELSE 0
                    END = 1
            ) t
            WHERE
                (OpenOrderQty > PickFaceQty OR
                (PickfaceQty < MinQty AND MinQty > 1) OR
                PickfaceQty IS NULL)
                AND
                (CASE
                    WHEN MinQty <= 1 THEN LEAST(OpenOrderQty - PickfaceQty, BackstockQty)
                    WHEN MaxQty <= 1 THEN LEAST(MinQty - PickfaceQty + OpenOrderQty, BackstockQty)
                    ELSE LEAST(MaxQty - PickfaceQty, BackstockQty) 
                END - QueuedQty) > 0
            )
            ");
        }
    }
}
