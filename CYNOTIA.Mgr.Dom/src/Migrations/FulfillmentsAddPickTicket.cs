/*
 * Redefines the SQL Server view OrderFulfillmentsView, which flattens each order fulfillment into
 * a reporting row. The row combines its order, a summary of its lines, picking and packing data,
 * shipment, ship-to address, label, tags, audit fields and custom fields. Up replaces the view
 * with one that adds a PickTicketNumbers column, and Down puts back the definition without it.
 * Both methods only send raw SQL through MigrationBuilder.Sql and change no tables or entity
 * mappings. The Migration attribute's identifier sets where this runs among the other migrations
 * of ManagerContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260423181834_FulfillmentsAddPickTicket")]
    public partial class FulfillmentsAddPickTicket : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CREATE VIEW must be the first statement in its batch, so GO splits the script into a
            // drop batch and a create batch, which the SQL Server migrations generator runs
            // separately. In rowDetails, each ROW_NUMBER marks one row per fulfillment-and-key
            // pair. rowSummary passes only rows where the mark is 1 to STRING_AGG, and the CASE
            // yields NULL for the rest, which STRING_AGG skips. For example, three lines on
            // devices A, A and B get seq_Device 1, 2 and 1, so DeviceNames lists A and B once
            // each, in no fixed order. pickTicketNumbers dedupes and drops NULL ticket numbers,
            // then sorts them, so tickets 105 and 102 spread over four lines give "102, 105".
            // PickTicketCount uses COUNT(DISTINCT), which ignores NULL, so a fulfillment with no
            // ticketed lines gets 0. ItemDescriptions is '(Multiple)' when more than one distinct
            // item is present; otherwise it is that item's description. A Status outside 0–3
            // leaves OrderFulfillmentStatus NULL.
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
                    WHEN 0 THEN 'Pending'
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
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores the previous OrderFulfillmentsView, which has no PickTicketNumbers column
            // and whose pickTickets CTE does not select PickTicketNumber. It uses the same
            // drop-then-create pair of GO batches as Up. PickTicketCount counts distinct tickets, as
            // in Up. All other CTEs and output columns match Up, so only the PickTicketNumbers column
            // changes on rollback. Code that reads PickTicketNumbers will fail against the view
            // once this has run.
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
                    WHEN 0 THEN 'Pending'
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
                LEFT JOIN printJobCounts pjc ON pjc.OrderFulfillmentId = ofs.Id
                LEFT JOIN packageCounts pkc ON pkc.OrderFulfillmentId = ofs.Id
                LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId
            GO");
        }
    }
}
