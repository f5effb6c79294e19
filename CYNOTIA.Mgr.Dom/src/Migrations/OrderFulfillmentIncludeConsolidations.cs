/*
 * Defines an Entity Framework Core migration that rebuilds the SQL Server view
 * OrderFulfillmentsView. The view gives one row per order fulfillment, joined to its order, and
 * adds summaries taken from its shipping packages, print jobs, tags, pick ticket consolidation,
 * shipment details, ship-to address and shipping label. Up drops any existing view and then
 * creates the new definition, so it can run whether or not an earlier view exists. Down only drops
 * the view.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522170845_OrderFulfillmentIncludeConsolidations")]
    public partial class OrderFulfillmentIncludeConsolidations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // GO lines are split into separate batches by the EF Core SQL Server migration
            // generator, which the DROP and CREATE VIEW statements need because CREATE VIEW must
            // start its own batch. With suppressTransaction false, both batches run inside the
            // migration transaction. rowDetails reaches consolidation lines only through shipping
            // package items, and only lines with Type 0. Each ROW_NUMBER is 1 on the first row of
            // its partition, and STRING_AGG skips the NULL that the CASE yields for other rows, so
            // each device, packer, cart, item number and category is listed once. For example, two
            // package rows for item A on device X, with quantities 3 and 2, give DeviceNames "X"
            // and Quantity 5.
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
                COALESCE(pkc.PackageCount, 0) AS PackageCount,
                COALESCE(pjc.PrintJobCount, 0) AS PrintJobCount,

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
                LEFT JOIN printJobCounts pjc ON pjc.OrderFulfillmentId = ofs.Id
                LEFT JOIN packageCounts pkc ON pkc.OrderFulfillmentId = ofs.Id
                LEFT JOIN dbo.ShipmentDetails sd ON ofs.ShipmentDetailsId = sd.Id
                LEFT JOIN dbo.ShippingAddresses sa ON sd.ToAddressId = sa.Id
                LEFT JOIN dbo.ShippingLabels sl ON sd.Id = sl.ShipmentDetailsId
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId
            GO", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back removes the view entirely, and IF EXISTS lets this succeed even when
            // the view is already gone.
            migrationBuilder.Sql(@"DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]", suppressTransaction: false);
        }

    }
}
