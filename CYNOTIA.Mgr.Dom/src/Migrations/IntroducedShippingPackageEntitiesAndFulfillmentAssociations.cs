/*
 * Creates a join table linking fulfillments to shipping packages, with its own identity key, a
 * status and created/updated timestamps, and seeds one row into the examples table. Up builds the
 * table with two foreign keys and two indexes, then inserts the seed row. Down drops the table and
 * deletes that row by its fixed key. The referenced fulfillment and shipping package tables must
 * already exist when Up runs.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260402224925_IntroducedShippingPackageEntitiesAndFulfillmentAssociations")]
    public partial class IntroducedShippingPackageEntitiesAndFulfillmentAssociations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "foFulfillmentShippingPkg",
                columns: table => new
                {
                    FulfillmentShippingPkgId = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Status = table.Column<int>(type: "int", nullable: false),
                    FulfillmentId = table.Column<int>(type: "int", nullable: false),
                    ShippingPackageId = table.Column<int>(type: "int", nullable: false),
                    CreatedDateTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    UpdatedDateTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_foFulfillmentShippingPkg", x => x.FulfillmentShippingPkgId);
                    // With NoAction, deleting a fulfillment that still has link rows here fails in
                    // the database instead of cascading, so link rows must be removed first; the
                    // shipping package key below works the same way.
                    table.ForeignKey(
                        name: "FK_foFulfillmentShippingPkg_foFulfillments_FulfillmentId",
                        column: x => x.FulfillmentId,
                        principalTable: "foFulfillments",
                        principalColumn: "FulfillmentId",
                        onDelete: ReferentialAction.NoAction);
                    table.ForeignKey(
                        name: "FK_foFulfillmentShippingPkg_foShippingPkg_ShippingPackageId",
                        column: x => x.ShippingPackageId,
                        principalTable: "foShippingPkg",
                        principalColumn: "ShippingPackageId",
                        onDelete: ReferentialAction.NoAction);
                });

            // The row has the fixed key -1, which Down uses to delete exactly this row and nothing
            // else.
            migrationBuilder.InsertData(
                table: "_examples",
                columns: new[] { "ExampleId", "AdditionalInformation", "CreatedDateTime", "Description", "Label", "MyDate", "MyEnum", "MyNumber", "MyString", "UpdatedDateTime" },
                values: new object[] { -1, null, new DateTimeOffset(new DateTime(2026, 4, 2, 22, 49, 23, 768, DateTimeKind.Unspecified).AddTicks(30), new TimeSpan(0, 0, 0, 0, 0)), "For Migration $(BatchID)", "Seeded Example", new DateTime(2026, 4, 2, 0, 0, 0, 0, DateTimeKind.Unspecified), 3, 39.260001, "Generated", new DateTimeOffset(new DateTime(2026, 4, 2, 22, 49, 23, 768, DateTimeKind.Unspecified).AddTicks(30), new TimeSpan(0, 0, 0, 0, 0)) });

            // The filter keeps rows whose Status is in the listed values out of the index, so only
            // the other rows must have unique pairs. Two rows for fulfillment 5 and package 9 are
            // allowed if one has Status 4 and the other Status 1, but a second Status 1 row for
            // that pair is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_foFulfillmentShippingPkg_FulfillmentId_ShippingPackageId",
                table: "foFulfillmentShippingPkg",
                columns: new[] { "FulfillmentId", "ShippingPackageId" },
                unique: true,
                filter: "[Status] not in (4, 11, 12, 13)");

            // The composite index leads with FulfillmentId and leaves out filtered rows, so
            // lookups by package alone need this index.
            migrationBuilder.CreateIndex(
                name: "IX_foFulfillmentShippingPkg_ShippingPackageId",
                table: "foFulfillmentShippingPkg",
                column: "ShippingPackageId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its foreign keys and indexes.
            migrationBuilder.DropTable(
                name: "foFulfillmentShippingPkg");

            migrationBuilder.DeleteData(
                table: "_examples",
                keyColumn: "ExampleId",
                keyValue: -1);
        }
    }
}
