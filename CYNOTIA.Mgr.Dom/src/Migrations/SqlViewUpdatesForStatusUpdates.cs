/*
 * Rebuilds five SQL Server reporting views over pick tickets, order fulfillments, order lines,
 * pick ticket batches and sales orders. Up runs five raw SQL scripts in order, and each script
 * drops one view if it exists and creates it again. Most views first build per-line details in
 * common table expressions, then collapse them into one summary row per parent record. The summary
 * is left-joined back so that a parent with no lines still appears. PickTicketBatchesView reads
 * its summary from dbo.fn_PickTicketBatchDetailsSummary, so that function must already exist when
 * this migration runs.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260507221717_SqlViewUpdatesForStatusUpdates")]
    public partial class SqlViewUpdatesForStatusUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PickTicketsView gives one row per pick ticket that has an order, because Orders is
            // inner-joined. rowDetails numbers each line inside groups of the same device, cart,
            // category, item or zone, and only rows numbered 1 go into the lists, which removes
            // duplicates: lines on devices A, A, B get 1, 2, 1 and yield "A, B". STRING_AGG skips
            // NULLs. ZoneName is NULL for lines whose PickStatus is 2, 3 or 4, so those lines add
            // no zone. The sort keys 001, 002 and 003 put Not Allocated, then Unknown, then No
            // Zone ahead of real zone names. PickActive is cast to INT so SUM can count active
            // lines.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[PickTicketsView]
            GO

            CREATE VIEW [dbo].[PickTicketsView]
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
                    CAST(ptl.PickActive AS INT) AS PickActive,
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
                    STRING_AGG(CASE WHEN seq_Zones = 1 THEN CAST(ZoneName AS VARCHAR(MAX)) END, ', ')
                        WITHIN GROUP (ORDER BY ZoneNameSort) AS AllocatedZones
                FROM rowDetails
                GROUP BY PickTicketId
            ),

            rowSummary AS (
                SELECT
                    rd.PickTicketId,
                    STRING_AGG(CASE WHEN seq_Device = 1 THEN CAST(DeviceName AS VARCHAR(MAX)) END, ', ') AS DeviceNames,
                    STRING_AGG(CASE WHEN seq_Cart = 1 THEN CAST(CartName AS VARCHAR(MAX)) END, ', ') AS CartNames,
                    STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
                    STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
                    CASE WHEN az.AllocatedZones = 'UNKNOWN' THEN 'All Unknown' ELSE az.AllocatedZones END AS AllocatedZones,
                    CASE WHEN SUM(PickActive) >= 1 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS PickActive,
                    SUM(Quantity) AS Quantity,
                    COUNT(*) AS Lines,
                    CASE WHEN COUNT(DISTINCT TargetItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions
                FROM rowDetails rd
                    JOIN allocatedZone az ON rd.PickTicketId = az.PickTicketId
                GROUP BY rd.PickTicketId, az.AllocatedZones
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
                -- Identity
                pt.Id,
                pt.PickTicketNumber,
                pt.Sequence,
                o.Id AS OrderId,
                o.OrderNumber,
                CASE o.Type
                    WHEN 0 THEN 'SalesOrder'
                    WHEN 1 THEN 'TransferOrder'
                    WHEN 2 THEN 'WorkOrder'
                END AS OrderType,
                o.Barcode,

                -- Status
                pt.Status,
                CASE pt.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS PickTicketStatus,
                CAST(COALESCE(rs.PickActive, 0) AS BIT) AS PickActive,
                pt.ShortageResidue,

                -- Ownership
                cl.Id AS ClientId,
                cl.ClientName AS Client,
                f.Id AS FacilityId,
                f.Name AS FacilityName,

                -- Picking Process
                pp.Name AS PickingProcessName,
                pp.PickMethod,

                -- Batch & Cart
                pt.BatchId,
                ptb.Name AS BatchName,
                ct.Name AS CartType,
                cc.CompartmentName,

                -- Line Summary
                COALESCE(rs.Lines, 0) AS Lines,
                COALESCE(rs.Quantity, 0) AS Quantity,
                rs.ItemNumbers,
                rs.ItemDescriptions,
                rs.ItemCategories,
                rs.AllocatedZones,
                rs.DeviceNames,
                rs.CartNames,

                -- Tags
                pttg.Tags,

                -- Notes
                pt.Notes,

                -- Audit
                pt.CreatedDateTime,
                pt.InProgressUtc,
                pt.CompletedUtc,
                pt.UpdatedDateTime,
                pt.UpdatedBy,

                -- Custom Fields
                pt.CustomField1,
                pt.CustomField2,
                pt.CustomField3,
                pt.CustomField4,
                pt.CustomField5

            FROM dbo.PickTickets pt
                JOIN dbo.Orders o ON pt.OrderId = o.Id
                LEFT JOIN dbo.PickingProcesses pp ON pt.PickingProcessId = pp.Id
                LEFT JOIN dbo.Facilities f ON pt.FacilityId = f.Id
                LEFT JOIN rowSummary rs ON rs.PickTicketId = pt.Id
                LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
                LEFT JOIN dbo.CartTypes ct ON ct.Id = pt.CartTypeId
                LEFT JOIN dbo.CartCompartments cc ON cc.Id = pt.CartCompartmentId
                LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                LEFT JOIN pickTicketTags pttg ON pt.Id = pttg.PickTicketId
            GO");

            // OrderFulfillmentsView gives one row per fulfillment that has an order. Device,
            // packer, cart, item and category lists are deduplicated with the same row-number-1
            // method as the pick ticket view. pickTickets walks from each fulfillment through its
            // lines to their pick tickets, so it repeats a ticket once per line. The counts and
            // number lists therefore use DISTINCT: two lines on ticket T1 and one on T2 give a
            // PickTicketCount of 2 and "T1, T2". A fulfillment with no linked ticket yields NULL
            // ids, which COUNT DISTINCT ignores, so its count is 0. batchNames inner-joins the
            // batches, which drops tickets that have no batch.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]
            GO

            CREATE VIEW [dbo].[OrderFulfillmentsView]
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
                        PARTITION BY ofl.OrderFulfillmentId, m.Category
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
                    STRING_AGG(CASE WHEN seq_Device = 1 THEN CAST(DeviceName AS VARCHAR(MAX)) END, ', ') AS DeviceNames,
                    STRING_AGG(CASE WHEN seq_PackBy = 1 THEN CAST(PackedBy AS VARCHAR(MAX)) END, ', ') AS PackedByNames,
                    STRING_AGG(CASE WHEN seq_Carts = 1 THEN CAST(CartName AS VARCHAR(MAX)) END, ', ') AS CartNames,
                    STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
                    STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(Category AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
                    CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                    SUM(Quantity) AS Quantity,
                    COUNT(*) AS Lines
                FROM rowDetails rd
                GROUP BY rd.OrderFulfillmentId
            ),

            pickTickets AS (
                SELECT ofs.Id AS OrderFulfillmentId, pt.Id AS PickTicketId, pt.PickTicketNumber, pt.BatchId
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

            pickTicketNumbers AS (
                SELECT
                    pt.OrderFulfillmentId,
                    STRING_AGG(CAST(pt.PickTicketNumber AS VARCHAR(MAX)), ', ')
                        WITHIN GROUP (ORDER BY pt.PickTicketNumber) AS PickTicketNumbers
                FROM (
                    SELECT DISTINCT OrderFulfillmentId, PickTicketNumber
                    FROM pickTickets
                    WHERE PickTicketNumber IS NOT NULL
                ) pt
                GROUP BY pt.OrderFulfillmentId
            ),

            orderFulfillmentBatch AS (
                SELECT DISTINCT pt.OrderFulfillmentId, b.Id AS BatchId
                FROM pickTickets pt
                    LEFT JOIN dbo.PickTicketBatches b ON pt.BatchId = b.Id
            ),

            batchNames AS (
                SELECT
                    ofb.OrderFulfillmentId,
                    STRING_AGG(CAST(ptb.Name AS VARCHAR(MAX)), ', ') AS BatchNames
                FROM orderFulfillmentBatch ofb
                    JOIN dbo.PickTicketBatches ptb ON ofb.BatchId = ptb.Id
                GROUP BY ofb.OrderFulfillmentId
            ),

            printJobCounts AS (
                SELECT pj.OrderFulfillmentId, COUNT(*) AS PrintJobCount
                FROM dbo.PrintJobs pj
                GROUP BY pj.OrderFulfillmentId
            ),

            packageCounts AS (
                SELECT sp.OrderFulfillmentId, COUNT(*) AS PackageCount
                FROM dbo.ShippingPackages sp
                GROUP BY sp.OrderFulfillmentId
            ),

            orderFulfillmentTags AS (
                SELECT
                    oft.OrderFulfillmentId,
                    STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
                FROM dbo.OrderFulfillmentTags oft
                    INNER JOIN dbo.Tags t ON t.Id = oft.TagId
                GROUP BY oft.OrderFulfillmentId
            )

            SELECT
                -- Identity
                ofs.Id AS OrderFulfillmentId,
                ofs.OrderFulfillmentNumber,
                ofs.Sequence,
                o.Id AS OrderId,
                o.OrderNumber,

                -- Status
                ofs.Status,
                CASE ofs.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS OrderFulfillmentStatus,

                -- Line Summary
                COALESCE(rs.Lines, 0) AS Lines,
                COALESCE(rs.Quantity, 0) AS Quantity,
                rs.ItemNumbers,
                rs.ItemDescriptions,
                rs.ItemCategories,

                -- Picking & Packing
                rs.DeviceNames,
                rs.PackedByNames,
                rs.CartNames,
                ptn.PickTicketNumbers,
                COALESCE(ptc.PickTicketCount, 0) AS PickTicketCount,
                bn.BatchNames,
                COALESCE(pjc.PrintJobCount, 0) AS PrintJobCount,
                COALESCE(pkc.PackageCount, 0) AS PackageCount,

                -- Shipping
                sd.ShipmentType,
                sd.ShipMethod,
                sd.ShippingService,
                sd.ShippingCarrier,
                sd.ShipmentStatus,
                sd.BOLNumber,
                sd.ProNumber,
                sd.TotalShippingCost,
                sd.ShippedUtc,
                sl.TrackingNumber,
                sl.Status AS LabelStatus,

                -- Ship-To Address
                sa.Addressee AS ToName,
                sa.Phone AS ToPhone,
                sa.Street1 AS ToAddress,
                sa.City AS ToCity,
                sa.State AS ToState,
                sa.PostalCode AS ToZip,
                sa.Country AS ToCountry,

                -- Tags
                oftg.Tags,

                -- Notes
                ofs.Notes,

                -- Audit
                ofs.CreatedDateTime,
                ofs.UpdatedDateTime,
                ofs.UpdatedBy,
                ofs.InProgressUtc,
                ofs.CompletedUtc,

                -- Custom Fields
                ofs.CustomField1,
                ofs.CustomField2,
                ofs.CustomField3,
                ofs.CustomField4,
                ofs.CustomField5

            FROM dbo.Orders o
                JOIN dbo.OrderFulfillments ofs ON o.Id = ofs.OrderId
                LEFT JOIN rowSummary rs ON ofs.Id = rs.OrderFulfillmentId
                LEFT JOIN batchNames bn ON ofs.Id = bn.OrderFulfillmentId
                LEFT JOIN pickTicketCounts ptc ON ofs.Id = ptc.OrderFulfillmentId
                LEFT JOIN pickTicketNumbers ptn ON ofs.Id = ptn.OrderFulfillmentId
                LEFT JOIN printJobCounts pjc ON pjc.OrderFulfillmentId = ofs.Id
                LEFT JOIN packageCounts pkc ON pkc.OrderFulfillmentId = ofs.Id
                LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId
            GO");

            // OrderLinesView gives one row per order line that has an order. Assembly,
            // fulfillment, pick and pick ticket line figures are each grouped by OrderLineId in
            // their own CTE before joining. Joining the raw tables together would multiply the
            // rows and inflate every count. For example, an order line with two pick ticket lines
            // whose picks hold 3 and 2 units shows PickTicketLineCount 2 and PickQuantity 5.
            // COALESCE turns a missing CTE row into 0 for lines that have no related records.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[OrderLinesView]
            GO

            CREATE VIEW [dbo].[OrderLinesView]
            AS
            WITH orderAssemblyLines AS (
                SELECT ptl.OrderLineId, COUNT(*) AS OrderAssemblyLineCount
                FROM dbo.PickTicketLines ptl
                    JOIN dbo.OrderAssemblyLines oal ON ptl.Id = oal.PickTicketLineId
                GROUP BY ptl.OrderLineId
            ),

            orderFulfillmentLineCount AS (
                SELECT ptl.OrderLineId, COUNT(*) AS OrderFulfillmentLineCount
                FROM dbo.PickTicketLines ptl
                    JOIN dbo.OrderFulfillmentLines ofl ON ptl.Id = ofl.PickTicketLineId
                GROUP BY ptl.OrderLineId
            ),

            pickedLineQuantity AS (
                SELECT ptl.OrderLineId, SUM(p.Quantity) AS PickQuantity
                FROM dbo.PickTicketLines ptl
                    JOIN dbo.Picks p ON ptl.Id = p.PickTicketLineId
                GROUP BY ptl.OrderLineId
            ),

            pickTicketLineCount AS (
                SELECT ptl.OrderLineId, COUNT(*) AS PickTicketLineCount
                FROM dbo.PickTicketLines ptl
                GROUP BY ptl.OrderLineId
            )

            SELECT
                -- Identity
                ol.Id AS OrderLineId,
                ol.LineNumber,
                o.Id AS OrderId,
                o.OrderNumber,
                o.Status AS OrderStatusCode,
                CASE o.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS OrderStatus,
                c.ClientName,

                -- Item
                im.ItemNumber,
                im.ItemDescription,
                loc.Id AS HomeLocationId,
                loc.Name AS HomeLocation,

                -- Status & Quantities
                ol.PickStatus,
                ol.Quantity,
                COALESCE(plq.PickQuantity, 0) AS PickQuantity,

                -- Lot, Serial & Bundle
                l.Id AS LotId,
                l.LotNumber,
                s.Id AS SerialId,
                s.SerialNumber,
                k.Id AS BundleId,
                k.KitNumber AS BundleNumber,

                -- Related Line Counts
                COALESCE(ptlc.PickTicketLineCount, 0) AS PickTicketLineCount,
                COALESCE(oal.OrderAssemblyLineCount, 0) AS OrderAssemblyLineCount,
                COALESCE(oflc.OrderFulfillmentLineCount, 0) AS OrderFulfillmentLineCount,

                -- Notes
                ol.Notes,

                -- Audit
                ol.CreatedDateTime,
                ol.UpdatedDateTime,
                ol.UpdatedBy,
                ol.PickingStartedDateTime,
                ol.PickingCompletedDateTime,

                -- Order Custom Fields
                o.CustomField1,
                o.CustomField2,
                o.CustomField3,
                o.CustomField4,
                o.CustomField5

            FROM dbo.OrderLines ol
                JOIN dbo.Orders o ON ol.OrderId = o.Id
                LEFT JOIN dbo.ItemMasters im ON ol.TargetItemMasterId = im.Id
                LEFT JOIN dbo.Locations loc ON im.HomeLocationId = loc.Id
                LEFT JOIN dbo.Clients c ON o.ClientId = c.Id
                LEFT JOIN dbo.Lots l ON ol.LotId = l.Id
                LEFT JOIN dbo.Serials s ON ol.SerialId = s.Id
                LEFT JOIN dbo.Kits k ON ol.BundleId = k.Id
                LEFT JOIN orderAssemblyLines oal ON ol.Id = oal.OrderLineId
                LEFT JOIN orderFulfillmentLineCount oflc ON ol.Id = oflc.OrderLineId
                LEFT JOIN pickedLineQuantity plq ON ol.Id = plq.OrderLineId
                LEFT JOIN pickTicketLineCount ptlc ON ol.Id = ptlc.OrderLineId
            GO
            ");

            // PickTicketBatchesView gives each batch its summary from
            // dbo.fn_PickTicketBatchDetailsSummary, applied once for each batch id. OUTER APPLY
            // keeps a batch even when the function returns no row, and the summary columns are
            // then NULL. Active, TotalPickTickets and TotalLines are set to 0 in that case. A zone
            // summary that is exactly 'Unknown' is shown as 'All Unknown'. The Carts join is a
            // LEFT JOIN, so a batch without a cart keeps its row.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[PickTicketBatchesView]
            GO

            CREATE VIEW [dbo].[PickTicketBatchesView]
            AS
            SELECT
                -- Identity
                b.Id AS BatchId,
                b.[Name],
                b.Sequence,

                -- Status
                b.Status,
                CASE b.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS BatchStatus,
                COALESCE(s.Active, 0) AS Active,

                -- Ownership
                s.FacilityIds,
                s.FacilityNames,

                -- Picking
                s.PickingProcessIds,
                s.PickMethods,
                s.DeviceName AS Device,
                c.Label AS Cart,
                s.CartType AS AssignedCartType,
                s.PackOneBatch,

                -- Counts
                COALESCE(s.PickTicketCount, 0) AS TotalPickTickets,
                COALESCE(s.PickTicketLineCount, 0) AS TotalLines,

                -- Line Summary
                s.ItemNumbers,
                s.ItemDescriptions,
                s.ItemCategories,
                CASE WHEN s.Zones = 'Unknown' THEN 'All Unknown' ELSE s.Zones END AS AllocationZones,

                -- Notes
                b.Notes,

                -- Audit
                b.CreatedDateTime

            FROM dbo.PickTicketBatches b
                OUTER APPLY dbo.fn_PickTicketBatchDetailsSummary(b.Id) s
                LEFT JOIN dbo.Carts c ON b.CartId = c.Id
            GO");

            // SalesOrdersView lists only orders whose Type is 0, as the WHERE clause at the end
            // shows. Each line's cube and weight are its quantity times the item's unit value, and
            // a missing value counts as 0: 4 units at 0.5 cube add 2.0. lineSummary adds these
            // values up per order, so an order with no lines gets 0 for all totals through
            // COALESCE. ItemCount counts distinct items, while TotalLines counts every line.
            // ItemDescriptions shows '(Multiple)' when more than one item appears, and otherwise
            // the description of the single item. Tags are sorted and joined with commas and no
            // spaces.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[SalesOrdersView]
            GO

            CREATE VIEW [dbo].[SalesOrdersView]
            AS
            WITH rowDetails AS (
                SELECT
                    ol.OrderId,
                    ol.TargetItemMasterId AS ItemMasterId,
                    m.ItemNumber,
                    m.ItemDescription,
                    m.Category AS ItemCategory,
                    ROW_NUMBER() OVER (
                        PARTITION BY ol.OrderId, ol.TargetItemMasterId
                        ORDER BY m.ItemNumber
                    ) AS seq_Items,
                    ROW_NUMBER() OVER (
                        PARTITION BY ol.OrderId, m.Category
                        ORDER BY m.Category
                    ) AS seq_ItemCategories,
                    ol.Quantity,
                    ol.Quantity * COALESCE(m.ItemCube, 0) AS ItemCube,
                    ol.Quantity * COALESCE(m.ItemWeight, 0) AS ItemWeight
                FROM dbo.OrderLines ol
                    LEFT JOIN dbo.ItemMasters m ON ol.TargetItemMasterId = m.Id
            ),

            lineSummary AS (
                SELECT
                    OrderId,
                    COUNT(*) AS TotalLines,
                    COUNT(DISTINCT ItemMasterId) AS ItemCount,
                    SUM(Quantity) AS TotalQuantity,
                    SUM(ItemCube) AS TotalCube,
                    SUM(ItemWeight) AS TotalWeight,
                    STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
                    CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                    STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(ItemCategory AS VARCHAR(MAX)) END, ', ') AS ItemCategories
                FROM rowDetails
                GROUP BY OrderId
            ),

            orderTags AS (
                SELECT
                    ot.OrderId,
                    STRING_AGG(CAST(t.Value AS VARCHAR(MAX)), ',') WITHIN GROUP (ORDER BY t.Value) AS Tags
                FROM dbo.OrderTags ot
                    INNER JOIN dbo.Tags t ON t.Id = ot.TagId
                GROUP BY ot.OrderId
            )

            SELECT
                -- Identity
                o.Id AS OrderId,
                o.OrderNumber,
                o.Sequence,
                o.Barcode,
                o.ClientOrderNumber,

                -- Status
                o.Status,
                CASE o.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS OrderStatus,

                -- Ownership
                cl.ClientName AS Client,
                o.ExternalSystem,
                o.SalesChannel,
                o.Brand,

                -- Order Process
                op.Id AS OrderProcessId,
                op.Name AS OrderProcessName,

                -- Line Summary
                COALESCE(ls.TotalLines, 0) AS TotalLines,
                COALESCE(ls.ItemCount, 0) AS ItemCount,
                COALESCE(ls.TotalQuantity, 0) AS TotalQuantity,
                COALESCE(ls.TotalCube, 0) AS TotalCube,
                COALESCE(ls.TotalWeight, 0) AS TotalWeight,
                ls.ItemNumbers,
                ls.ItemDescriptions,
                ls.ItemCategories,

                -- Shipping
                sd.ShipmentType,
                sd.ShipMethod,
                sd.ShippingService,
                sd.ShippingCarrier,
                sd.BOLNumber,
                sd.ProNumber,

                -- Ship-To Address
                sa.Addressee AS ToName,
                sa.Phone AS ToPhone,
                sa.Street1 AS ToAddress,
                sa.City AS ToCity,
                sa.State AS ToState,
                sa.PostalCode AS ToZip,
                sa.Country AS ToCountry,
                sa.ValidationStatus,
                sa.ValidationMessage,

                -- Tags
                otg.Tags,

                -- Notes
                o.Notes,

                -- Audit
                o.PlacedUtc,
                o.ShipByUtc,
                o.CompletedUtc,
                o.CreatedDateTime,
                o.UpdatedDateTime,
                o.UpdatedBy,

                -- Custom Fields
                o.CustomField1,
                o.CustomField2,
                o.CustomField3,
                o.CustomField4,
                o.CustomField5

            FROM dbo.Orders o
                LEFT JOIN lineSummary ls ON o.Id = ls.OrderId
                LEFT JOIN dbo.OrderProcesses op ON o.OrderProcessId = op.Id
                LEFT JOIN dbo.ShipmentDetails sd ON o.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.Clients cl ON cl.Id = o.ClientId
                LEFT JOIN orderTags otg ON o.Id = otg.OrderId
            WHERE o.Type = 0                    -- SalesOrder
            GO");
        }
    }
}
