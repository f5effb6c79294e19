/*
 * Rewrites the reporting SQL for pick tickets, batches, orders and fulfillments: one inline
 * table-valued function and eight views, each issued as raw SQL by Up in turn. The function is
 * created first because PickTicketBatchView applies it per batch. Each view is dropped if it
 * exists and then recreated, and GO separates the batches because CREATE VIEW must start its own
 * batch; the function uses CREATE OR ALTER instead. Most queries share one pattern: ROW_NUMBER
 * marks the first row of each distinct value, and STRING_AGG over only the rows where seq = 1
 * builds comma-separated lists without duplicates. Numeric status codes are mapped to text by
 * CASE.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext)), Migration("20260410214727_UpdateSqlViewsShippingLabel")]
    public partial class UpdateSqlViewsShippingLabel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Creates the function that returns one row per cart type for the batch in @batchId.
            // Lines with PickStatus 2, 3 or 4 get a NULL device and zone, which STRING_AGG skips,
            // so only lines still in play supply those names. Zones sort Not Allocated ('001'),
            // then Unknown ('002'), then No Zone ('003'), then zone names beginning with letters.
            // PackOneBatch covers the whole batch. A ticket is all-bulk only when both MIN and MAX
            // of PickMethod are 2. The batch gets 1 only when every ticket is all-bulk and
            // MAX(ItemCount) is 1. For example, three single-item bulk tickets give 1, while one
            // two-item ticket makes it 0.
            migrationBuilder.Sql(@"
                CREATE OR ALTER FUNCTION [dbo].[fn_PickTicketBatchDetailsSummary](@batchId AS UniqueIdentifier)
                RETURNS TABLE
                AS
                RETURN (
                    WITH
                    rowDetails AS (
                        SELECT
                            ptl.PickTicketId,
                            pt.BatchId,
                            ct.Name AS CartType,
                            CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN COALESCE(d.Name, 'Unassigned') ELSE NULL END AS DeviceName,
                            ROW_NUMBER() OVER (PARTITION BY pt.BatchId, ct.Name, CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN ptl.DeviceId ELSE NULL END ORDER BY COALESCE(d.Name, 'Unassigned')) AS seq_Device,
                            CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                    CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                        WHEN zl.Name IS NULL THEN 'Not Allocated'
                                        WHEN zz.Name IS NULL THEN 'No Zone'
                                        ELSE zz.Name END
                                    ELSE NULL END AS ZoneName,
                            CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                    CASE WHEN zl.Name = 'UNKNOWN' THEN '002'
                                        WHEN zl.Name IS NULL THEN '001'
                                        WHEN zz.Name IS NULL THEN '003'
                                        ELSE zz.Name END
                                    ELSE NULL END AS ZoneNameSort,
                            ROW_NUMBER() OVER (PARTITION BY pt.BatchId, ct.Name, CASE WHEN ptl.PickStatus NOT IN (2,3,4) THEN
                                                                                    CASE WHEN zl.Name = 'UNKNOWN' THEN 'Unknown'
                                                                                        WHEN zl.Name IS NULL THEN 'Not Allocated'
                                                                                        WHEN zz.Name IS NULL THEN 'No Zone'
                                                                                        ELSE zz.Name END
                                                                                    ELSE NULL END
                                                        ORDER BY CASE WHEN zl.Name = 'UNKNOWN' THEN '002'
                                                                    WHEN zl.Name IS NULL THEN '001'
                                                                    WHEN zz.Name IS NULL THEN '003'
                                                                    ELSE zz.Name END) AS seq_Zone,
                            CAST(ptl.PickActive AS INT) AS pickActive,
                            f.Id AS FacilityId,
                            ROW_NUMBER() OVER (
                                PARTITION BY pt.BatchId, ct.Name, f.Id
                                ORDER BY f.Id
                            ) AS seq_FacilityId,
                            f.Name AS FacilityName,
                            pp.PickMethod,
                            ROW_NUMBER() OVER (
                                PARTITION BY pt.BatchId, ct.Name, pp.PickMethod
                                ORDER BY pp.PickMethod
                            ) AS seq_PickMethod,
                            pp.Id AS PickingProcessId,
                            ROW_NUMBER() OVER (
                                PARTITION BY pt.BatchId, ct.Name, pp.Id
                                ORDER BY pp.Id
                            ) AS seq_PickingProcessId,
                            im.Category,
                            ROW_NUMBER() OVER (
                                PARTITION BY pt.BatchId, ct.Name, im.Category
                                ORDER BY im.Category
                            ) AS seq_ItemCategory,
                            im.Id AS ItemMasterId,
                            im.ItemNumber,
                            ROW_NUMBER() OVER (
                                PARTITION BY pt.BatchId, ct.Name, im.Id
                                ORDER BY im.ItemNumber
                            ) AS seq_ItemNumber,
                            im.ItemDescription
                        FROM dbo.PickTicketLines ptl
                            JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
                            LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                            LEFT JOIN dbo.Devices d ON ptl.DeviceId = d.Id
                            LEFT JOIN dbo.Locations zl ON ptl.PickLocationId = zl.Id
                            LEFT JOIN dbo.Zones zz ON zl.ZoneId = zz.Id
                            LEFT JOIN dbo.CartTypes ct ON pt.CartTypeId = ct.Id
                            LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                            LEFT JOIN dbo.ItemMasters im ON ptl.TargetItemMasterId = im.Id
                        WHERE pt.BatchId = @batchId
                    ),

                    pickTicketItemCount AS (
                        SELECT
                            BatchId,
                            PickTicketId,
                            COUNT(DISTINCT ItemMasterId) AS ItemCount,
                            CASE WHEN MIN(PickMethod) = 2 AND MAX(PickMethod) = 2 THEN 1 ELSE 0 END AS AllBulk
                        FROM rowDetails
                        GROUP BY BatchId, PickTicketId
                    ),

                    packOneBatch AS (
                        SELECT
                            BatchId,
                            CASE WHEN MAX(ItemCount) = 1 AND MIN(AllBulk) = 1 THEN 1 ELSE 0 END AS PackOneBatch
                        FROM pickTicketItemCount
                        GROUP BY BatchId
                    )

                    SELECT
                        rd.BatchId,
                        CartType,
                        COUNT(DISTINCT rd.PickTicketId) AS PickTicketCount,
                        COUNT(*) AS PickTicketLineCount,
                        STRING_AGG(CASE WHEN seq_Device = 1 THEN DeviceName END, ', ') AS DeviceName,
                        STRING_AGG(CASE WHEN seq_Zone = 1 THEN ZoneName END, ', ') WITHIN GROUP (ORDER BY ZoneNameSort) AS Zones,
                        STRING_AGG(CASE WHEN seq_FacilityId = 1 THEN FacilityName END, ', ') AS FacilityNames,
                        STRING_AGG(CASE WHEN seq_FacilityId = 1 THEN CONVERT(VARCHAR(MAX), FacilityId) END, ', ') AS FacilityIds,
                        STRING_AGG(CASE WHEN seq_PickMethod = 1 THEN CASE PickMethod
                                                                          WHEN 0 THEN 'None'
                                                                          WHEN 1 THEN 'Single'
                                                                          WHEN 2 THEN 'Bulk'
                                                                          WHEN 3 THEN 'Compartments'
                                                                      END
                                                                   END, ', ') AS PickMethods,
                        STRING_AGG(CASE WHEN seq_PickingProcessId = 1 THEN CONVERT(VARCHAR(MAX), PickingProcessId) END, ', ') AS PickingProcessIds,
                        STRING_AGG(CASE WHEN seq_ItemNumber = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                        STRING_AGG(CASE WHEN seq_ItemCategory = 1 THEN CONVERT(VARCHAR(MAX), Category) END, ', ') AS ItemCategories,
                        CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                        CASE WHEN SUM(PickActive) > 0 THEN 1 ELSE 0 END AS Active,
                        MAX(pob.PackOneBatch) AS PackOneBatch
                    FROM rowDetails rd
                        JOIN packOneBatch pob ON rd.BatchId = pob.BatchId
                    GROUP BY rd.BatchId, CartType
                )
                GO
                ");

            // Lists pending, unbatched pick tickets of pending sales orders whose order process is
            // None or Bulk or is absent, ordered by ShipByUtc and then PlacedUtc. A negative
            // PickSequence is clamped to 0: sequences -5, 10 and 40 give PickSequence 0 and
            // magnitude 40. Bundle, cell and full-order-zone eligibility all follow one rule. The
            // NotPicked lines whose item matches a kit, cell group or zone must number exactly the
            // ticket's total LineCount. A three-line ticket whose three items all sit in kit K
            // lists K, but if only two of them do, nothing is listed. PackOneEligibility needs one
            // distinct item and a picking process with PickMethod 2.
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
                    WHERE pt.Status IN (0) -- Pending
                        AND pt.BatchId IS NULL
                ),

                rowDetails AS (
                    SELECT
                        ptl.PickTicketId,
                        ptl.PickStatus,
                        ptl.TargetItemMasterId AS ItemMasterId,
                        m.ItemNumber,
                        ROW_NUMBER() OVER (
                            PARTITION BY ptl.PickTicketId, ptl.TargetItemMasterId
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

                        -- Zone display name (only for lines still in play)
                        CASE
                            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
                                CASE
                                    WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                    WHEN l.Name IS NULL THEN 'Not Allocated'
                                    WHEN z.Name IS NULL THEN 'No Zone'
                                    ELSE z.Name
                                END
                            ELSE NULL
                        END AS ZoneName,

                        -- Zone sort key
                        CASE
                            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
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
                                    WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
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
                        LEFT JOIN dbo.ItemMasters m ON ptl.TargetItemMasterId = m.Id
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

                bundleMatch AS (
                    SELECT
                        d.PickTicketId,
                        kh.KitNumber AS BundleNumber,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN dbo.KitItems ki ON d.ItemMasterId = ki.ItemMasterId
                        INNER JOIN dbo.Kits kh ON ki.KitHeaderId = kh.Id
                    WHERE d.PickStatus = 0 -- NotPicked
                    GROUP BY d.PickTicketId, kh.KitNumber
                ),

                cellMatch AS (
                    SELECT
                        d.PickTicketId,
                        ci.GroupName AS CellGroup,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN cellItems ci ON d.ItemMasterId = ci.ItemMasterId
                    WHERE d.PickStatus = 0 -- NotPicked
                    GROUP BY d.PickTicketId, ci.GroupName
                ),

                zoneMatch AS (
                    SELECT
                        d.PickTicketId,
                        zi.ZoneName,
                        COUNT(*) AS LineCount
                    FROM rowDetails d
                        INNER JOIN zoneItems zi ON d.ItemMasterId = zi.ItemMasterId
                    WHERE d.PickStatus = 0 -- NotPicked
                    GROUP BY d.PickTicketId, zi.ZoneName
                ),

                rowSummary AS (
                    SELECT
                        PickTicketId,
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
                    GROUP BY PickTicketId
                ),

                bundleEligibility AS (
                    SELECT
                        h.PickTicketId,
                        STRING_AGG(m.BundleNumber, ',') AS BundleNumbers
                    FROM rowSummary h
                        INNER JOIN bundleMatch m ON h.PickTicketId = m.PickTicketId
                            AND h.LineCount = m.LineCount
                    GROUP BY h.PickTicketId
                ),

                cellEligibility AS (
                    SELECT
                        h.PickTicketId,
                        STRING_AGG(m.CellGroup, ',') AS CellGroups
                    FROM rowSummary h
                        INNER JOIN cellMatch m ON h.PickTicketId = m.PickTicketId
                            AND h.LineCount = m.LineCount
                    GROUP BY h.PickTicketId
                ),

                zoneEligibility AS (
                    SELECT
                        h.PickTicketId,
                        STRING_AGG(m.ZoneName, ',') AS ZoneNames
                    FROM rowSummary h
                        INNER JOIN zoneMatch m ON h.PickTicketId = m.PickTicketId
                            AND h.LineCount = m.LineCount
                    GROUP BY h.PickTicketId
                ),

                PickTicketLineSummary_batch AS (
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
                )

                SELECT
                    ROW_NUMBER() OVER (ORDER BY o.ShipByUtc ASC, o.PlacedUtc ASC) AS RowNumber,
                    pt.Id AS PickTicketId,
                    pt.PickTicketNumber,
                    o.OrderNumber,
                    o.Id AS OrderId,
                    pls.AllocatedZones,
                    pt.Sequence,
                    CASE pt.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS PickTicketStatus,
                    CAST(CASE WHEN pls.ItemCount = 1 and pp.PickMethod = 2 THEN 1 ELSE 0 END AS BIT) AS PackOneEligibility, -- PickMethod = Bulk
                    CAST(CASE WHEN pls.CellGroups IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS CellPickEligibility,
                    pls.CellGroups,
                    pls.ZoneNames AS FullOrderZones,
                    o.ShipByUtc AS ShipByDateTime,
                    o.PlacedUtc AS CreateDateTime,
                    COALESCE(pls.Lines, 0) AS TotalLines,
                    COALESCE(pls.Quantity, 0) AS TotalQuantity,
                    COALESCE(pls.ItemCube, 0) AS TotalCube,
                    COALESCE(pls.ItemWeight, 0) AS TotalWeight,
                    pt.Notes AS PickTicketNotes,
                    pt.CreatedDateTime,
                    pt.UpdatedDateTime,
                    pt.UpdatedBy,
                    o.Notes AS OrderNotes,
                    pls.BundleNumbers,
                    pls.ItemCategories,
                    pls.ItemNumbers,
                    pls.ItemDescriptions,
                    pls.PickLocations,
                    pls.PickSequence,
                    pls.PickSequenceMagnitude,
                    pt.CustomField1,
                    pt.CustomField2,
                    pt.CustomField3,
                    pt.CustomField4,
                    pt.CustomField5,
                    sa.Addressee AS ToAddressee,
                    sa.Phone AS ToPhone,
                    sd.ShipmentType,
                    sa.ValidationStatus AS AddressValidationStatus,
                    sd.ShipMethod,
                    sd.ShippingService,
                    sd.BOLNumber,
                    sa.Street1 AS ToAddress,
                    sa.City AS ToCity,
                    sa.Country AS ToCountry,
                    sa.State AS ToState,
                    sa.PostalCode AS ToZip,
                    sd.ProNumber,
                    sd.ShippingCarrier,
                    cl.Id AS ClientId,
                    cl.ClientName AS Client,
                    ct.Id AS AssignedCartTypeId,
                    ct.Name AS AssignedCartType,
                    f.Id As FacilityId,
                    f.Name AS FacilityName,
                    pp.Name as PickingProcessName,
                    pp.PickMethod,
                    o.ExternalSystem,
                    o.SalesChannel,
                    o.Brand
                FROM dbo.PickTickets pt
                    INNER JOIN dbo.Orders o ON pt.OrderId = o.Id
                    LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
                    LEFT JOIN PickTicketLineSummary_batch pls ON pls.PickTicketId = pt.Id
                    LEFT JOIN dbo.ShipmentDetails sd ON sd.Id = o.ShipmentDetailsId
                    LEFT JOIN dbo.ShippingAddresses sa ON sa.Id = sd.ToAddressId
                    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
                    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                    LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                    LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                WHERE o.Type = 0                    -- SalesOrder
                    AND o.Status IN (0)             -- Pending
                    AND pt.Status IN (0)            -- Pending
                    AND (op.PickMethod IN (0, 2) OR o.OrderProcessId IS NULL) -- None / Bulk
                    AND pt.BatchId IS NULL
                GO
                ");

            // Gives one row per batch and cart type by applying the summary function to each
            // batch. OUTER APPLY keeps batches whose function result is empty, and COALESCE turns
            // their missing Active and counts into 0, while device, zone and item lists stay NULL.
            // A batch whose zones collapse to the single label Unknown shows 'All Unknown'. Cart
            // comes from the cart assigned to the batch, while AssignedCartType comes from the
            // cart type of its tickets' rows. This view must be created after the function because
            // it calls dbo.fn_PickTicketBatchDetailsSummary.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[PickTicketBatchView]
                GO
                CREATE VIEW [dbo].[PickTicketBatchView]
                AS
                SELECT
                    b.Id AS BatchId,
                    b.[Name],
                    CASE b.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS [Status],
                    b.CreatedDateTime,
                    COALESCE(s.Active, 0) AS Active,
                    s.DeviceName AS Device,
                    b.Sequence,
                    COALESCE(s.PickTicketCount, 0) AS TotalPickTickets,
                    COALESCE(s.PickTicketLineCount, 0) AS TotalLines,
                    c.Label AS Cart,
                    s.CartType AS AssignedCartType,
                    CASE WHEN s.Zones = 'Unknown' THEN 'All Unknown' ELSE s.Zones END AS AllocationZones,
                    b.Notes,
                    s.FacilityIds,
                    s.FacilityNames,
                    s.PickingProcessIds,
                    s.PickMethods,
                    s.ItemNumbers,
                    s.ItemDescriptions,
                    s.ItemCategories,
                    s.PackOneBatch
                FROM dbo.PickTicketBatches b
                    OUTER APPLY dbo.fn_PickTicketBatchDetailsSummary(b.Id) s
                    LEFT JOIN dbo.Carts c ON b.CartId = c.Id
                GO
                ");

            // Gives one row per order of Type 0, with line count and total line quantity
            // pre-aggregated per order in lineDetails. That aggregation comes before the join so
            // the shipment, address, client and order-process joins cannot multiply the counts.
            // Because lineDetails is LEFT JOINed without COALESCE, an order with no lines shows
            // NULL for LineCount and TotalLineQuantity rather than 0. A Status outside 0 to 3
            // yields a NULL OrderStatus.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[SalesOrderView]
                GO
                CREATE VIEW [dbo].[SalesOrderView]
                AS
                WITH lineDetails AS(
                    SELECT ol.OrderId, COUNT(*) LineCount, SUM(ol.Quantity) as TotalLineQuantity
                    FROM dbo.OrderLines ol
                    GROUP BY ol.OrderId
                )

                SELECT
                    o.Id AS OrderId,
                    o.OrderNumber,
                    o.Sequence,
                    CASE o.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS OrderStatus,
                    o.ShipByUtc,
                    o.PlacedUtc,
                    o.CompletedUtc,
                    o.CreatedDateTime,
                    o.UpdatedBy,
                    o.UpdatedDateTime,
                    o.Notes,
                    o.Barcode,
                    o.ClientOrderNumber,
                    o.CustomField1,
                    o.CustomField2,
                    o.CustomField3,
                    o.CustomField4,
                    o.CustomField5,
                    op.Name AS OrderProcessName,
                    op.Id AS OrderProcessId,
                    sa.Addressee AS ToName,
                    sa.Phone AS ToPhone,
                    sa.Street1 AS ToAddress,
                    sa.City AS ToCity,
                    sa.State AS ToState,
                    sa.PostalCode AS ToZip,
                    sa.Country AS ToCountry,
                    sa.ValidationStatus,
                    sa.ValidationMessage,
                    sd.ShipmentType,
                    sd.ShipMethod,
                    sd.ShippingService,
                    sd.ShippingCarrier,
                    sd.BOLNumber,
                    sd.ProNumber,
                    cl.ClientName AS Client,
                    ld.LineCount,
                    ld.TotalLineQuantity,
                    o.SalesChannel,
                    o.ExternalSystem,
                    o.Brand
                FROM dbo.Orders o
                    LEFT JOIN LineDetails ld ON o.Id = ld.OrderId
                    LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
                    LEFT JOIN dbo.ShipmentDetails sd ON o.ShipmentDetailsId = sd.Id
                    LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                WHERE o.Type = 0 -- SalesOrder
                GO
                ");

            // Gives one row per pick ticket in any status or batch. Devices and carts are
            // deduplicated per ticket by partitioning on their ids, so a line with no device or
            // cart adds a NULL name that STRING_AGG skips. Allocated zones are aggregated in their
            // own CTE and then joined back. Adding them to the GROUP BY does not split groups
            // because there is one value per ticket. PickActive is 1 when any line is active.
            // Lines and Quantity fall back to 0 for tickets with no lines, because rowSummary is
            // LEFT JOINed.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[PickTicketSummaryView]
                GO
                CREATE VIEW [dbo].[PickTicketSummaryView]
                AS
                WITH rowDetails AS (
                    SELECT
                        ptl.PickTicketId,
                        ptl.TargetItemMasterId,
                        d.Name AS DeviceName,
                        ROW_NUMBER() OVER (
                            PARTITION BY ptl.PickTicketId, ptl.DeviceId
                            ORDER BY d.Name
                        ) AS seq_Device,
                        c.Label AS CartName,
                        ROW_NUMBER() OVER (
                            PARTITION BY ptl.PickTicketId, ptl.CurrentCartId
                            ORDER BY c.Label
                        ) AS seq_Cart,
                        m.Category AS ItemCategory,
                        ROW_NUMBER() OVER (
                            PARTITION BY ptl.PickTicketId, m.Category
                            ORDER BY m.Category
                        ) AS seq_ItemCategories,
                        m.ItemNumber,
                        m.ItemDescription,
                        ROW_NUMBER() OVER (
                            PARTITION BY ptl.PickTicketId, ptl.TargetItemMasterId
                            ORDER BY m.ItemNumber
                        ) AS seq_Items,
                        CASE
                            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
                                CASE
                                    WHEN l.Name = 'UNKNOWN' THEN 'Unknown'
                                    WHEN l.Name IS NULL THEN 'Not Allocated'
                                    WHEN z.Name IS NULL THEN 'No Zone'
                                    ELSE z.Name
                                END
                            ELSE NULL
                        END AS ZoneName,
                        CASE
                            WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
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
                                ptl.PickTicketId,
                                CASE
                                    WHEN ptl.PickStatus NOT IN (2, 3, 4) THEN -- PickedWithShortPicks, Picked, Skipped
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
                        CAST(ptl.PickActive AS INT) AS pickActive,
                        ptl.Quantity
                    FROM dbo.PickTicketLines ptl
                        LEFT JOIN dbo.ItemMasters m ON ptl.TargetItemMasterId = m.Id
                        LEFT JOIN dbo.Devices d ON ptl.DeviceId = d.Id
                        LEFT JOIN dbo.Carts c ON ptl.CurrentCartId = c.Id
                        LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
                        LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                ),

                allocatedZone AS (
                    SELECT
                        PickTicketId,
                        STRING_AGG(CASE WHEN seq_Zones = 1 THEN ZoneName END, ', ')
                            WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones
                    FROM rowDetails
                    GROUP BY PickTicketId
                ),

                rowSummary AS (
                    SELECT
                        rd.PickTicketId,
                        STRING_AGG(CASE WHEN seq_Device = 1 THEN DeviceName END, ', ') AS DeviceNames,
                        STRING_AGG(CASE WHEN seq_Cart = 1 THEN CartName END, ', ') AS CartNames,
                        STRING_AGG(CASE WHEN seq_Items = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                        CASE WHEN az.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE az.AllocatedZones END AS AllocatedZones,
                        CASE WHEN SUM(pickActive) >= 1 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS pickActive,
                        SUM(Quantity) AS Quantity,
                        COUNT(*) AS Lines,
                        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CONVERT(VARCHAR(MAX), ItemCategory) END, ', ') AS ItemCategories,
                        CASE WHEN COUNT(DISTINCT TargetItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions
                    FROM rowDetails rd
                        JOIN allocatedZone az ON rd.PickTicketId = az.PickTicketId
                    GROUP BY rd.PickTicketId, az.AllocatedZones
                )

                SELECT
                    pt.Id,
                    o.Id AS OrderId,
                    o.OrderNumber,
                    pt.PickTicketNumber,
                    rs.AllocatedZones AS Allocated,
                    pt.Sequence,
                    CASE pt.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS PickTicketStatus,
                    rs.DeviceNames,
                    rs.CartNames,
                    CAST(COALESCE(rs.PickActive, 0) AS BIT) AS PickActive,
                    COALESCE(rs.Lines, 0) AS Lines,
                    COALESCE(rs.Quantity, 0) AS Quantity,
                    pt.Notes,
                    rs.ItemCategories,
                    rs.ItemNumbers AS Item,
                    rs.ItemDescriptions AS ItemDescription,
                    pt.CreatedDateTime,
                    pt.InProgressUtc,
                    pt.CompletedUtc,
                    pt.UpdatedBy,
                    pt.UpdatedDateTime,
                    o.Barcode,
                    pt.CustomField1,
                    pt.CustomField2,
                    pt.CustomField3,
                    pt.CustomField4,
                    pt.CustomField5,
                    ptb.Name AS BatchName,
                    pt.BatchId,
                    ct.Name AS CartType,
                    cc.CompartmentName,
                    cl.Id AS ClientId,
                    cl.ClientName AS Client,
                    f.Id AS FacilityId,
                    f.Name AS FacilityName,
                    pp.Name as PickingProcessName,
                    pp.PickMethod,
                    pt.ShortageResidue
                FROM dbo.PickTickets pt
                    JOIN dbo.Orders o ON pt.OrderId = o.Id
                    LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                    LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                    LEFT JOIN rowSummary rs ON rs.PickTicketId = pt.Id
                    LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
                    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
                    LEFT JOIN dbo.CartCompartments cc ON cc.Id = pt.CartCompartmentId
                    LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                GO
                ");

            // Gives one row per order fulfillment for each matching shipping label. Labels are
            // joined by ShipmentDetailsId, so each label of a shipment yields its own row with its
            // TrackingNumber and status. The pickTickets CTE walks fulfillment lines to pick
            // ticket lines to tickets. COUNT(DISTINCT) ignores NULL, so a fulfillment with no
            // linked ticket counts 0. batchNames first reduces to distinct fulfillment–batch pairs
            // so each batch is named once, and its inner join drops unbatched tickets.
            // PrintJobCount and PackageCount are correlated counts, so they show 0 rather than
            // NULL when none exist.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[OrderFulfillmentSummaryView]
                GO
                CREATE VIEW [dbo].[OrderFulfillmentSummaryView]
                AS
                WITH rowDetails AS (
                    SELECT
                        ofl.OrderFulfillmentId,
                        ofl.ItemMasterId,
                        d.Name AS DeviceName,
                        ROW_NUMBER() OVER (
                            PARTITION BY ofl.OrderFulfillmentId, ofl.DeviceId
                            ORDER BY d.Name
                        ) AS seq_Device,
                        ofl.PackedBy,
                        ROW_NUMBER() OVER (
                            PARTITION BY ofl.OrderFulfillmentId, ofl.PackedBy
                            ORDER BY ofl.PackedBy
                        ) AS seq_PackBy,
                        m.ItemNumber,
                        m.ItemDescription,
                        c.Label AS CartName,
                        ROW_NUMBER() OVER (
                            PARTITION BY ofl.OrderFulfillmentId, ofl.ItemMasterId
                            ORDER BY m.ItemNumber
                        ) AS seq_Items,
                        ofl.Quantity,
                        ROW_NUMBER() OVER (
                            PARTITION BY ofl.OrderFulfillmentId, ofl.CurrentCartId
                            ORDER BY c.Label
                        ) AS seq_Carts,
                        m.Category,
                        ROW_NUMBER() OVER (
                            PARTITION BY ofl.OrderFulfillmentId, m.category
                            ORDER BY m.Category
                        ) AS seq_ItemCategories
                    FROM dbo.OrderFulfillmentLines ofl
                        LEFT JOIN dbo.ItemMasters m ON ofl.ItemMasterId = m.Id
                        LEFT JOIN dbo.Devices d ON ofl.DeviceId = d.Id
                        LEFT JOIN dbo.Carts c ON ofl.CurrentCartId = c.Id
                ),

                rowSummary AS (
                    SELECT
                        rd.OrderFulfillmentId,
                        STRING_AGG(CASE WHEN seq_Device = 1 THEN DeviceName END, ', ') AS DeviceNames,
                        STRING_AGG(CASE WHEN seq_PackBy = 1 THEN PackedBy END, ', ') AS PackedByNames,
                        STRING_AGG(CASE WHEN seq_Carts = 1 THEN CartName END, ', ') AS CartNames,
                        STRING_AGG(CASE WHEN seq_Items = 1 THEN CONVERT(VARCHAR(MAX), ItemNumber) END, ', ') AS ItemNumbers,
                        STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CONVERT(VARCHAR(MAX), Category) END, ', ') AS ItemCategories,
                        CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                        SUM(Quantity) AS Quantity,
                        COUNT(*) AS Lines
                    FROM rowDetails rd
                    GROUP BY rd.OrderFulfillmentId
                ),

                pickTickets AS (
                    SELECT ofs.Id AS OrderFulfillmentId, pt.Id AS PickTicketId, pt.BatchId
                    FROM dbo.OrderFulfillments ofs
                        LEFT JOIN dbo.OrderFulfillmentLines ofl ON ofl.OrderFulfillmentId = ofs.Id
                        LEFT JOIN dbo.PickTicketLines ptl ON ofl.PickTicketLineId = ptl.Id
                        LEFT JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
                ),

                pickTicketCounts AS (
                    SELECT
                        pt.OrderFulfillmentId,
                        COUNT(DISTINCT pt.PickTicketId) AS PickTicketCount
                    FROM pickTickets pt
                    GROUP BY pt.OrderFulfillmentId
                ),

                orderFulfillmentBatch AS (
                    SELECT DISTINCT pt.OrderFulfillmentId, b.Id AS BatchId -- of to ofl to ptl to pt to b
                    FROM pickTickets pt
                        LEFT JOIN dbo.PickTicketBatches b on pt.BatchId = b.Id
                ),

                batchNames AS (
                    SELECT
                        ofb.OrderFulfillmentId,
                        STRING_AGG(ptb.Name, ', ') AS BatchNames
                    FROM orderFulfillmentBatch ofb
                    JOIN dbo.PickTicketBatches ptb ON ofb.BatchId = ptb.Id
                    GROUP BY ofb.OrderFulfillmentId
                )

                SELECT
                    o.OrderNumber,
                    o.Id AS OrderId,
                    ofs.OrderFulfillmentNumber,
                    ofs.Id AS OrderFulfillmentId,
                    rs.Lines,
                    rs.Quantity,
                    rs.ItemNumbers,
                    rs.ItemDescriptions,
                    rs.ItemCategories,
                    CASE ofs.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS OrderFulfillmentStatus,
                    ofs.Sequence,
                    ofs.Notes,
                    ofs.CustomField1,
                    ofs.CustomField2,
                    ofs.CustomField3,
                    ofs.CustomField4,
                    ofs.CustomField5,
                    ofs.CreatedDateTime,
                    ofs.UpdatedBy,
                    ofs.UpdatedDateTime,
                    ofs.InProgressUtc,
                    ofs.CompletedUtc,
                    rs.DeviceNames,
                    rs.PackedByNames,
                    rs.CartNames,
                    sd.ShipmentType,
                    sd.ShipMethod,
                    sd.ShippingService,
                    sd.ShippingCarrier,
                    sd.BOLNumber,
                    sd.ProNumber,
                    sd.TotalShippingCost,
                    sd.ShipmentStatus, -- case status
                    sl.TrackingNumber,
                    sl.Status AS LabelStatus,
                    sa.Addressee AS ToName,
                    sa.Phone AS ToPhone,
                    sa.Street1 AS ToAddress,
                    sa.City AS ToCity,
                    sa.State AS ToState,
                    sa.PostalCode AS ToZip,
                    sa.Country AS ToCountry,
                    sd.ShippedUtc,
                    (SELECT COUNT(*)
                    FROM dbo.PrintJobs pj
                    WHERE pj.OrderFulfillmentId = ofs.Id) AS PrintJobCount,
                    (SELECT COUNT(*)
                    FROM dbo.ShippingPackages sp
                    WHERE sp.OrderFulfillmentId = ofs.id) AS PackageCount,
                    bn.BatchNames,
                    ptc.PickTicketCount
                FROM dbo.Orders o
                    JOIN dbo.OrderFulfillments ofs ON o.Id = ofs.OrderId
                    LEFT JOIN rowSummary rs ON ofs.Id = rs.OrderFulfillmentId
                    LEFT JOIN batchNames bn ON ofs.Id = bn.OrderFulfillmentId
                    LEFT JOIN pickTicketCounts ptc ON ofs.Id = ptc.OrderFulfillmentId
                    LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                    LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                    LEFT JOIN dbo.ShippingAddresses saf ON sd.FromAddressId = saf.Id
                    LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
                GO
                ");

            // Gives one row per order line, of any order type, with counts drawn through its pick
            // ticket lines. Assembly lines, fulfillment lines and picked quantity are each summed
            // per order line in a separate CTE before joining. This stops the three one-to-many
            // paths from multiplying one another. Those three columns are NULL when no row exists,
            // whereas PickTicketLineCount is a correlated COUNT and gives 0. HomeLocation is
            // reached through the item master's HomeLocationId, not through the line.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[OrderLineSummaryView]
                GO
                CREATE VIEW [dbo].[OrderLineSummaryView]
                AS
                WITH orderAssemblyLines AS(
                    SELECT ptl.OrderLineId, COUNT(*) AS OrderAssemblyLineCount
                    FROM dbo.PickTicketLines ptl
                        JOIN dbo.OrderAssemblyLines oal ON ptl.Id = oal.PickTicketLineId
                    GROUP BY ptl.OrderLineId
                ),

                orderFulfillmentLineCount AS(
                    SELECT ptl.OrderLineId, COUNT(*) AS OrderFulfillmentLineCount
                    FROM dbo.PickTicketLines ptl
                        JOIN dbo.OrderFulfillmentLines ofl ON ptl.Id = ofl.PickTicketLineId
                    GROUP BY ptl.OrderLineId
                ),

                pickedLineQuantity AS(
                    SELECT ptl.OrderLineId, SUM(p.Quantity) AS PickQuantity
                    FROM dbo.PickTicketLines ptl
                        JOIN dbo.Picks p ON ptl.Id = p.PickTicketLineId
                    GROUP BY ptl.OrderLineId
                )

                SELECT
                    o.OrderNumber,
                    o.Id AS OrderId,
                    CASE o.Status
                        WHEN 0 THEN 'Pending'
                        WHEN 1 THEN 'InProgress'
                        WHEN 2 THEN 'Complete'
                        WHEN 3 THEN 'OnHold'
                    END AS OrderStatus,
                    ol.Id AS OrderLineId,
                    ol.LineNumber,
                    ol.Quantity,
                    ol.PickStatus,
                    ol.Notes,
                    ol.PickingStartedDateTime,
                    ol.PickingCompletedDateTime,
                    ol.CreatedDateTime,
                    ol.UpdatedBy,
                    ol.UpdatedDateTime,
                    o.CustomField1,
                    o.CustomField2,
                    o.CustomField3,
                    o.CustomField4,
                    o.CustomField5,
                    im.ItemNumber,
                    im.ItemDescription,
                    c.ClientName,
                    l.Id AS LotId,
                    l.LotNumber,
                    s.Id AS SerialId,
                    s.SerialNumber,
                    loc.Name AS HomeLocation,
                    loc.Id AS LocationId,
                    k.Id AS BundleId,
                    k.KitNumber AS BundleNumber,
                    (SELECT COUNT(*)
                    FROM dbo.PickTicketLines ptl
                    WHERE ptl.OrderLineId = ol.Id) AS PickTicketLineCount,
                    oal.OrderAssemblyLineCount,
                    oflc.OrderFulfillmentLineCount,
                    plq.PickQuantity
                FROM dbo.OrderLines ol
                    JOIN dbo.Orders o ON ol.OrderId = o.Id
                    LEFT JOIN orderAssemblyLines oal ON ol.Id = oal.OrderLineId
                    LEFT JOIN orderFulfillmentLineCount oflc ON ol.Id = oflc.OrderLineId
                    LEFT JOIN pickedLineQuantity plq ON ol.Id = plq.OrderLineId
                    LEFT JOIN dbo.ItemMasters im ON ol.TargetItemMasterId = im.Id
                    LEFT JOIN dbo.Locations loc ON im.HomeLocationId = loc.id
                    LEFT JOIN dbo.Clients c ON o.ClientId = c.Id
                    LEFT JOIN dbo.Lots l ON ol.LotId = l.Id
                    LEFT JOIN dbo.Serials s ON ol.SerialId = s.Id
                    LEFT JOIN dbo.Kits k ON ol.BundleId = k.Id
                GO
                ");

            // Gives one row per pick ticket line. Columns named HomeLocation come from the line's
            // PickLocationId, and ZoneName is the raw zone name without placeholder labels.
            // AssignedFulfillments numbers rows per line and per fulfillment, so only one
            // fulfillment line's LineNumber is listed for each fulfillment. A line with no
            // fulfillment keeps one row with a NULL LineNumber, which leaves AssignedFulfillments
            // NULL. The two counts are correlated subqueries and give 0 when empty, while PickSum
            // is a SUM and gives NULL when the line has no picks.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[PickTicketLineView]
                GO
                CREATE VIEW [dbo].[PickTicketLineView]
                AS
                WITH assignedFulfillments AS (
                    SELECT ptl.Id AS PickTicketLineId,
                    ofl.LineNumber,
                    ROW_NUMBER() OVER (
                        PARTITION BY ptl.Id, ofl.OrderFulfillmentId
                        ORDER BY ofs.OrderFulfillmentNumber
                    ) AS seq_Fulfillment
                    FROM dbo.PickTicketLines ptl
                    LEFT JOIN dbo.OrderFulfillmentLines ofl ON ptl.Id = ofl.PickTicketLineId
                    LEFT JOIN dbo.OrderFulfillments ofs ON ofl.OrderFulfillmentId = ofs.Id
                ),

                fulfillmentsSummary AS (
                    SELECT af.PickTicketLineId,
                    STRING_AGG(CASE WHEN seq_Fulfillment = 1 THEN LineNumber END, ', ') AS AssignedFulfillments
                    FROM assignedFulfillments af
                    GROUP BY af.PickTicketLineId
                )

                SELECT
                    ptl.Id AS PickTicketLineId,
                    o.Id AS OrderId,
                    pt.PickTicketNumber,
                    ptl.LineNumber,
                    ptl.PickActive,
                    ptl.PickStatus,
                    ptl.PickedBy,
                    ptl.Notes,
                    ptl.HasOverflow,
                    ptl.PickingStartedUtc,
                    ptl.PickingCompletedUtc,
                    ptl.Quantity,
                    ptl.LastAllocationUtc,
                    l.Id AS HomeLocationId,
                    l.Name AS HomeLocation,
                    im.ItemNumber AS Item,
                    im.ItemDescription AS ItemDescription,
                    l.DisplayName,
                    l.PickSequence,
                    z.Name AS ZoneName,
                    ptb.Id As BatchId,
                    ptb.Name AS BatchName,
                    c.Id AS CartId,
                    c.Label AS CartLabel,
                    ct.Name AS CartType,
                    cc.CompartmentName,
                    k.Id AS BundleID,
                    k.KitDescription AS BundleDescription,
                    k.KitNumber AS BundleNumber,
                    (SELECT COUNT(*)
                     FROM dbo.OrderFulfillmentLines ofl
                     WHERE ofl.PickTicketLineId = ptl.Id) AS OrderFulfillmentLineCount,
                    (SELECT COUNT(*)
                     FROM dbo.OrderAssemblyLines oal
                     WHERE oal.PickTicketLineId = ptl.Id) AS OrderAssemblyLineCount,
                    (SELECT SUM(p.Quantity)
                     FROM dbo.Picks p
                     WHERE P.PickTicketLineId = ptl.Id) AS PickSum,
                    fs.AssignedFulfillments
                FROM dbo.PickTicketLines ptl
                    JOIN dbo.PickTickets pt ON ptl.PickTicketId = pt.Id
                    JOIN dbo.Orders o ON pt.OrderId = o.Id
                    LEFT JOIN dbo.ItemMasters im ON ptl.TargetItemMasterId = im.Id
                    LEFT JOIN dbo.Locations l ON ptl.PickLocationId = l.Id
                    LEFT JOIN dbo.Zones z ON l.ZoneId = z.Id
                    LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
                    LEFT JOIN fulfillmentsSummary fs ON ptl.Id = fs.PickTicketLineId
                    LEFT JOIN dbo.Carts c ON ptl.CurrentCartId = c.Id
                    LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
                    LEFT JOIN dbo.CartCompartments cc ON cc.Id = pt.CartCompartmentId
                    LEFT JOIN dbo.Serials s ON ptl.SerialId = s.Id
                    LEFT JOIN dbo.Lots ls ON ptl.LotId = ls.id
                    LEFT JOIN dbo.Kits k ON ptl.BundleId = k.Id
                GO
                ");

            // Gives one row per order fulfillment line with its order, item, device, cart, bundle,
            // lot and serial. PackStatus is mapped to five labels from NotPacked (0) to Skipped
            // (4), and any other value yields NULL. PackQuantity is summed per fulfillment line in
            // its own CTE before joining, so other joins cannot repeat it. It is NULL when the
            // line has no packs. Quantity is the expected quantity, so comparing it with
            // PackQuantity shows how much remains to pack. The home location comes from the item
            // master, not from the linked pick ticket line.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[OrderFulfillmentLineView]
                GO
                CREATE VIEW [dbo].[OrderFulfillmentLineView]
                AS
                WITH PackQuantity AS(
                    SELECT p.OrderFulfillmentLineId, SUM(p.Quantity) AS Quantity
                    FROM dbo.Packs p
                    GROUP BY p.OrderFulfillmentLineId
                )

                SELECT
                    o.OrderNumber,
                    ofl.Id AS OrderFulfillmentLineId,
                    ofs.OrderFulfillmentNumber,
                    ofs.Id AS OrderFulfillmentId,
                    o.Id AS OrderId,
                    ofl.LineNumber,
                    ofl.Quantity, -- expected qty
                    ofl.Notes,
                    CASE ofl.PackStatus
                        WHEN 0 THEN 'NotPacked'
                        WHEN 1 THEN 'PartiallyPacked'
                        WHEN 2 THEN 'PackedWithShortPacks'
                        WHEN 3 THEN 'Packed'
                        WHEN 4 THEN 'Skipped'
                    END AS FulfillmentLineStatus,
                    ofs.CustomField1 AS OrderFulfillmentCustomField1,
                    ofs.CustomField2 AS OrderFulfillmentCustomField2,
                    ofs.CustomField3 AS OrderFulfillmentCustomField3,
                    ofs.CustomField4 AS OrderFulfillmentCustomField4,
                    ofs.CustomField5 AS OrderFulfillmentCustomField5,
                    im.ItemNumber,
                    im.ItemDescription,
                    im.HomeLocationId,
                    l.Name AS HomeLocationName,
                    d.Name AS DeviceName,
                    ofl.UpdatedDateTime,
                    ofl.UpdatedBy,
                    ofl.CreatedDateTime,
                    ofl.PackingStartedUtc,
                    ofl.PackingCompletedUtc,
                    ofl.PackActive,
                    ofl.PackedBy,
                    ofl.HasOverflow,
                    ptl.Id AS PickTicketLineId,
                    ptl.LineNumber AS PickTicketLineNumber,
                    s.Id AS SerialId,
                    s.SerialNumber,
                    ls.Id AS LotId,
                    ls.LotNumber,
                    c.Id AS CurrentCartId,
                    c.Label AS CurrentCart,
                    k.Id AS BundleId,
                    k.KitDescription AS BundleDescription,
                    k.KitNumber AS BundleNumber,
                    pq.Quantity AS PackQuantity
                FROM dbo.OrderFulfillmentLines ofl
                    JOIN dbo.OrderFulfillments ofs ON ofl.OrderFulfillmentId = ofs.Id
                    JOIN dbo.Orders o ON ofs.OrderId = o.Id
                    LEFT JOIN dbo.ItemMasters im ON ofl.ItemMasterId = im.Id
                    LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.Id
                    LEFT JOIN dbo.Devices d ON ofl.DeviceId = d.Id
                    LEFT JOIN dbo.PickTicketLines ptl ON ofl.PickTicketLineId = ptl.Id
                    LEFT JOIN dbo.Kits k ON ofl.BundleId = k.Id
                    LEFT JOIN PackQuantity pq ON ofl.Id = pq.OrderFulfillmentLineId
                    LEFT JOIN dbo.Carts c ON ofl.CurrentCartId = c.Id
                    LEFT JOIN dbo.Lots ls ON ofl.LotId = ls.Id
                    LEFT JOIN dbo.Serials s ON ofl.SerialId = s.Id
                GO
                ");
        }
    }
}
