/*
 * Undoes this migration in Entity Framework Core by dropping the vendor tables in a fixed order:
 * price tiers, then vendor items, then vendors, which removes their stored rows too.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class Phase0aAlphaVendorMaster : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "VendorItemPriceTiers");

            migrationBuilder.DropTable(
                name: "VendorItems");

            migrationBuilder.DropTable(
                name: "Vendors");
        }
    }
}
