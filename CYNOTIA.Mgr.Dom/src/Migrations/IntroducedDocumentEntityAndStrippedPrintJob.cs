/*
 * Moves the file-related columns of print jobs into a new Documents table and points each print
 * job at its document, as the Up step of an EF Core migration against SQL Server. The order of
 * steps is fixed. The reporting view and the PrintJobs constraints that block later changes are
 * dropped first. Print jobs with no order fulfillment are deleted, and the rest are copied into
 * Documents under their own Ids. A required PrintJobs.DocumentId is then backfilled, the moved
 * columns are dropped, the foreign keys are rebuilt and the view is recreated to count documents
 * per order fulfillment.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522201602_IntroducedDocumentEntityAndStrippedPrintJob")]
    public partial class IntroducedDocumentEntityAndStrippedPrintJob : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The view is dropped before any schema change and recreated as the last step, because
            // its new definition reads dbo.Documents, which does not exist yet at this point. IF
            // EXISTS lets this run on a database where the view is absent.
            migrationBuilder.Sql("DROP VIEW IF EXISTS [dbo].[OrderFulfillmentsView]");

            // SQL Server will not drop a column that a foreign key or index still uses. This key
            // and the index below must go before PrintJobs.OrderFulfillmentId is dropped further
            // down.
            migrationBuilder.DropForeignKey(
                name: "FK_PrintJobs_OrderFulfillments_OrderFulfillmentId",
                table: "PrintJobs");

            migrationBuilder.DropIndex(
                name: "IX_PrintJobs_OrderFulfillmentId",
                table: "PrintJobs");

            // The data columns match the PrintJobs columns they replace in name and type, so the
            // INSERT ... SELECT below can copy them directly. A document is owned either by an
            // order fulfillment or by a shipping package, never by both.
            migrationBuilder.CreateTable(
                name: "Documents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RefNumber = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: true),
                    DataFormat = table.Column<int>(type: "int", nullable: false),
                    DataUrl = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DataModifiedUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Width = table.Column<decimal>(type: "decimal(18,6)", precision: 18, scale: 6, nullable: true),
                    Height = table.Column<decimal>(type: "decimal(18,6)", precision: 18, scale: 6, nullable: true),
                    CustomField1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomField2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomField3 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomField4 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomField5 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OrderFulfillmentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ShippingPackageId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UpdatedDateTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Documents", x => x.Id);
                    // This check rejects a row whose two owner columns are both NULL or both set.
                    // For example, OrderFulfillmentId = X with ShippingPackageId NULL passes, and
                    // both set fails. The copy below always sets ShippingPackageId to NULL, so it
                    // needs a non-null OrderFulfillmentId on every print job.
                    table.CheckConstraint("CK_Document_ExactlyOneOwner", "(OrderFulfillmentId IS NOT NULL AND ShippingPackageId IS NULL) OR (OrderFulfillmentId IS NULL AND ShippingPackageId IS NOT NULL)");
                    // Restrict means an order fulfillment cannot be deleted while any document
                    // still names it as owner.
                    table.ForeignKey(
                        name: "FK_Documents_OrderFulfillments_OrderFulfillmentId",
                        column: x => x.OrderFulfillmentId,
                        principalTable: "OrderFulfillments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting a shipping package cascades to its documents. That delete is still
                    // refused where a print job references one of those documents, because
                    // FK_PrintJobs_Documents_DocumentId is created below with Restrict.
                    table.ForeignKey(
                        name: "FK_Documents_ShippingPackages_ShippingPackageId",
                        column: x => x.ShippingPackageId,
                        principalTable: "ShippingPackages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Both owner indexes are filtered to non-null values. Since each row has exactly one
            // owner, each index holds only the documents of its own owner kind.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_OrderFulfillmentId",
                table: "Documents",
                column: "OrderFulfillmentId",
                filter: "[OrderFulfillmentId] IS NOT NULL")
                .Annotation("SqlServer:Clustered", false);

            migrationBuilder.CreateIndex(
                name: "IX_Documents_ShippingPackageId",
                table: "Documents",
                column: "ShippingPackageId",
                filter: "[ShippingPackageId] IS NOT NULL")
                .Annotation("SqlServer:Clustered", false);

            // This key is dropped before the DELETE below. Otherwise, deleting print jobs that
            // messages still reference would be refused. The key is added back near the end, once
            // those references are cleared.
            migrationBuilder.DropForeignKey(
                name: "FK_PrintMessages_PrintJobs_SourcePrintJobId",
                table: "PrintMessages");

            // Print jobs without an order fulfillment have no owner for the
            // new document, so drop them before re-parenting the rest into
            // Documents.
            migrationBuilder.Sql(@"
                DELETE FROM dbo.PrintJobs
                WHERE OrderFulfillmentId IS NULL;
            ");

            // Each document reuses the Id of the print job it came from, and that shared Id is
            // what the DocumentId backfill relies on. Every row gets Kind 0 and a NULL
            // Description. A NULL job name becomes an empty string because Documents.Name is NOT
            // NULL. OrderFulfillmentId is never NULL here, since the DELETE above removed those
            // jobs, so CK_Document_ExactlyOneOwner holds for each copied row.
            migrationBuilder.Sql(@"
                INSERT INTO dbo.Documents (
                    Id, Kind, Name, Description, RefNumber,
                    DataFormat, DataUrl, DataModifiedUtc,
                    Width, Height,
                    CustomField1, CustomField2, CustomField3, CustomField4, CustomField5,
                    OrderFulfillmentId, ShippingPackageId,
                    UpdatedBy, UpdatedDateTime, CreatedDateTime)
                SELECT
                    pj.Id, 0, ISNULL(pj.Name, ''), NULL, pj.RefNumber,
                    pj.DataFormat, pj.DataUrl, pj.DataModifiedUtc,
                    pj.Width, pj.Height,
                    pj.CustomField1, pj.CustomField2, pj.CustomField3, pj.CustomField4, pj.CustomField5,
                    pj.OrderFulfillmentId, NULL,
                    pj.UpdatedBy, pj.UpdatedDateTime, pj.CreatedDateTime
                FROM dbo.PrintJobs pj;
            ");

            // Each print job points at the document copied from it, which
            // shares its Id. Backfill before the column becomes NOT NULL
            // with a FK constraint.
            migrationBuilder.AddColumn<Guid>(
                name: "DocumentId",
                table: "PrintJobs",
                type: "uniqueidentifier",
                nullable: true);

            // After the copy, every remaining print job has a document with the same Id. Setting
            // DocumentId to Id therefore fills every row and satisfies the foreign key added
            // later.
            migrationBuilder.Sql("UPDATE dbo.PrintJobs SET DocumentId = Id;");

            // This change to NOT NULL only succeeds because the UPDATE above left no NULL
            // DocumentId. Run earlier, it would fail on the rows just added with NULL.
            migrationBuilder.AlterColumn<Guid>(
                name: "DocumentId",
                table: "PrintJobs",
                type: "uniqueidentifier",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // From here on, the columns whose values now live in Documents are removed from
            // PrintJobs. Those values survive only in the copied document rows.
            migrationBuilder.DropColumn(
                name: "CustomField1",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "CustomField2",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "CustomField3",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "CustomField4",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "CustomField5",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "DataFormat",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "DataModifiedUtc",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "DataUrl",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "Height",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "Name",
                table: "PrintJobs");

            // This drop succeeds only because its foreign key and index were removed at the start
            // of Up.
            migrationBuilder.DropColumn(
                name: "OrderFulfillmentId",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "RefNumber",
                table: "PrintJobs");

            // Type was not copied into Documents; the INSERT above writes Kind 0 for every
            // document instead, so no Type values carry over.
            migrationBuilder.DropColumn(
                name: "Type",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "Width",
                table: "PrintJobs");

            // A nonclustered index on the new foreign-key column. It supports joins from print
            // jobs to documents and the Restrict check when a document is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_PrintJobs_DocumentId",
                table: "PrintJobs",
                column: "DocumentId")
                .Annotation("SqlServer:Clustered", false);

            // Restrict makes a document undeletable while any print job points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_PrintJobs_Documents_DocumentId",
                table: "PrintJobs",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Any PrintMessage that pointed at a now-deleted PrintJob needs its
            // SourcePrintJobId nulled out (the column is nullable and the new
            // FK would otherwise be rejected by these orphaned references).
            migrationBuilder.Sql(@"
                UPDATE pm
                SET pm.SourcePrintJobId = NULL
                FROM dbo.PrintMessages pm
                LEFT JOIN dbo.PrintJobs pj ON pj.Id = pm.SourcePrintJobId
                WHERE pm.SourcePrintJobId IS NOT NULL
                  AND pj.Id IS NULL;
            ");

            // This key is re-created only after the UPDATE above cleared references to deleted
            // print jobs. NoAction means deleting a print job that a message still references is
            // refused rather than cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_PrintMessages_PrintJobs_SourcePrintJobId",
                table: "PrintMessages",
                column: "SourcePrintJobId",
                principalTable: "PrintJobs",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // The view returns one row per order fulfillment, built from several CTEs. rowDetails
            // numbers the packed, fulfillable lines within each fulfillment, and rowSummary uses
            // those numbers to aggregate them. For example, three rows on devices A, A and B get
            // seq_Device 1, 2 and 1, so only one A and one B reach STRING_AGG and DeviceNames
            // lists each once. NULL names are skipped because STRING_AGG ignores NULLs, and these
            // lists have no ordering clause. ItemDescriptions shows '(Multiple)' when more than
            // one item master appears. documentCounts takes the owning fulfillment through
            // whichever owner column is set, so documents on a package count toward that package's
            // fulfillment. Tags are sorted and joined with commas without spaces. Counts fall back
            // to 0 for fulfillments with no matching rows.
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
