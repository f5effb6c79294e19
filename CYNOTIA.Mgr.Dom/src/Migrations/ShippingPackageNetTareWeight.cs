using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260702165243_ShippingPackageNetTareWeight")]
    public partial class ShippingPackageNetTareWeight : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rename the existing single weight column (which previously stored the
            // manually-entered total weight) to NetWeight, so that data is preserved.
            migrationBuilder.RenameColumn(
                name: "Weight",
                table: "ShippingPackages",
                newName: "NetWeight");

            // Add TareWeight with default 0 so that existing records can be backfilled
            // in SQL below.
            migrationBuilder.AddColumn<decimal>(
                name: "TareWeight",
                table: "ShippingPackages",
                type: "decimal(18,6)",
                precision: 18,
                scale: 6,
                nullable: false,
                defaultValue: 0m);

            // Calculate the items weight for each package (sum of ItemMasters.ItemWeight
            // multiplied by the quantity of that item in the package) and back-fill:
            //   NetWeight = items weight  (existing rows already have total weight stored;
            //                              the new definition of NetWeight / TareWeight is:
            //                              total = Net + Tare)
            // The previous value is used to calculate TareWeight = previous - items weight,
            // never below zero.
            migrationBuilder.Sql(@"
;WITH ItemSums AS (
    SELECT spi.ShippingPackageId AS PackageId,
           SUM(spi.Quantity * im.ItemWeight) AS ItemsWeight
    FROM ShippingPackageItems spi
    INNER JOIN PickTicketConsolidationLines pcl ON pcl.Id = spi.FulfillableConsolidationLineId
    INNER JOIN ItemMasters im ON im.Id = pcl.ItemMasterId
    GROUP BY spi.ShippingPackageId
)
UPDATE sp
SET TareWeight = CASE WHEN sp.NetWeight - ISNULL(s.ItemsWeight, 0) > 0
                      THEN sp.NetWeight - ISNULL(s.ItemsWeight, 0)
                      ELSE 0 END,
    NetWeight = ISNULL(s.ItemsWeight, 0)
FROM ShippingPackages sp
LEFT JOIN ItemSums s ON s.PackageId = sp.Id;
");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restore the single weight column (TareWeight + NetWeight) by adding the
            // two together back into the original Weight column.
            migrationBuilder.Sql(@"UPDATE ShippingPackages SET NetWeight = NetWeight + TareWeight;");

            // Drop TareWeight only after the UPDATE above has added it into NetWeight; reversing
            // these steps would lose the tare data. The restored total is not always the original
            // value: where Up clamped TareWeight to zero, Down gives the items weight instead. For
            // example, an old Weight of 5 with items weighing 7 became Net 7 and Tare 0, so it
            // comes back as 7. Where the two columns were never clamped, the sum equals the old
            // value, as in an old Weight of 10 with items weighing 7 giving Net 7 and Tare 3.
            migrationBuilder.DropColumn(
                name: "TareWeight",
                table: "ShippingPackages");

            // Renaming rather than dropping and re-adding keeps the summed values, so Weight again
            // holds the single total weight.
            migrationBuilder.RenameColumn(
                name: "NetWeight",
                table: "ShippingPackages",
                newName: "Weight");
        }
    }
}
