/*
 * Rolls back a schema change in three steps: it drops three shipping tables, removes
 * external-reference columns from the shipment detail and fulfillment tables, and gives the
 * external columns on Orders and OrderLines back their Source names.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class NewShippingStuff : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ShippingCarrierServiceMappings");

            migrationBuilder.DropTable(
                name: "ShippingLabels");

            migrationBuilder.DropTable(
                name: "ShippingCarrierAccounts");

            // Dropping this column also discards the label references stored in it, so shipment
            // details lose their link to labels on rollback.
            migrationBuilder.DropColumn(
                name: "ShippingLabelId",
                table: "ShipmentDetails");

            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "ExternalSystem",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "OrderFulfillmentLines");

            // These columns are renamed rather than dropped, so the values in them survive the
            // rollback under the Source names.
            migrationBuilder.RenameColumn(
                name: "ExternalSystem",
                table: "Orders",
                newName: "SourceSystem");

            migrationBuilder.RenameColumn(
                name: "ExternalId",
                table: "Orders",
                newName: "SourceId");

            // OrderLines gets back only SourceId, because no system column is renamed for this
            // table.
            migrationBuilder.RenameColumn(
                name: "ExternalId",
                table: "OrderLines",
                newName: "SourceId");
        }
    }
}
