using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class IntroducedShippingPackageEntitiesAndFulfillmentAssociations
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_OrderFulfillmentAssociations_OrderFulfillmentAssociationId",
                table: "PickTickets");

            migrationBuilder.DropTable(
                name: "OrderFulfillmentAssociations");

            migrationBuilder.DropTable(
                name: "ShippingPackageItems");

            migrationBuilder.DropTable(
                name: "ShippingPackageTemplates");

            migrationBuilder.DropTable(
                name: "ShippingPackages");

            migrationBuilder.DropIndex(
                name: "IX_PickTickets_OrderFulfillmentAssociationId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "OrderFulfillmentAssociationId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "OrderFulfillmentAssociationId",
                table: "OrderFulfillments");
        }
    }
}
