/*
 * Down rolls this migration back by running three raw SQL scripts, each of which drops a database
 * object if it exists and then creates it again: the item master view, the location view and the
 * replenishment report function. Each script puts GO between the drop and the create. EF Core's
 * SQL Server provider splits the script into separate batches at each GO, so every CREATE VIEW or
 * CREATE FUNCTION starts its own batch. The two views flatten item and location rows into display
 * columns, joining names from zones, areas, users and locations and folding aliases or assigned
 * cells into one string. The function combines each active, restock-enabled item's backstock,
 * pickface, open-order and queued quantities into needed and suggested replenishment quantities.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Mgr.Context;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240522174112_ItemAndLocationCycleCountTotalsPlusReplenPlannerFix")]
    public partial class ItemAndLocationCycleCountTotalsPlusReplenPlannerFix : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Aliases are gathered per item into one string separated by a comma and a space, so
            // aliases A1 and B2 give "A1, B2", in no guaranteed order. Every join is a left outer
            // join, so an item with no home location, zone or alias still appears, with nulls in
            // those columns. ItemZones is always NULL in this definition.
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

            // Each location's assigned pick cells are joined into one comma-separated list of
            // names. Left joins keep locations that have no zone, putaway zone, area, counting
            // user or cells, and leave those columns null. CountedBy is the user name of whoever
            // did the last cycle count.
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
                , LC.CustomField5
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

            // @reportType 0 compares pickface areas (AreaType 0) with backstock areas (AreaType
            // 1). Type 1 compares replenishment zones with other zones, and type 2 compares the
            // home location with other zones. Backstock rows are ranked per item and zone
            // replenishment flag by quantity, age or lot (@locationSelectType 0, 1 or 2). Only the
            // first five are summed and listed, and rank 1 is the recommendation. A null or empty
            // filter disables filtering. Example: Min 10, Max 50, pickface 8, open orders 5,
            // backstock 30 and nothing queued give NeededQty 42 and SuggestedReplenQty 30, and the
            // row is returned.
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
                                CASE WHEN @locationSelectType = 0 THEN i.Quantity ELSE NULL END ASC,
                                CASE WHEN @locationSelectType = 1 THEN i.CreateDateTime ELSE NULL END ASC,
                                CASE WHEN @locationSelectType = 2 THEN lot.LotNumber ELSE NULL END ASC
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
                                WHEN h.ShipDateTime BETWEEN @startDate AND @endDate THEN 1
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
