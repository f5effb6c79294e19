/*
 * Redefines the SQL Server view OrderFulfillmentsView, which summarises each order fulfillment
 * together with its order, packed lines, packages, documents, consolidation, shipment, ship-to
 * address and tags. Up drops and recreates the view in one raw SQL call. The new definition adds
 * batch names, the ship-to address validation status and message, and tracking numbers taken from
 * ShipmentDetails. It also falls back to package users when no packed line records a packer, and
 * to a line's PreviousCartId when CurrentCartId is NULL. Down drops the view and recreates it
 * without these columns and fallbacks. Per-fulfillment summaries are built in CTEs and LEFT
 * JOINed, so fulfillments with nothing packed still appear with zero counts.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260805221945_FulfillmentsViewBatchPickTicketsAndAddressValidation")]
    public partial class FulfillmentsViewBatchPickTicketsAndAddressValidation : Migration
    {
        /// <summary>
        /// The SQL runs in two stages. rowDetails produces one row per packed package item;
        /// rowSummary then groups those rows by fulfillment. Each list column pairs a ROW_NUMBER
        /// partitioned by fulfillment and value with STRING_AGG over rows where the number is 1, so
        /// each distinct value is listed once. For example, lines on devices A, A and B number 1,
        /// 2, 1 and give "A, B". STRING_AGG skips NULLs, so lines with no device, cart or batch add
        /// nothing. With no WITHIN GROUP clause, the order of names inside these lists is not
        /// fixed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]
            GO

            CREATE VIEW [dbo].[OrderFulfillmentsView]
            AS
            WITH rowDetails AS (
                SELECT
                    sp.OrderFulfillmentId,
                    ptcl.ItemMasterId,
                    spi.FulfillableConsolidationLineId,
                    d.Name AS DeviceName,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.DeviceId
                        ORDER BY d.Name
                    ) AS seq_Device,
                    ptcl.PackedBy,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.PackedBy
                        ORDER BY ptcl.PackedBy
                    ) AS seq_PackBy,
                    m.ItemNumber,
                    m.ItemDescription,
                    c.Label AS CartName,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.ItemMasterId
                        ORDER BY m.ItemNumber
                    ) AS seq_Items,
                    spi.Quantity,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, c.Id
                        ORDER BY c.Label
                    ) AS seq_Carts,
                    m.Category,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, m.Category
                        ORDER BY m.Category
                    ) AS seq_ItemCategories,
                    ptb.Name AS BatchName,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, pt.BatchId
                        ORDER BY ptb.Name
                    ) AS seq_Batch
                FROM dbo.ShippingPackages sp
                    JOIN dbo.ShippingPackageItems spi ON spi.ShippingPackageId = sp.Id
                    JOIN dbo.PickTicketConsolidationLines ptcl
                        ON ptcl.Id = spi.FulfillableConsolidationLineId
                       AND ptcl.[Type] = 0                  -- Fulfillable
                    LEFT JOIN dbo.ItemMasters m ON ptcl.ItemMasterId = m.Id
                    LEFT JOIN dbo.Devices d ON ptcl.DeviceId = d.Id
                    LEFT JOIN dbo.Carts c
                        ON COALESCE(ptcl.CurrentCartId, ptcl.PreviousCartId) = c.Id
                    -- Walk each packed line back to the pick ticket it came from
                    -- so the batch list covers only the tickets that actually fed
                    -- this fulfillment. All three hops are many-to-one, so this
                    -- can't multiply rows and skew Quantity.
                    LEFT JOIN dbo.PickTicketLines ptl ON ptl.Id = ptcl.PickTicketLineId
                    LEFT JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                    LEFT JOIN dbo.PickTicketBatches ptb ON ptb.Id = pt.BatchId
            ),

            rowSummary AS (
                SELECT
                    rd.OrderFulfillmentId,
                    STRING_AGG(CASE WHEN seq_Device = 1 THEN CAST(DeviceName AS VARCHAR(MAX)) END, ', ') AS DeviceNames,
                    STRING_AGG(CASE WHEN seq_PackBy = 1 THEN CAST(PackedBy AS VARCHAR(MAX)) END, ', ') AS PackedByNames,
                    STRING_AGG(CASE WHEN seq_Carts = 1 THEN CAST(CartName AS VARCHAR(MAX)) END, ', ') AS CartNames,
                    STRING_AGG(CASE WHEN seq_Items = 1 THEN CAST(ItemNumber AS VARCHAR(MAX)) END, ', ') AS ItemNumbers,
                    STRING_AGG(CASE WHEN seq_ItemCategories = 1 THEN CAST(Category AS VARCHAR(MAX)) END, ', ') AS ItemCategories,
                    STRING_AGG(CASE WHEN seq_Batch = 1 THEN CAST(BatchName AS VARCHAR(MAX)) END, ', ') AS BatchNames,
                    CASE WHEN COUNT(DISTINCT ItemMasterId) > 1 THEN '(Multiple)' ELSE MIN(ItemDescription) END AS ItemDescriptions,
                    SUM(Quantity) AS Quantity,
                    COUNT(DISTINCT rd.FulfillableConsolidationLineId) AS Lines
                FROM rowDetails rd
                GROUP BY rd.OrderFulfillmentId
            ),

            documentCounts AS (
                SELECT
                    COALESCE(doc.OrderFulfillmentId, sp.OrderFulfillmentId) AS OrderFulfillmentId,
                    COUNT(*) AS DocumentCount
                FROM dbo.Documents doc
                    LEFT JOIN dbo.ShippingPackages sp ON sp.Id = doc.ShippingPackageId
                WHERE doc.OrderFulfillmentId IS NOT NULL
                   OR sp.OrderFulfillmentId IS NOT NULL
                GROUP BY COALESCE(doc.OrderFulfillmentId, sp.OrderFulfillmentId)
            ),

            packageDetails AS (
                SELECT
                    sp.OrderFulfillmentId,
                    NULLIF(sp.[User], '') AS PackageUser,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, NULLIF(sp.[User], '')
                        ORDER BY sp.[User]
                    ) AS seq_PackageUser
                FROM dbo.ShippingPackages sp
            ),

            packageSummary AS (
                SELECT
                    pd.OrderFulfillmentId,
                    COUNT(*) AS PackageCount,
                    STRING_AGG(CASE WHEN pd.seq_PackageUser = 1 THEN CAST(pd.PackageUser AS VARCHAR(MAX)) END, ', ') AS PackageUserNames
                FROM packageDetails pd
                GROUP BY pd.OrderFulfillmentId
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
                COALESCE(rs.PackedByNames, pks.PackageUserNames) AS PackedByNames,
                rs.CartNames,
                COALESCE(pks.PackageCount, 0) AS PackageCount,
                COALESCE(dc.DocumentCount, 0) AS DocumentCount,

                -- Pick Ticket Consolidation
                ptc.Id AS PickTicketConsolidationId,
                ptc.PickTicketConsolidationNumber,
                ptc.ConsolidationNumber,
                ptc.Status AS PickTicketConsolidationStatusInt,
                CASE ptc.Status
                    WHEN 0 THEN 'Draft'
                    WHEN 1 THEN 'Available'
                    WHEN 2 THEN 'InProgress'
                    WHEN 3 THEN 'Completed'
                    WHEN 4 THEN 'Cancelled'
                END AS PickTicketConsolidationStatus,

                -- Batch
                rs.BatchNames,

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
                sd.TrackingNumber,
                sl.Status AS LabelStatus,

                -- Ship-To Address
                sa.Addressee AS ToName,
                sa.Phone AS ToPhone,
                sa.Street1 AS ToAddress,
                sa.City AS ToCity,
                sa.State AS ToState,
                sa.PostalCode AS ToZip,
                sa.Country AS ToCountry,
                CASE sa.ValidationStatus
                    WHEN 0 THEN 'NotValidated'
                    WHEN 1 THEN 'Validated'
                    WHEN 2 THEN 'Error'
                END AS ToAddressValidationStatus,
                sa.ValidationMessage AS ToAddressValidationMessage,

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
                LEFT JOIN dbo.PickTicketConsolidations ptc ON ptc.Id = ofs.FulfillableConsolidationId
                LEFT JOIN documentCounts dc ON dc.OrderFulfillmentId = ofs.Id
                LEFT JOIN packageSummary pks ON pks.OrderFulfillmentId = ofs.Id
                LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.ShippingLabels sl ON sl.Id = sd.ShippingLabelId
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId");
        }

        /// <summary>
        /// Down drops the view and recreates it with the same row set but fewer columns. It has no
        /// BatchNames and no address validation columns, and it joins carts on CurrentCartId alone.
        /// Package counts come from a plain count per fulfillment, and PackedByNames comes only
        /// from packed lines, so it is NULL when no line has a packer. TrackingNumber is read from
        /// ShippingLabels, and labels are matched on their ShipmentDetailsId rather than on the
        /// ShipmentDetails.ShippingLabelId key.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // As in Up, the GO line separates the DROP from the CREATE VIEW batch. Without the
            // pick ticket joins, rowDetails has no batch partition, and the other ROW_NUMBER and
            // STRING_AGG pairs work as in Up. The packageCounts CTE replaces packageSummary and
            // collects no user names. The ship-to address still supplies name, phone, street,
            // city, state, postal code and country, but no validation fields.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]
            GO

            CREATE VIEW [dbo].[OrderFulfillmentsView]
            AS
            WITH rowDetails AS (
                SELECT
                    sp.OrderFulfillmentId,
                    ptcl.ItemMasterId,
                    spi.FulfillableConsolidationLineId,
                    d.Name AS DeviceName,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.DeviceId
                        ORDER BY d.Name
                    ) AS seq_Device,
                    ptcl.PackedBy,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.PackedBy
                        ORDER BY ptcl.PackedBy
                    ) AS seq_PackBy,
                    m.ItemNumber,
                    m.ItemDescription,
                    c.Label AS CartName,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, ptcl.ItemMasterId
                        ORDER BY m.ItemNumber
                    ) AS seq_Items,
                    spi.Quantity,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, c.Id
                        ORDER BY c.Label
                    ) AS seq_Carts,
                    m.Category,
                    ROW_NUMBER() OVER (
                        PARTITION BY sp.OrderFulfillmentId, m.Category
                        ORDER BY m.Category
                    ) AS seq_ItemCategories
                FROM dbo.ShippingPackages sp
                    JOIN dbo.ShippingPackageItems spi ON spi.ShippingPackageId = sp.Id
                    JOIN dbo.PickTicketConsolidationLines ptcl
                        ON ptcl.Id = spi.FulfillableConsolidationLineId
                       AND ptcl.[Type] = 0                  -- Fulfillable
                    LEFT JOIN dbo.ItemMasters m ON ptcl.ItemMasterId = m.Id
                    LEFT JOIN dbo.Devices d ON ptcl.DeviceId = d.Id
                    LEFT JOIN dbo.Carts c ON ptcl.CurrentCartId = c.Id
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
                    COUNT(DISTINCT rd.FulfillableConsolidationLineId) AS Lines
                FROM rowDetails rd
                GROUP BY rd.OrderFulfillmentId
            ),

            documentCounts AS (
                SELECT
                    COALESCE(doc.OrderFulfillmentId, sp.OrderFulfillmentId) AS OrderFulfillmentId,
                    COUNT(*) AS DocumentCount
                FROM dbo.Documents doc
                    LEFT JOIN dbo.ShippingPackages sp ON sp.Id = doc.ShippingPackageId
                WHERE doc.OrderFulfillmentId IS NOT NULL
                   OR sp.OrderFulfillmentId IS NOT NULL
                GROUP BY COALESCE(doc.OrderFulfillmentId, sp.OrderFulfillmentId)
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
                COALESCE(pkc.PackageCount, 0) AS PackageCount,
                COALESCE(dc.DocumentCount, 0) AS DocumentCount,

                -- Pick Ticket Consolidation
                ptc.Id AS PickTicketConsolidationId,
                ptc.PickTicketConsolidationNumber,
                ptc.ConsolidationNumber,
                ptc.Status AS PickTicketConsolidationStatusInt,
                CASE ptc.Status
                    WHEN 0 THEN 'Draft'
                    WHEN 1 THEN 'Available'
                    WHEN 2 THEN 'InProgress'
                    WHEN 3 THEN 'Completed'
                    WHEN 4 THEN 'Cancelled'
                END AS PickTicketConsolidationStatus,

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
                LEFT JOIN dbo.PickTicketConsolidations ptc ON ptc.Id = ofs.FulfillableConsolidationId
                LEFT JOIN documentCounts dc ON dc.OrderFulfillmentId = ofs.Id
                LEFT JOIN packageCounts pkc ON pkc.OrderFulfillmentId = ofs.Id
                LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId");
        }
    }
}
