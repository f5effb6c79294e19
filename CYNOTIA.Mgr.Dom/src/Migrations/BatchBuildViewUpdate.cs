/*
 * Replaces the SQL Server view BatchBuildView, which lists orders that have status 0, pick method
 * 0 or 2 and no batch, each with summary columns built from its order lines. Up drops the
 * per-order table function and the view. It then recreates the view with the whole summary written
 * as a chain of CTEs. Down drops the view and the function, then recreates the function and a view
 * that calls it once per order through OUTER APPLY. Both directions pass raw script to
 * migrationBuilder.Sql. EF Core's SQL Server generator splits that script into separate batches at
 * each GO line.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260402170657_BatchBuildViewUpdate")]
    public partial class BatchBuildViewUpdate : Migration
    {
        /// <summary>
        /// Rebuilds BatchBuildView so that every per-order summary is computed inside the view
        /// itself. It no longer calls a per-order table function through OUTER APPLY. The column
        /// list and the final order filter stay the same as the previous view, so readers of the
        /// view see the same shape.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The orderHeaders CTE repeats the final WHERE filter, so the detail CTEs only read
            // lines of candidate orders. In rowDetails, each seq_ column numbers the rows within
            // an order and item, category or zone. Only rows numbered 1 reach STRING_AGG, so each
            // value is listed once. Lines with status 2 or 3 get a NULL ZoneName, and STRING_AGG
            // skips NULLs. The fallback labels sort by their keys: Not Allocated '001', Unknown
            // '002', No Zone '003'. Negative pick sequences count as 0. For example, sequences -5,
            // 10 and 40 give a PickSequence of 0 and a magnitude of 40.
            migrationBuilder.Sql(@"
                DROP FUNCTION IF EXISTS dbo.fn_OrderDetailsSummary_batch
                GO
                DROP VIEW IF EXISTS dbo.BatchBuildView
                GO

                CREATE VIEW [dbo].[BatchBuildView]
                AS
                WITH orderHeaders AS (
                    SELECT
                        oh.Id
                    FROM
                        dbo.OrderHeaders oh
                    WHERE
                        OrderStatus IN (0)
                        AND OrderPickMethod IN(0, 2)
                        AND BatchId IS NULL
                ),
                rowDetails AS (
                    SELECT
                        o.OrderHeaderId,
                        o.Status,
                        o.ItemMasterId,
                        m.ItemNumber,
                        ROW_NUMBER() OVER (PARTITION BY o.OrderHeaderId, o.ItemMasterId ORDER BY m.ItemNumber) AS seq_Items,
                        m.Category AS ItemCategory,
                        ROW_NUMBER() OVER (PARTITION BY o.OrderHeaderId, m.Category ORDER BY m.Category) AS seq_ItemCategories,
                        m.ItemDescription,
                        l.DisplayName AS LocationName,
                        CASE WHEN l.PickSequence < 0 THEN 0 ELSE l.PickSequence END AS PickSequences,
                        CASE
                            WHEN o.Status NOT IN (2, 3) THEN
                                CASE
                                    WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                    WHEN l.Name IS NULL THEN 'Not Allocated'
                                    WHEN z.Name IS NULL THEN 'No Zone'
                                    ELSE z.Name
                                END
                            ELSE NULL
                        END AS ZoneName,
                        CASE
                            WHEN o.Status NOT IN (2, 3) THEN
                                CASE
                                    WHEN l.Name = 'UNKNOWN' THEN '002'   -- Unknown
                                    WHEN l.Name IS NULL THEN '001'       -- Not Allocated
                                    WHEN z.Name IS NULL THEN '003'       -- No Zone
                                    ELSE z.Name
                                END
                            ELSE NULL
                        END AS ZoneNameSort,
                        ROW_NUMBER() OVER (
                            PARTITION BY
                                o.OrderHeaderId,
                                CASE
                                    WHEN o.Status NOT IN (2, 3) THEN
                                        CASE
                                            WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                            WHEN l.Name IS NULL THEN 'Not Allocated'
                                            WHEN z.Name IS NULL THEN 'No Zone'
                                            ELSE z.Name
                                        END
                                    ELSE NULL
                                END
                            ORDER BY
                                CASE
                                    WHEN l.Name = 'UNKNOWN' THEN '002'   -- Unknown
                                    WHEN l.Name IS NULL THEN '001'       -- Not Allocated
                                    WHEN z.Name IS NULL THEN '003'       -- No Zone
                                    ELSE z.Name
                                END
                        ) AS seq_Zones,
                        o.Quantity,
                        o.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
                        o.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
                    FROM dbo.OrderDetails o
                        JOIN orderHeaders oh ON o.OrderHeaderId = oh.Id
                        LEFT JOIN dbo.ItemMasters m ON o.ItemMasterId = m.Id
                        LEFT JOIN dbo.Locations l ON o.PickLocationId = l.Id
                        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                ),

                cellItems AS (
                    SELECT DISTINCT
                        spg.Name AS GroupName,
                        i.ItemMasterId
                    FROM dbo.CellPickCells sp
                        INNER JOIN dbo.CellPickGroups spg ON spg.Id = sp.GroupId
                        INNER JOIN dbo.CellPickCellLocation spl ON sp.Id = spl.PickCellsId
                        INNER JOIN dbo.Inventories i ON spl.LocationsId = i.LocationId
                ),

                zoneItems AS (
                    SELECT DISTINCT
                        z.Name AS ZoneName,
                        i.ItemMasterId
                    FROM dbo.Zones z
                        INNER JOIN dbo.Locations l ON z.Id = l.ZoneId
                        INNER JOIN dbo.Inventories i ON l.Id = i.LocationId
                    WHERE z.FullOrderZone = 1
                ),

                bundleMatch AS (
                    SELECT
                        d.OrderHeaderId,
                        kh.KitNumber AS BundleNumber,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
                        INNER JOIN dbo.Kits kh ON ki.KitHeaderId = kh.Id
                    WHERE d.Status = 0
                    GROUP BY d.OrderHeaderId, kh.KitNumber
                ),

                cellMatch AS (
                    SELECT
                        d.OrderHeaderId,
                        ci.GroupName AS CellGroup,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN cellItems ci ON d.ItemMasterId = ci.ItemMasterId
                    WHERE d.Status = 0
                    GROUP BY d.OrderHeaderId, ci.GroupName
                ),

                zoneMatch AS (
                    SELECT
                        d.OrderHeaderId,
                        zi.ZoneName,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN zoneItems zi ON d.ItemMasterId = zi.ItemMasterId
                    WHERE d.Status = 0
                    GROUP BY d.OrderHeaderId, zi.ZoneName
                ),

                rowSummary AS (
                    SELECT
                        OrderHeaderId,
                        STRING_AGG(CASE WHEN seq_Items = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                        MIN(ItemDescription) AS ItemDescriptions,
                        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CONVERT(VARCHAR(MAX), ItemCategory) END, ', ') AS ItemCategories,
                        STRING_AGG(CONVERT(VARCHAR(MAX), LocationName), ', ') AS Locations,
                        MIN(PickSequences) AS PickSequence,
                        MAX(PickSequences) - MIN(PickSequences) AS PickSequenceMagnitude,
                        STRING_AGG(CASE WHEN seq_Zones = 1 THEN ZoneName END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones,
                        SUM(Quantity) AS Quantity,
                        SUM(ItemCube) AS ItemCube,
                        SUM(ItemWeight) AS ItemWeight,
                        COUNT(*) AS LineCount,
                        COUNT(DISTINCT ItemMasterId) AS ItemCount
                    FROM rowDetails
                    GROUP BY OrderHeaderId
                ),

                bundleEligibility AS (
                    SELECT
                        h.OrderHeaderId,
                        STRING_AGG(m.BundleNumber, ',') AS BundleNumbers
                    FROM rowSummary h
                        INNER JOIN bundleMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                    GROUP BY h.OrderHeaderId
                ),

                cellEligibility AS (
                    SELECT
                        h.OrderHeaderId,
                        STRING_AGG(m.CellGroup, ',') AS CellGroups
                    FROM rowSummary h
                        INNER JOIN cellMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                    GROUP BY h.OrderHeaderId
                ),

                zoneEligibility AS (
                    SELECT
                        h.OrderHeaderId,
                        STRING_AGG(m.ZoneName, ',') AS ZoneNames
                    FROM rowSummary h
                        INNER JOIN zoneMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                    GROUP BY h.OrderHeaderId
                ),

                OrderDetailsSummary_batch AS (
                    SELECT
                        s.OrderHeaderId,
                        s.ItemNumbers,
                        CASE WHEN s.ItemCount = 1 THEN s.ItemDescriptions ELSE '(Multiple)' END AS ItemDescriptions,
                        s.ItemCategories,
                        CASE WHEN s.ItemCount = 1 THEN s.Locations ELSE '(Multiple)' END AS PickLocations,
                        s.PickSequence,
                        s.PickSequenceMagnitude,
                        CASE WHEN s.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE s.AllocatedZones END AS AllocatedZones,
                        s.Quantity,
                        s.ItemCube,
                        s.ItemWeight,
                        s.LineCount AS Lines,
                        s.ItemCount,
                        c.CellGroups,
                        z.ZoneNames,
                        b.BundleNumbers
                    FROM rowSummary s
                        LEFT JOIN bundleEligibility b ON s.OrderHeaderId = b.OrderHeaderId
                        LEFT JOIN cellEligibility c ON s.OrderHeaderId = c.OrderHeaderId
                        LEFT JOIN zoneEligibility z ON s.OrderHeaderId = z.OrderHeaderId
                )

                SELECT
                    ROW_NUMBER() OVER (ORDER BY oh.ShipByDateTime ASC, oh.DateTimeRecordEntered ASC) AS RowNumber,
                    oh.Id,
                    oh.OrderNumber,
                    od.AllocatedZones,
                    oh.Sequence,
                    oh.OrderStatus,
                    CAST(CASE WHEN od.ItemCount = 1 THEN 1 ELSE 0 END AS BIT) AS PackOneEligibility,
                    CAST(CASE WHEN od.CellGroups IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS CellPickEligibility,
                    od.CellGroups AS CellGroups,
                    od.ZoneNames AS FullOrderZones,
                    oh.ShipByDateTime,
                    oh.CreateDateTime,
                    COALESCE(od.Lines, 0) AS TotalLines,
                    COALESCE(od.Quantity, 0) AS TotalQuantity,
                    COALESCE(od.ItemCube, 0) AS TotalCube,
                    COALESCE(od.ItemWeight, 0) AS TotalWeight,
                    a.Name AS Area,
                    oh.Notes,
                    oh.InternalNotes,
                    oh.SalesChannel,
                    oh.ECommerceShop,
                    od.BundleNumbers,
                    od.ItemCategories,
                    od.ItemNumbers,
                    od.ItemDescriptions,
                    od.PickLocations,
                    od.PickSequence,
                    od.PickSequenceMagnitude,
                    oh.CustomField1,
                    oh.CustomField2,
                    oh.CustomField3,
                    oh.CustomField4,
                    oh.CustomField5,
                    intstat.Id AS IntegrationStatusId,
                    intstat.Name AS IntegrationStatus,
                    oh.CustomerName,
                    oh.CustomerNumber,
                    shp.ShipmentType,
                    shp.AddressValidationStatus,
                    shp.ShipMethod,
                    shp.ShippingService,
                    shp.BOLNumber,
                    shp.Street1 AS CustomerAddress,
                    shp.City AS CustomerCity,
                    shp.Country AS CustomerCountry,
                    shp.State AS CustomerState,
                    shp.PostalCode AS CustomerZip,
                    shp.ProNumber,
                    shp.ShippingCarrier,
                    cl.Id AS ClientId,
                    cl.ClientName AS Client,
                    COALESCE(cg.Name, ct.Name) AS AssignedTo
                FROM dbo.OrderHeaders oh
                    LEFT JOIN OrderDetailsSummary_batch od ON od.OrderHeaderId = oh.Id
                    LEFT JOIN dbo.Areas a ON a.Id = oh.AreaId
                    LEFT JOIN dbo.Zones z ON z.Id = oh.ZoneId
                    LEFT JOIN dbo.ShippingInfos shp ON shp.Id = oh.ShippingInfoId
                    LEFT JOIN dbo.IntegrationStatuses AS intstat ON intstat.Id = shp.IntegrationStatusId
                    LEFT JOIN dbo.CartTypes ct ON ct.Id = oh.CartTypeId
                    LEFT JOIN dbo.CellPickGroups cg ON oh.CellGroupId = cg.Id
                    LEFT JOIN dbo.Clients cl ON cl.Id = oh.ClientId
                WHERE oh.OrderStatus IN (0)
                    AND oh.OrderPickMethod IN (0, 2)
                    AND oh.BatchId IS NULL
            ", suppressTransaction: false);
        }

        /// <summary>
        /// Restores the previous design, in which the view gets each order's summary by calling
        /// dbo.fn_OrderDetailsSummary_batch through OUTER APPLY. Orders that the function returns
        /// no row for still appear, with summary columns left NULL and totals left at 0.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each CREATE statement sits in its own GO-separated batch, because CREATE VIEW and
            // CREATE FUNCTION must each start a batch. The function body covers the same steps as
            // the Up view, with the same eligibility rule: the count of matching status-0 lines
            // must equal the order's total line count. It is restricted to one order through
            // @orderId rather than through the orderHeaders CTE. The script also runs inside the
            // migration transaction, so a failing batch rolls back the earlier drops. The function
            // is created before the view, since CREATE VIEW fails on a function that does not exist.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS dbo.BatchBuildView
                GO

                DROP FUNCTION IF EXISTS dbo.fn_OrderDetailsSummary_batch
                GO

                CREATE FUNCTION [dbo].[fn_OrderDetailsSummary_batch](@orderId AS INT)
                RETURNS TABLE
                AS
                RETURN (
                    WITH rowDetails AS (
                        SELECT
                            o.OrderHeaderId,
                            o.Status,
                            o.ItemMasterId,
                            m.ItemNumber,
                            ROW_NUMBER() OVER (PARTITION BY o.OrderHeaderId, o.ItemMasterId ORDER BY m.ItemNumber) AS seq_Items,
                            m.Category AS ItemCategory,
                            ROW_NUMBER() OVER (PARTITION BY o.OrderHeaderId, m.Category ORDER BY m.Category) AS seq_ItemCategories,
                            m.ItemDescription,
                            l.DisplayName AS LocationName,
                            CASE WHEN l.PickSequence < 0 THEN 0 ELSE l.PickSequence END AS PickSequences,
                            CASE
                                WHEN o.Status NOT IN (2, 3) THEN
                                    CASE
                                        WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                        WHEN l.Name IS NULL THEN 'Not Allocated'
                                        WHEN z.Name IS NULL THEN 'No Zone'
                                        ELSE z.Name
                                    END
                                ELSE NULL
                            END AS ZoneName,
                            CASE
                                WHEN o.Status NOT IN (2, 3) THEN
                                    CASE
                                        WHEN l.Name = 'UNKNOWN' THEN '002'   -- Unknown
                                        WHEN l.Name IS NULL THEN '001'       -- Not Allocated
                                        WHEN z.Name IS NULL THEN '003'       -- No Zone
                                        ELSE z.Name
                                    END
                                ELSE NULL
                            END AS ZoneNameSort,
                            ROW_NUMBER() OVER (
                                PARTITION BY
                                    o.OrderHeaderId,
                                    CASE
                                        WHEN o.Status NOT IN (2, 3) THEN
                                            CASE
                                                WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                                WHEN l.Name IS NULL THEN 'Not Allocated'
                                                WHEN z.Name IS NULL THEN 'No Zone'
                                                ELSE z.Name
                                            END
                                        ELSE NULL
                                    END
                                ORDER BY
                                    CASE
                                        WHEN l.Name = 'UNKNOWN' THEN '002'   -- Unknown
                                        WHEN l.Name IS NULL THEN '001'       -- Not Allocated
                                        WHEN z.Name IS NULL THEN '003'       -- No Zone
                                        ELSE z.Name
                                    END
                            ) AS seq_Zones,
                            o.Quantity,
                            o.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
                            o.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
                        FROM dbo.OrderDetails o
                            LEFT JOIN dbo.ItemMasters m ON o.ItemMasterId = m.Id
                            LEFT JOIN dbo.Devices d ON o.DeviceId = d.Id
                            LEFT JOIN dbo.Locations l ON o.PickLocationId = l.Id
                            LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                        WHERE o.OrderHeaderId = @orderId
                    ),

                    cellItems AS (
                        SELECT DISTINCT
                            spg.Name AS GroupName,
                            i.ItemMasterId
                        FROM dbo.CellPickCells sp
                            INNER JOIN dbo.CellPickGroups spg ON spg.Id = sp.GroupId
                            INNER JOIN dbo.CellPickCellLocation spl ON sp.Id = spl.PickCellsId
                            INNER JOIN dbo.Inventories i ON spl.LocationsId = i.LocationId
                    ),

                    zoneItems AS (
                        SELECT DISTINCT
                            z.Name AS ZoneName,
                            i.ItemMasterId
                        FROM dbo.Zones z
                            INNER JOIN dbo.Locations l ON z.Id = l.ZoneId
                            INNER JOIN dbo.Inventories i ON l.Id = i.LocationId
                        WHERE z.FullOrderZone = 1
                    ),

                    bundleMatch AS (
                        SELECT
                            d.OrderHeaderId,
                            kh.KitNumber AS BundleNumber,
                            COUNT(*) AS LineCount
                        FROM rowDetails d
                            INNER JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
                            INNER JOIN dbo.Kits kh ON ki.KitHeaderId = kh.Id
                        WHERE d.Status = 0
                        GROUP BY d.OrderHeaderId, kh.KitNumber
                    ),

                    cellMatch AS (
                        SELECT
                            d.OrderHeaderId,
                            ci.GroupName AS CellGroup,
                            COUNT(*) AS LineCount
                        FROM rowDetails d
                            INNER JOIN cellItems ci ON d.ItemMasterId = ci.ItemMasterId
                        WHERE d.Status = 0
                        GROUP BY d.OrderHeaderId, ci.GroupName
                    ),

                    zoneMatch AS (
                        SELECT
                            d.OrderHeaderId,
                            zi.ZoneName,
                            COUNT(*) AS LineCount
                        FROM rowDetails d
                            INNER JOIN zoneItems zi ON d.ItemMasterId = zi.ItemMasterId
                        WHERE d.Status = 0
                        GROUP BY d.OrderHeaderId, zi.ZoneName
                    ),

                    rowSummary AS (
                        SELECT
                            OrderHeaderId,
                            STRING_AGG(CASE WHEN seq_Items = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                            MIN(ItemDescription) AS ItemDescriptions,
                            STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CONVERT(VARCHAR(MAX), ItemCategory) END, ', ') AS ItemCategories,
                            STRING_AGG(CONVERT(VARCHAR(MAX), LocationName), ', ') AS Locations,
                            MIN(PickSequences) AS PickSequence,
                            MAX(PickSequences) - MIN(PickSequences) AS PickSequenceMagnitude,
                            STRING_AGG(CASE WHEN seq_Zones = 1 THEN ZoneName END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones,
                            SUM(Quantity) AS Quantity,
                            SUM(ItemCube) AS ItemCube,
                            SUM(ItemWeight) AS ItemWeight,
                            COUNT(*) AS LineCount,
                            COUNT(DISTINCT ItemMasterId) AS ItemCount
                        FROM rowDetails
                        GROUP BY OrderHeaderId
                    ),

                    bundleEligibility AS (
                        SELECT
                            h.OrderHeaderId,
                            STRING_AGG(m.BundleNumber, ',') AS BundleNumbers
                        FROM rowSummary h
                            INNER JOIN bundleMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                        GROUP BY h.OrderHeaderId
                    ),

                    cellEligibility AS (
                        SELECT
                            h.OrderHeaderId,
                            STRING_AGG(m.CellGroup, ',') AS CellGroups
                        FROM rowSummary h
                            INNER JOIN cellMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                        GROUP BY h.OrderHeaderId
                    ),

                    zoneEligibility AS (
                        SELECT
                            h.OrderHeaderId,
                            STRING_AGG(m.ZoneName, ',') AS ZoneNames
                        FROM rowSummary h
                            INNER JOIN zoneMatch m ON h.OrderHeaderId = m.OrderHeaderId AND h.LineCount = m.LineCount
                        GROUP BY h.OrderHeaderId
                    )

                    SELECT
                        s.OrderHeaderId,
                        s.ItemNumbers,
                        CASE WHEN s.ItemCount = 1 THEN s.ItemDescriptions ELSE '(Multiple)' END AS ItemDescriptions,
                        s.ItemCategories,
                        CASE WHEN s.ItemCount = 1 THEN s.Locations ELSE '(Multiple)' END AS PickLocations,
                        s.PickSequence,
                        s.PickSequenceMagnitude,
                        CASE WHEN s.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE s.AllocatedZones END AS AllocatedZones,
                        s.Quantity,
                        s.ItemCube,
                        s.ItemWeight,
                        s.LineCount AS Lines,
                        s.ItemCount,
                        c.CellGroups,
                        z.ZoneNames,
                        b.BundleNumbers
                    FROM rowSummary s
                        LEFT JOIN bundleEligibility b ON s.OrderHeaderId = b.OrderHeaderId
                        LEFT JOIN cellEligibility c ON s.OrderHeaderId = c.OrderHeaderId
                        LEFT JOIN zoneEligibility z ON s.OrderHeaderId = z.OrderHeaderId
                )
                GO

                CREATE VIEW [dbo].[BatchBuildView]
                AS
                SELECT
                    ROW_NUMBER() OVER (ORDER BY oh.ShipByDateTime ASC, oh.DateTimeRecordEntered ASC) AS RowNumber,
                    oh.Id,
                    oh.OrderNumber,
                    od.AllocatedZones,
                    oh.Sequence,
                    oh.OrderStatus,
                    CAST(CASE WHEN od.ItemCount = 1 THEN 1 ELSE 0 END AS BIT) AS PackOneEligibility,
                    CAST(CASE WHEN od.CellGroups IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS CellPickEligibility,
                    od.CellGroups AS CellGroups,
                    od.ZoneNames AS FullOrderZones,
                    oh.ShipByDateTime,
                    oh.CreateDateTime,
                    COALESCE(od.Lines, 0) AS TotalLines,
                    COALESCE(od.Quantity, 0) AS TotalQuantity,
                    COALESCE(od.ItemCube, 0) AS TotalCube,
                    COALESCE(od.ItemWeight, 0) AS TotalWeight,
                    a.Name AS Area,
                    oh.Notes,
                    oh.InternalNotes,
                    oh.SalesChannel,
                    oh.ECommerceShop,
                    od.BundleNumbers,
                    od.ItemCategories,
                    od.ItemNumbers,
                    od.ItemDescriptions,
                    od.PickLocations,
                    od.PickSequence,
                    od.PickSequenceMagnitude,
                    oh.CustomField1,
                    oh.CustomField2,
                    oh.CustomField3,
                    oh.CustomField4,
                    oh.CustomField5,
                    intstat.Id AS IntegrationStatusId,
                    intstat.Name AS IntegrationStatus,
                    oh.CustomerName,
                    oh.CustomerNumber,
                    shp.ShipmentType,
                    shp.AddressValidationStatus,
                    shp.ShipMethod,
                    shp.ShippingService,
                    shp.BOLNumber,
                    shp.Street1 AS CustomerAddress,
                    shp.City AS CustomerCity,
                    shp.Country AS CustomerCountry,
                    shp.State AS CustomerState,
                    shp.PostalCode AS CustomerZip,
                    shp.ProNumber,
                    shp.ShippingCarrier,
                    cl.Id AS ClientId,
                    cl.ClientName AS Client,
                    COALESCE(cg.Name, ct.Name) AS AssignedTo
                FROM dbo.OrderHeaders oh
                    OUTER APPLY dbo.fn_OrderDetailsSummary_batch(oh.Id) od
                    LEFT OUTER JOIN dbo.Areas a ON a.Id = oh.AreaId
                    LEFT OUTER JOIN dbo.Zones z ON z.Id = oh.ZoneId
                    LEFT OUTER JOIN dbo.ShippingInfos shp ON shp.Id = oh.ShippingInfoId
                    LEFT OUTER JOIN dbo.IntegrationStatuses AS intstat ON intstat.Id = shp.IntegrationStatusId
                    LEFT OUTER JOIN dbo.CartTypes ct ON ct.Id = oh.CartTypeId
                    LEFT OUTER JOIN dbo.CellPickGroups cg ON oh.CellGroupId = cg.Id
                    LEFT OUTER JOIN dbo.Clients cl ON cl.Id = oh.ClientId
                WHERE oh.OrderStatus IN (0)
                    AND oh.OrderPickMethod IN (0, 2)
                    AND oh.BatchId IS NULL
                GO
            ", suppressTransaction: false);
        }
    }
}
