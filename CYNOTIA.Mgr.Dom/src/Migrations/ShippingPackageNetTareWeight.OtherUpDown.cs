/*
 * Up adds nullable NetWeight and TareWeight decimal columns to ShippingPackages and seeds two
 * Resources rows keyed planning.pack-net-weight and planning.pack-tare-weight. Down reverses both
 * by deleting those rows by key and dropping the columns.
 */
#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ManagerContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260702165243_ShippingPackageNetTareWeight")]
    public partial class ShippingPackageNetTareWeight : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing package rows get no value and need no default; precision 18
            // with scale 3 leaves 15 digits before the point and 3 after, e.g.
            // 999999999999999.999.
            migrationBuilder.AddColumn<decimal?>(
                name: "NetWeight",
                table: "ShippingPackages",
                type: "decimal(18,3)",
                precision: 18,
                scale: 3,
                nullable: true);

            // Same shape as NetWeight but independent of it, so either weight can be set while the
            // other stays null.
            migrationBuilder.AddColumn<decimal?>(
                name: "TareWeight",
                table: "ShippingPackages",
                type: "decimal(18,3)",
                precision: 18,
                scale: 3,
                nullable: true);

            // Each values row lists nine entries in the order of the columns array; CreateUser,
            // UpdateDate and UpdateUser stay null and Deleted is false.
            migrationBuilder.InsertData(
                table: "Resources",
                columns: new[] { "Key", "CreateDate", "CreateUser", "Deleted", "File", "Note", "UpdateDate", "UpdateUser", "Value" },
                values: new object[,]
                {
                    { "planning.pack-net-weight", new System.DateTimeOffset(new System.DateTime(2026, 7, 2, 13, 52, 41, 857, System.DateTimeKind.Unspecified).AddTicks(6120), new System.TimeSpan(0, 3, 0, 0, 0)), null, false, "CYNOTIA.Mgr.Dom/Rsc.Manager.resx", "GlobalizationManager.cs,182", null, null, "Net:" },
                    { "planning.pack-tare-weight", new System.DateTimeOffset(new System.DateTime(2026, 7, 2, 13, 52, 41, 857, System.DateTimeKind.Unspecified).AddTicks(6120), new System.TimeSpan(0, 3, 0, 0, 0)), null, false, "CYNOTIA.Mgr.Dom/Rsc.Manager.resx", "GlobalizationManager.cs,182", null, null, "Թp:" }
                });
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Removes rows by the Key values Up inserted, so Down undoes exactly this migration's
            // seeding.
            migrationBuilder.DeleteData(
                table: "Resources",
                keyColumn: "Key",
                keyValue: "planning.pack-net-weight");

            migrationBuilder.DeleteData(
                table: "Resources",
                keyColumn: "Key",
                keyValue: "planning.pack-tare-weight");

            // Dropping the columns discards any weights stored in them since Up ran.
            migrationBuilder.DropColumn(
                name: "NetWeight",
                table: "ShippingPackages");

            migrationBuilder.DropColumn(
                name: "TareWeight",
                table: "ShippingPackages");
        }
    }
}
