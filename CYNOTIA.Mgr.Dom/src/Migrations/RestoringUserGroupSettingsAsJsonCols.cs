/*
 * Entity Framework Core migration that adds five nullable nvarchar(max) string columns to the
 * UserGroups table when applied and drops the same five when reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CYNOTIA.Mgr.Dom.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20230922000035_RestoringUserGroupSettingsAsJsonCols")]
public partial class RestoringUserGroupSettingsAsJsonCols : Migration
{
    /// <summary>
    /// The columns are nullable, so existing UserGroups rows simply get NULL and no default value
    /// is needed.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The returned operation builder is discarded because no further column configuration is
        // chained.
        _ = migrationBuilder.AddColumn<string>(
            name: "InventoryMoveSettings",
            table: "UserGroups",
            type: "nvarchar(max)",
            nullable: true);

        _ = migrationBuilder.AddColumn<string>(
            name: "InventoryPullSettings",
            table: "UserGroups",
            type: "nvarchar(max)",
            nullable: true);

        _ = migrationBuilder.AddColumn<string>(
            name: "InventoryPutSettings",
            table: "UserGroups",
            type: "nvarchar(max)",
            nullable: true);

        _ = migrationBuilder.AddColumn<string>(
            name: "PackingSettings",
            table: "UserGroups",
            type: "nvarchar(max)",
            nullable: true);

        _ = migrationBuilder.AddColumn<string>(
            name: "ReplenSettings",
            table: "UserGroups",
            type: "nvarchar(max)",
            nullable: true);
    }

    /// <summary>
    /// Reverting drops the five columns and permanently loses any values written to them since the
    /// upgrade.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        _ = migrationBuilder.DropColumn(
            name: "InventoryMoveSettings",
            table: "UserGroups");

        _ = migrationBuilder.DropColumn(
            name: "InventoryPullSettings",
            table: "UserGroups");

        _ = migrationBuilder.DropColumn(
            name: "InventoryPutSettings",
            table: "UserGroups");

        _ = migrationBuilder.DropColumn(
            name: "PackingSettings",
            table: "UserGroups");

        // Each dropped name must match a column added in Up, since dropping a column that does not
        // exist makes the rollback fail.
        _ = migrationBuilder.DropColumn(
            name: "ReplenSettings",
            table: "UserGroups");
    }
}
