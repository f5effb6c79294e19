/*
 * Replaces the SQL Server view OrderLinesView with a definition that returns one row per order
 * line. Each row combines the line with its order, item, home location, client, lot and serial,
 * plus per-line counts and picked quantity. Up drops any existing view and then creates it. Down
 * drops the view.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522164313_OrderLineViewIncludeConsolidation")]
    public partial class OrderLineViewIncludeConsolidation : Migration
    {
        /// <summary>
        /// The GO separators split the script into batches, because CREATE VIEW must be the first
        /// statement in its batch. Without them the DROP and CREATE could not run in one script.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each CTE aggregates per OrderLineId before joining, so the view keeps one row per
            // order line; joining raw PickTicketLines or Picks would duplicate lines.
            // ConsolidationCount counts distinct non-null consolidation ids. For example, a line
            // on three tickets, two in consolidation 7 and one in consolidation 9, gives 2. The
            // inner join to Orders drops lines with no matching order, while the LEFT JOINs keep
            // lines without an item, lot or serial and return NULLs for those columns. COALESCE
            // turns a missing aggregate into 0, and a CASE code with no WHEN match yields NULL.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[OrderLinesView]
            GO

            CREATE VIEW [dbo].[OrderLinesView]
            AS
            WITH consolidationCounts AS (
                SELECT ptl.OrderLineId, COUNT(DISTINCT pt.PickTicketConsolidationId) AS ConsolidationCount
                FROM dbo.PickTicketLines ptl
                    JOIN dbo.PickTickets pt ON pt.Id = ptl.PickTicketId
                WHERE pt.PickTicketConsolidationId IS NOT NULL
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
                ol.OrderLineKind,
                CASE ol.OrderLineKind
                    WHEN 0 THEN 'Item'
                    WHEN 1 THEN 'Custom'
                END AS OrderLineKindName,
                o.Id AS OrderId,
                o.OrderNumber,
                o.Status AS OrderStatusCode,
                CASE o.Status
                    WHEN 0 THEN 'Available'
                    WHEN 1 THEN 'InProgress'
                    WHEN 2 THEN 'Complete'
                    WHEN 3 THEN 'OnHold'
                END AS OrderStatus,
                o.[Type] AS OrderType,
                CASE o.[Type]
                    WHEN 0 THEN 'SalesOrder'
                    WHEN 1 THEN 'TransferOrder'
                    WHEN 2 THEN 'WorkOrder'
                END AS OrderTypeName,
                c.ClientName,

                -- Item
                im.ItemNumber,
                im.ItemDescription,
                loc.Id AS HomeLocationId,
                loc.Name AS HomeLocation,
                ol.FulfillmentTypeSnapshot,
                CASE ol.FulfillmentTypeSnapshot
                    WHEN 0 THEN 'Item'
                    WHEN 1 THEN 'Bundle'
                    WHEN 2 THEN 'Kit'
                    WHEN 3 THEN 'KitConfigurable'
                END AS ItemSubTypeName,

                -- Status & Quantities
                ol.PickStatus,
                ol.Quantity,
                COALESCE(plq.PickQuantity, 0) AS PickQuantity,

                -- Lot, Serial & BOM
                l.Id AS LotId,
                l.LotNumber,
                s.Id AS SerialId,
                s.SerialNumber,
                ol.SourceItemBomVersionId AS SourceItemBom,

                -- Related Line Counts
                COALESCE(ptlc.PickTicketLineCount, 0) AS PickTicketLineCount,
                COALESCE(cc.ConsolidationCount, 0) AS ConsolidationCount,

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
                LEFT JOIN dbo.ItemMasters im ON ol.ItemMasterId = im.Id
                LEFT JOIN dbo.Locations loc ON im.HomeLocationId = loc.Id
                LEFT JOIN dbo.Clients c ON o.ClientId = c.Id
                LEFT JOIN dbo.Lots l ON ol.LotId = l.Id
                LEFT JOIN dbo.Serials s ON ol.SerialId = s.Id
                LEFT JOIN consolidationCounts cc ON ol.Id = cc.OrderLineId
                LEFT JOIN pickedLineQuantity plq ON ol.Id = plq.OrderLineId
                LEFT JOIN pickTicketLineCount ptlc ON ol.Id = ptlc.OrderLineId
            GO");
        }
        /// <summary>
        /// Reverting leaves no OrderLinesView at all.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback succeed even when the view was never created or was
            // already dropped.
            migrationBuilder.Sql("DROP VIEW IF EXISTS [dbo].[OrderLinesView]");
        }
    }
}
