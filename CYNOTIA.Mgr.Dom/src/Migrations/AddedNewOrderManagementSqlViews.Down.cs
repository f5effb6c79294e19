/*
 * Rolls back this migration by dropping eight order-management and pick-ticket SQL views and one
 * summary function through a single raw SQL call.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Cmn.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class AddedNewOrderManagementSqlViews : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback succeed even when an object is already gone, and the GO
            // lines split the text into separate batches, each holding one DROP statement.
            migrationBuilder.Sql(@"
                DROP VIEW IF EXISTS [dbo].[OrderFulfillmentLineView]
                GO
                DROP VIEW IF EXISTS [dbo].[PickTicketLineView]
                GO
                DROP VIEW IF EXISTS [dbo].[OrderLineSummaryView]
                GO
                DROP VIEW IF EXISTS [dbo].[OrderFulfillmentSummaryView]
                GO
                DROP VIEW IF EXISTS [dbo].[PickTicketSummaryView]
                GO
                DROP VIEW IF EXISTS [dbo].[SalesOrderView]
                GO
                DROP VIEW IF EXISTS [dbo].[PickTicketBatchView]
                GO
                DROP VIEW IF EXISTS [dbo].[PickTicketBatchBuildView]
                GO
                DROP FUNCTION IF EXISTS [dbo].[fn_PickTicketBatchDetailsSummary]
                ");
        }
    }
}
