/*
 * Rebuilds two SQL Server views that list work not yet assigned to a batch: one row per order
 * header and one row per pick ticket, each with line totals and eligibility flags. Up passes two
 * raw scripts to migrationBuilder.Sql, and the SQL Server provider splits each script into
 * separate batches at its GO lines, so each DROP runs before its CREATE VIEW. Inside each view,
 * the same chain of CTEs filters the parent rows and expands their lines with item, location and
 * zone data. It then rolls the lines up per parent and joins cell-group, full-order-zone and
 * bundle matches back onto that summary.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260604222617_UpdateItemBundleLogicBatchBuild")]
    public partial class UpdateItemBundleLogicBatchBuild : Migration
    {
        /// <summary>
        /// Runs the order-header script and then the pick-ticket script. Neither view reads the
        /// other, but both read the same tables, such as ItemMasters, Locations, Zones, KitItems,
        /// CellPickCells and Inventories, with the columns named here. SQL Server requires CREATE
        /// VIEW to be the first statement in its batch, so removing a GO between a DROP and its
        /// CREATE makes that script fail.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drops the old summary function and view, then recreates BatchBuildView over headers
            // with OrderStatus 0, OrderPickMethod 0 or 2 and no BatchId. The outer WHERE repeats
            // this filter because the summary is only left-joined and would not limit the header
            // rows. CellGroups lists a group only when its status-0 line count equals the order's
            // total line count. Three status-0 lines all stocked in group A give 3 = 3, so A is
            // listed; one line at status 2 gives 2 against 3. BundleNumbers lists a kit only when
            // status-0 lines cover every distinct component, so an order holding two items of a
            // three-item kit leaves that kit out.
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

                bundleComponents AS (
                    SELECT ki.KitHeaderId,
                    k.KitNumber AS BundleNumber,
                    COUNT(DISTINCT ki.ItemMasterId) AS ComponentCount
                    FROM dbo.KitItems ki
                    JOIN dbo.Kits k ON ki.KitHeaderId = k.Id
                    WHERE ki.ItemMasterId IS NOT NULL
                    GROUP BY ki.KitHeaderId, k.KitNumber
                ),

                bundleMatch AS (
                    SELECT
                        d.OrderHeaderId,
                        ki.KitHeaderId,
                        COUNT(DISTINCT ki.ItemMasterId) AS MatchedComponents
                    FROM rowDetails d
                        JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
                    WHERE d.Status = 0
                    GROUP BY d.OrderHeaderId, ki.KitHeaderId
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
                bundleEligibility AS (
                    SELECT bm.OrderHeaderId,
                    STRING_AGG(bc.BundleNumber, ', ') AS BundleNumbers
                    FROM bundleMatch bm
                    JOIN bundleComponents bc ON bm.KitHeaderId = bc.KitHeaderId
                    AND bm.MatchedComponents = bc.ComponentCount
                    GROUP BY bm.OrderHeaderId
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
            ");

            // Recreates PickTicketBatchBuildView with the same CTE chain, keyed by PickTicketId.
            // It keeps tickets with Status 0 and no BatchId whose order has Type 0 and Status 0
            // and whose picking process has PickMethod 0 or 2 or is absent. Lines with PickStatus
            // 2, 3 or 4 get a NULL zone, which STRING_AGG skips. The remaining zones are listed
            // once each, ordered by the sort key '001', '002', '003' or the zone name.
            // PackOneEligibility needs one distinct item and PickMethod 2, so a ticket without a
            // picking process gets 0. Negative pick sequences count as 0, so -5, 10 and 30 give
            // PickSequence 0 and magnitude 30.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[PickTicketBatchBuildView]
            GO

            CREATE VIEW [dbo].[PickTicketBatchBuildView]
            AS
            WITH pickTickets AS (
                SELECT
                    pt.Id,
                    pt.OrderId,
                    pt.PickingProcessId
                FROM dbo.PickTickets pt
                WHERE pt.Status IN (0)          -- Available
                    AND pt.BatchId IS NULL
            ),

            rowDetails AS (
                SELECT
                    ptl.PickTicketId,
                    ptl.PickStatus,
                    ptl.ItemMasterId AS ItemMasterId,
                    m.ItemNumber,
                    ROW_NUMBER() OVER (
                        PARTITION BY ptl.PickTicketId, ptl.ItemMasterId
                        ORDER BY m.ItemNumber
                    ) AS seq_Items,
                    m.Category AS ItemCategory,
                    ROW_NUMBER() OVER (
                        PARTITION BY ptl.PickTicketId, m.Category
                        ORDER BY m.Category
                    ) AS seq_ItemCategories,
                    m.ItemDescription,
                    l.DisplayName AS LocationName,
                    CASE WHEN l.PickSequence < 0 THEN 0 ELSE l.PickSequence END AS PickSequences,

                    CASE
                        WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                            CASE
                                WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                WHEN l.Name IS NULL THEN 'Not Allocated'
                                WHEN z.Name IS NULL THEN 'No Zone'
                                ELSE z.Name
                            END
                        ELSE NULL
                    END AS ZoneName,

                    CASE
                        WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
                            CASE
                                WHEN l.Name = 'UNKNOWN' THEN '002'
                                WHEN l.Name IS NULL THEN '001'
                                WHEN z.Name IS NULL THEN '003'
                                ELSE z.Name
                            END
                        ELSE NULL
                    END AS ZoneNameSort,

                    ROW_NUMBER() OVER (
                        PARTITION BY
                            ptl.PickTicketId,
                            CASE
                                WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN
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
                                WHEN l.Name = 'UNKNOWN' THEN '002'
                                WHEN l.Name IS NULL THEN '001'
                                WHEN z.Name IS NULL THEN '003'
                                ELSE z.Name
                            END
                    ) AS seq_Zones,

                    ptl.Quantity,
                    ptl.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
                    ptl.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
                FROM dbo.PickTicketLines ptl
                    JOIN pickTickets pt ON ptl.PickTicketId = pt.Id
                    LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                    LEFT JOIN dbo.ItemMasters m ON ptl.ItemMasterId = m.Id
                    LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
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

            bundleComponents AS (
                SELECT
                    ki.KitHeaderId,
                    kh.KitNumber AS BundleNumber,
                    COUNT(DISTINCT ki.ItemMasterId) AS ComponentCount
                FROM dbo.KitItems ki
                    INNER JOIN dbo.Kits kh ON ki.KitHeaderId = kh.Id
                WHERE ki.ItemMasterId IS NOT NULL
                GROUP BY ki.KitHeaderId, kh.KitNumber
            ),

            bundleMatch AS (
                SELECT
                    d.PickTicketId,
                    ki.KitHeaderId,
                    COUNT(DISTINCT ki.ItemMasterId) AS MatchedComponents
                FROM rowDetails d
                    INNER JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
                WHERE d.PickStatus = 0          -- NotPicked
                GROUP BY d.PickTicketId, ki.KitHeaderId
            ),

            cellMatch AS (
                SELECT
                    d.PickTicketId,
                    ci.GroupName AS CellGroup,
                    COUNT(*) AS LineCount
                FROM rowDetails d
                    INNER JOIN cellItems ci ON d.ItemMasterId = ci.ItemMasterId
                WHERE d.PickStatus = 0          -- NotPicked
                GROUP BY d.PickTicketId, ci.GroupName
            ),

            zoneMatch AS (
                SELECT
                    d.PickTicketId,
                    zi.ZoneName,
                    COUNT(*) AS LineCount
                FROM rowDetails d
                    INNER JOIN zoneItems zi ON d.ItemMasterId = zi.ItemMasterId
                WHERE d.PickStatus = 0          -- NotPicked
                GROUP BY d.PickTicketId, zi.ZoneName
            ),

            rowSummary AS (
                SELECT
                    PickTicketId,
                    STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
                    MIN(ItemDescription) AS ItemDescriptions,
                    STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
                    STRING_AGG(CAST(LocationName AS VARCHAR(MAX)), ', ') AS Locations,
                    MIN(PickSequences) AS PickSequence,
                    MAX(PickSequences) - MIN(PickSequences) AS PickSequenceMagnitude,
                    STRING_AGG(CASE WHEN seq_Zones = 1 THEN CAST(ZoneName AS VARCHAR(MAX)) END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones,
                    SUM(Quantity) AS Quantity,
                    SUM(ItemCube) AS ItemCube,
                    SUM(ItemWeight) AS ItemWeight,
                    COUNT(*) AS LineCount,
                    COUNT(DISTINCT ItemMasterId) AS ItemCount
                FROM rowDetails
                GROUP BY PickTicketId
            ),

            bundleEligibility AS (
                SELECT
                    bm.PickTicketId,
                    STRING_AGG(CAST(bc.BundleNumber AS VARCHAR(MAX)), ',') AS BundleNumbers
                FROM bundleMatch bm
                    INNER JOIN bundleComponents bc
                        ON bm.KitHeaderId = bc.KitHeaderId
                        AND bm.MatchedComponents = bc.ComponentCount
                GROUP BY bm.PickTicketId
            ),

            cellEligibility AS (
                SELECT
                    h.PickTicketId,
                    STRING_AGG(CAST(m.CellGroup AS VARCHAR(MAX)), ',') AS CellGroups
                FROM rowSummary h
                    INNER JOIN cellMatch m ON h.PickTicketId = m.PickTicketId
                        AND h.LineCount = m.LineCount
                GROUP BY h.PickTicketId
            ),

            zoneEligibility AS (
                SELECT
                    h.PickTicketId,
                    STRING_AGG(CAST(m.ZoneName AS VARCHAR(MAX)), ',') AS ZoneNames
                FROM rowSummary h
                    INNER JOIN zoneMatch m ON h.PickTicketId = m.PickTicketId
                        AND h.LineCount = m.LineCount
                GROUP BY h.PickTicketId
            ),

            pickTicketLineSummary AS (
                SELECT
                    s.PickTicketId,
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
                    LEFT JOIN bundleEligibility b ON s.PickTicketId = b.PickTicketId
                    LEFT JOIN cellEligibility c ON s.PickTicketId = c.PickTicketId
                    LEFT JOIN zoneEligibility z ON s.PickTicketId = z.PickTicketId
            ),

            pickTicketTags AS (
                SELECT
                    ptt.PickTicketId,
                    STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
                FROM dbo.PickTicketTags ptt
                    INNER JOIN dbo.Tags t ON t.Id = ptt.TagId
                GROUP BY ptt.PickTicketId
            )

            SELECT
                -- Sorting
                ROW_NUMBER() OVER (ORDER BY o.ShipByUtc ASC, o.PlacedUtc ASC) AS RowNumber,

                -- Identity
                pt.Id AS PickTicketId,
                pt.PickTicketNumber,
                pt.Sequence,
                o.Id AS OrderId,
                o.OrderNumber,

                -- Status
                pt.Status,
                CASE pt.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS PickTicketStatus,

                -- Ownership
                cl.Id AS ClientId,
                cl.ClientName AS Client,
                f.Id AS FacilityId,
                f.Name AS FacilityName,

                -- Picking Process
                pp.Name AS PickingProcessName,
                pp.PickMethod,
                ct.Id AS AssignedCartTypeId,
                ct.Name AS AssignedCartType,

                -- Eligibility
                CAST(CASE WHEN pls.ItemCount = 1 AND pp.PickMethod = 2 THEN 1 ELSE 0 END AS BIT) AS PackOneEligibility,
                CAST(CASE WHEN pls.CellGroups IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS CellPickEligibility,
                pls.CellGroups,
                pls.ZoneNames AS FullOrderZones,
                pls.BundleNumbers,

                -- Line Summary
                COALESCE(pls.Lines, 0) AS TotalLines,
                pls.ItemCount,
                COALESCE(pls.Quantity, 0) AS TotalQuantity,
                COALESCE(pls.ItemCube, 0) AS TotalCube,
                COALESCE(pls.ItemWeight, 0) AS TotalWeight,
                pls.ItemNumbers,
                pls.ItemDescriptions,
                pls.ItemCategories,
                pls.PickLocations,
                pls.AllocatedZones,
                pls.PickSequence,
                pls.PickSequenceMagnitude,

                -- Shipping
                sd.ShipmentType,
                sd.ShipMethod,
                sd.ShippingService,
                sd.ShippingCarrier,
                sd.BOLNumber,
                sd.ProNumber,
                sa.Addressee AS ToAddressee,
                sa.Phone AS ToPhone,
                sa.Street1 AS ToAddress,
                sa.City AS ToCity,
                sa.State AS ToState,
                sa.PostalCode AS ToZip,
                sa.Country AS ToCountry,
                sa.ValidationStatus AS AddressValidationStatus,

                -- Order Info
                o.ExternalSystem,
                o.SalesChannel,
                o.Brand,
                o.ShipByUtc AS ShipByDateTime,
                o.PlacedUtc AS CreateDateTime,
                o.Notes AS OrderNotes,

                -- Tags
                pttg.Tags,

                -- Audit
                pt.CreatedDateTime,
                pt.UpdatedDateTime,
                pt.UpdatedBy,
                pt.Notes AS PickTicketNotes,

                -- Custom Fields
                pt.CustomField1,
                pt.CustomField2,
                pt.CustomField3,
                pt.CustomField4,
                pt.CustomField5

            FROM dbo.PickTickets pt
                INNER JOIN dbo.Orders o ON pt.OrderId = o.Id
                LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
                LEFT JOIN pickTicketLineSummary pls ON pls.PickTicketId = pt.Id
                LEFT JOIN dbo.ShipmentDetails sd ON sd.Id = o.ShipmentDetailsId
                LEFT JOIN dbo.ShippingAddresses sa ON sa.Id = sd.ToAddressId
                LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
                LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                LEFT JOIN pickTicketTags pttg ON pt.Id = pttg.PickTicketId
            WHERE o.[Type] = 0                    -- SalesOrder
                AND o.Status IN (0)               -- Available
                AND pt.Status IN (0)              -- Available
                AND (pp.PickMethod IN (0, 2) OR pt.PickingProcessId IS NULL) -- None / Bulk
                AND pt.BatchId IS NULL
            GO");
        }
    }
}
