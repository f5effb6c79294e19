/*
 * Defines an Entity Framework Core migration that replaces a reporting view over fulfillable
 * pick-ticket consolidation lines. Up drops OrderFulfillmentLinesView, then drops and recreates
 * FulfillableConsolidationView. That view returns one row per consolidation line, with its order,
 * item, packing progress, cart, device, lot, serial and the fulfillments it shipped in. Down drops
 * FulfillableConsolidationView.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522192633_FulfillableConsolidationViewCreation")]
    public partial class FulfillableConsolidationViewCreation : Migration
    {
        /// <summary>
        /// Runs both statements inside the migration's transaction, because suppressTransaction is
        /// false.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets this step run whether or not the view is present. Up does not
            // recreate this view, and Down does not restore it.
            migrationBuilder.Sql("DROP VIEW IF EXISTS [dbo].[OrderFulfillmentLinesView]", suppressTransaction: false);

// The provider splits this string into batches at the GO lines. SQL Server requires CREATE VIEW to
// be the first statement in its batch, so the GO after the DROP is required. PackQuantity sums
// pack quantities per line: packs of 3 and 2 give a PackedQuantity of 5, and a line with no packs
// gets 0 through COALESCE. fulfillmentLineDetails uses DISTINCT so each fulfillment number is
// counted once per line. For example, three shipping package items in fulfillments 1001, 1001 and
// 1002 give "1001, 1002" with a count of 2. Lines that were never shipped get NULL for both
// columns. The inner joins to consolidation and order leave out lines without them. A PackStatus
// outside 0 to 4 yields a NULL PackStatusName. Only consolidations with Type 0 are included.
migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[FulfillableConsolidationView]
            GO

            CREATE VIEW [dbo].[FulfillableConsolidationView]
            AS
            WITH PackQuantity AS (
                SELECT p.FulfillableConsolidationLineId, SUM(p.Quantity) AS Quantity
                FROM dbo.Packs p
                GROUP BY p.FulfillableConsolidationLineId
            ),
            fulfillmentLineDetails AS (
                SELECT DISTINCT
                    spi.FulfillableConsolidationLineId,
                    ofs.OrderFulfillmentNumber
                FROM dbo.ShippingPackageItems spi
                    JOIN dbo.ShippingPackages sp ON spi.ShippingPackageId = sp.Id
                    JOIN dbo.OrderFulfillments ofs ON sp.OrderFulfillmentId = ofs.Id
            ),
            fulfillmentLineSummary AS (
                SELECT
                    FulfillableConsolidationLineId,
                    STRING_AGG(CAST(OrderFulfillmentNumber AS VARCHAR(MAX)), ', ')
                        WITHIN GROUP (ORDER BY OrderFulfillmentNumber) AS OrderFulfillmentNumbers,
                    COUNT(*) AS OrderFulfillmentCount
                FROM fulfillmentLineDetails fld
                GROUP BY FulfillableConsolidationLineId
            )

            SELECT
                -- Identity
                ptcl.Id AS FulfillableConsolidationLineId,
                ptcl.LineNumber,
                ptc.Id AS PickTicketConsolidationId,
                ptc.PickTicketConsolidationNumber,
                o.Id AS OrderId,
                o.OrderNumber,

                -- Item
                im.ItemNumber,
                im.ItemDescription,
                im.HomeLocationId,
                l.Name AS HomeLocationName,

                -- Packing
                ptcl.PackActive,
                ptcl.PackedBy,
                ptcl.PackingStartedUtc,
                ptcl.PackingCompletedUtc,
                ptcl.HasOverflow,
                ptcl.PackStatus,
                CASE ptcl.PackStatus
                    WHEN 0 THEN 'NotPacked'
                    WHEN 1 THEN 'PartiallyPacked'
                    WHEN 2 THEN 'PackedWithShortPacks'
                    WHEN 3 THEN 'Packed'
                    WHEN 4 THEN 'Skipped'
                END AS PackStatusName,
                d.Name AS DeviceName,
                c.Id AS CurrentCartId,
                c.Label AS CurrentCart,
                ptcl.Quantity AS CommittedQuantity,
                COALESCE(pq.Quantity, 0) AS PackedQuantity,

                -- Pick Ticket Reference
                ptl.Id AS PickTicketLineId,
                ptl.LineNumber AS PickTicketLineNumber,

                -- Order Fulfillment Reference
                fls.OrderFulfillmentCount,
                fls.OrderFulfillmentNumbers,

                -- Lot & Serial
                ls.Id AS LotId,
                ls.LotNumber,
                s.Id AS SerialId,
                s.SerialNumber,

                -- Notes
                ptcl.Notes,

                -- Audit
                ptcl.CreatedDateTime,
                ptcl.UpdatedDateTime,
                ptcl.UpdatedBy

            FROM dbo.PickTicketConsolidationLines ptcl
                JOIN dbo.PickTicketConsolidations ptc ON ptcl.ConsolidationId = ptc.Id
                JOIN dbo.Orders o ON ptc.OrderId = o.Id
                LEFT JOIN fulfillmentLineSummary fls ON ptcl.Id = fls.FulfillableConsolidationLineId
                LEFT JOIN dbo.ItemMasters im ON ptcl.ItemMasterId = im.Id
                LEFT JOIN dbo.Locations l ON im.HomeLocationId = l.Id
                LEFT JOIN dbo.Devices d ON ptcl.DeviceId = d.Id
                LEFT JOIN dbo.PickTicketLines ptl ON ptcl.PickTicketLineId = ptl.Id
                LEFT JOIN PackQuantity pq ON ptcl.Id = pq.FulfillableConsolidationLineId
                LEFT JOIN dbo.Carts c ON ptcl.CurrentCartId = c.Id
                LEFT JOIN dbo.Lots ls ON ptcl.LotId = ls.Id
                LEFT JOIN dbo.Serials s ON ptcl.SerialId = s.Id
            WHERE ptc.[Type] = 0    -- Fulfillable
            GO", suppressTransaction: false);
        }

        /// <summary>
        /// Reverses Up only as far as FulfillableConsolidationView.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS keeps the rollback from failing if the view was already dropped.
            migrationBuilder.Sql(
                "DROP VIEW IF EXISTS [dbo].[FulfillableConsolidationView]",
                suppressTransaction: false);
        }
    }
}
