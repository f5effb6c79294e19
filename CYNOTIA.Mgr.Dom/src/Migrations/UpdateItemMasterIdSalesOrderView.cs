/*
 * Creates the SQL Server view SalesOrdersView, which gives one row per order with Type 0, joining
 * order, client, process, shipment, address and tag data and rolling order lines up into per-order
 * totals and text lists. Up sends one raw SQL string that drops any existing view and recreates
 * it, and Down drops the view. The view is built from three CTEs: rowDetails computes per-line
 * values, lineSummary groups them by order, and orderTags joins each order's tag values into one
 * string.
 */
#pragma warning disable CA1507
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    using BaseMigration = Migration;
    using BaseMigrationAttribute = MigrationAttribute;

    /// <summary>
    /// Replaces SalesOrdersView to project ItemMasterId from OrderLines.
    /// </summary>
    [DbContext(typeof(ManagerContext))]
    [BaseMigrationAttribute("20260515223727_UpdateItemMasterIdSalesOrderView")]
    public partial class UpdateItemMasterIdSalesOrderView : BaseMigration
    {
        /// <summary>
        /// The view text is split into batches on the GO lines because CREATE VIEW must be the
        /// first statement in its batch, so it cannot follow the DROP in the same batch. Inside the
        /// view, lines whose ItemMasterId matches no ItemMasters row are still counted in
        /// TotalLines and TotalQuantity. Their cube and weight add 0 through COALESCE. The
        /// ROW_NUMBER columns flag the first row of each item and each category within an order,
        /// and STRING_AGG skips the NULLs produced for the other rows, which removes duplicates.
        /// For example, lines for items A, A and B give ItemNumbers "A, B" (in no guaranteed
        /// order), an ItemCount of 2 and ItemDescriptions of "(Multiple)".
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Orders with no lines still appear because of the LEFT JOIN. Their numeric totals
            // become 0 through COALESCE, while ItemNumbers, ItemDescriptions and ItemCategories
            // stay NULL. A Status outside 0–3 gives a NULL OrderStatus. Tags are sorted by value
            // and joined with a bare comma, and orders without tags get NULL.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[SalesOrdersView]
            GO

            CREATE VIEW [dbo].[SalesOrdersView]
            AS
            WITH rowDetails AS (
                SELECT
                    ol.OrderId,
                    ol.ItemMasterId AS ItemMasterId,
                    m.ItemNumber,
                    m.ItemDescription,
                    m.Category AS ItemCategory,
                    ROW_NUMBER() OVER (
                        PARTITION BY ol.OrderId, ol.ItemMasterId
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
                    LEFT JOIN dbo.ItemMasters m ON ol.ItemMasterId = m.Id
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

        /// <summary>
        /// Rolling back removes the view entirely rather than recreating any earlier definition.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets this run without error when the view is already absent.
            migrationBuilder.Sql(@"DROP VIEW IF EXISTS [dbo].[SalesOrdersView]");
        }
    }
}
