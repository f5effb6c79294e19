/*
 * Reverses the introduction of the Documents table by moving its print data back onto PrintJobs
 * and restoring the direct link from each print job to an order fulfillment. The order of steps is
 * fixed. The reporting view is dropped first. The old PrintJobs columns are re-added, then filled
 * from Documents through DocumentId. Only after that copy are DocumentId and Documents removed.
 * The view is rebuilt last, once PrintJobs.OrderFulfillmentId exists again for it to read. Every
 * raw SQL step passes suppressTransaction false, so it runs inside the migration transaction with
 * the schema operations around it.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class IntroducedDocumentEntityAndStrippedPrintJob : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The view is removed before any PrintJobs change and recreated in the last step. IF
            // EXISTS keeps this step from failing when the view is absent.
            migrationBuilder.Sql(@"DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]", suppressTransaction: false);
            // The foreign key and then its index must be removed before DocumentId can be dropped
            // further down. That drop waits until the data has been copied out through this
            // column.
            migrationBuilder.DropForeignKey(
                name: "FK_PrintJobs_Documents_DocumentId",
                table: "PrintJobs");

            migrationBuilder.DropIndex(
                name: "IX_PrintJobs_DocumentId",
                table: "PrintJobs");

            // Each restored column starts out empty or at its default on every existing row. The
            // UPDATE below fills these columns only for rows that join to a document.
            migrationBuilder.AddColumn<string>(
                name: "CustomField1",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CustomField2",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CustomField3",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CustomField4",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CustomField5",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            // NOT NULL columns need a default so they can be added to a populated table. Rows with
            // no matching document keep this 0.
            migrationBuilder.AddColumn<int>(
                name: "DataFormat",
                table: "PrintJobs",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The default is DateTime.MinValue (0001-01-01 00:00:00). It stays on any print job
            // whose DocumentId has no match in Documents.
            migrationBuilder.AddColumn<DateTime>(
                name: "DataModifiedUtc",
                table: "PrintJobs",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<string>(
                name: "DataUrl",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: true);

            // With decimal(18,6) a value such as 210.5 is stored as 210.500000. NOT NULL plus
            // default 0 means existing rows read 0 until the copy runs.
            migrationBuilder.AddColumn<decimal>(
                name: "Height",
                table: "PrintJobs",
                type: "decimal(18,6)",
                precision: 18,
                scale: 6,
                nullable: false,
                defaultValue: 0.0m);

            // Name is non-nullable with an empty-string default, so print jobs with no document
            // end up with an empty Name rather than NULL.
            migrationBuilder.AddColumn<string>(
                name: "Name",
                table: "PrintJobs",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Nullable, because a print job whose document had no OrderFulfillmentId, or that has
            // no document at all, gets no fulfillment link.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentId",
                table: "PrintJobs",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RefNumber",
                table: "PrintJobs",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            // The default 0 stays only on rows the UPDATE does not reach. Joined rows are
            // overwritten with the fixed value set there.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "PrintJobs",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<decimal>(
                name: "Width",
                table: "PrintJobs",
                type: "decimal(18,6)",
                precision: 18,
                scale: 6,
                nullable: false,
                defaultValue: 0.0m);

            // The INNER JOIN limits the copy to print jobs whose DocumentId matches a Documents
            // row; all others keep the defaults from the AddColumn calls. Width and Height are
            // wrapped in ISNULL because the restored columns are NOT NULL. For example, a document
            // with Width NULL and Height 11 gives the print job Width 0 and Height 11. Type is set
            // to the same constant on every joined row, whatever the document held.
            migrationBuilder.Sql(@"
                UPDATE pj
                SET
                    pj.Name = d.Name,
                    pj.RefNumber = d.RefNumber,
                    pj.DataFormat = d.DataFormat,
                    pj.DataUrl = d.DataUrl,
                    pj.DataModifiedUtc = d.DataModifiedUtc,
                    pj.Width = ISNULL(d.Width, 0),
                    pj.Height = ISNULL(d.Height, 0),
                    pj.CustomField1 = d.CustomField1,
                    pj.CustomField2 = d.CustomField2,
                    pj.CustomField3 = d.CustomField3,
                    pj.CustomField4 = d.CustomField4,
                    pj.CustomField5 = d.CustomField5,
                    pj.OrderFulfillmentId = d.OrderFulfillmentId,
                    pj.Type = 7 /* PrintJobType.Other */
                FROM dbo.PrintJobs pj
                INNER JOIN dbo.Documents d ON d.Id = pj.DocumentId;
            ", suppressTransaction: false);

            // Safe to drop only now: the UPDATE above was the last step that needed the join to
            // Documents.
            migrationBuilder.DropColumn(
                name: "DocumentId",
                table: "PrintJobs");

            // Documents is dropped after the foreign key from PrintJobs is gone, since that
            // constraint would otherwise block the drop.
            migrationBuilder.DropTable(
                name: "Documents");

            // The index is created before the foreign key that uses the same column, so lookups of
            // print jobs by fulfillment stay indexed.
            migrationBuilder.CreateIndex(
                name: "IX_PrintJobs_OrderFulfillmentId",
                table: "PrintJobs",
                column: "OrderFulfillmentId");

            // With NoAction, deleting an OrderFulfillment that print jobs still reference fails
            // rather than cascading or nulling their link.
            migrationBuilder.AddForeignKey(
                name: "FK_PrintJobs_OrderFulfillments_OrderFulfillmentId",
                table: "PrintJobs",
                column: "OrderFulfillmentId",
                principalTable: "OrderFulfillments",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // Rebuilds one row per order fulfillment, joining its order with optional summary
            // data. rowDetails numbers rows within each fulfillment per device, packer, item, cart
            // and category. rowSummary aggregates only rows numbered 1, so each distinct value is
            // listed once. For example, lines on devices A, A and B number as 1, 2, 1 and yield
            // DeviceNames "A, B"; that order is not fixed, as only the tags use WITHIN GROUP.
            // ItemDescriptions becomes "(Multiple)" once more than one ItemMasterId appears.
            // Lines, Quantity and the package and print job counts fall back to 0. Status codes
            // outside the CASE lists give NULL text. Tags are sorted and joined with commas.
            migrationBuilder.Sql(@"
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
                LEFT JOIN orderFulfillmentTags oftg ON ofs.Id = oftg.OrderFulfillmentId", suppressTransaction: false);
        }
    }
}
