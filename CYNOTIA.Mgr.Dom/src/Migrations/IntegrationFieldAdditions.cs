/*
 * Reverses the integration-field schema changes when this migration is rolled back through Entity
 * Framework Core's migration runner. Down drops the foreign key, the IntegrationStatus table and
 * its index on ShippingInfos, then the added columns on ShippingInfos and OrderHeaders. It renames
 * ShippingNotes back to Notes and returns three length-limited text columns to nvarchar(max). The
 * steps run in order, so constraints and indexes are removed before the objects they depend on.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class IntegrationFieldAdditions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key comes off first because the next step drops the IntegrationStatus
            // table it references, and SQL Server won't drop a table that a foreign key constraint
            // still points at.
            migrationBuilder.DropForeignKey(
                name: "FK_ShippingInfos_IntegrationStatus_IntegrationStatusId",
                table: "ShippingInfos");

            migrationBuilder.DropTable(
                name: "IntegrationStatus");

            // This index covers IntegrationStatusId, so it has to be gone before that column is
            // dropped further down; SQL Server rejects dropping a column an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_ShippingInfos_IntegrationStatusId",
                table: "ShippingInfos");

            // Each DropColumn discards the column's stored values, so rolling back and then
            // reapplying the migration brings the column back empty.
            migrationBuilder.DropColumn(
                name: "AddressValidationMessage",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "AddressValidationStatus",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ExternalFulfillmentId",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ExternalShippingId",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "GiftMessage",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "IntegrationJsonBlob",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "IntegrationMessage",
                table: "ShippingInfos");

            // This column could only be dropped once its foreign key and index were removed
            // earlier in this method.
            migrationBuilder.DropColumn(
                name: "IntegrationStatusId",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "InternalField1",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "InternalField2",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "InternalField3",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "InternalField4",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "LocalPickupDateTime",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "LocalPickupSpot",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ShipmentType",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ShippedDateTime",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ShippingService",
                table: "ShippingInfos");

            migrationBuilder.DropColumn(
                name: "ShippingSystem",
                table: "ShippingInfos");

            // These three columns belong to OrderHeaders, not ShippingInfos, and are independent
            // of the integration status constraint.
            migrationBuilder.DropColumn(
                name: "HostSystem",
                table: "OrderHeaders");

            migrationBuilder.DropColumn(
                name: "InternalNotes",
                table: "OrderHeaders");

            migrationBuilder.DropColumn(
                name: "SalesChannel",
                table: "OrderHeaders");

            // A rename rather than a drop, so existing note text survives under the old column
            // name.
            migrationBuilder.RenameColumn(
                name: "ShippingNotes",
                table: "ShippingInfos",
                newName: "Notes");

            // Going from nvarchar(60) to nvarchar(max) only widens the column, so no stored value
            // can be truncated; the old* arguments describe the column as it stands before this
            // step.
            migrationBuilder.AlterColumn<string>(
                name: "SingleBoxTrackingNumber",
                table: "ShippingInfos",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(60)",
                oldMaxLength: 60,
                oldNullable: true);

            // Same widening as above, from nvarchar(100) to nvarchar(max), keeping the column
            // nullable.
            migrationBuilder.AlterColumn<string>(
                name: "ShippingCarrier",
                table: "ShippingInfos",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(100)",
                oldMaxLength: 100,
                oldNullable: true);

            // Same widening again, from nvarchar(140) to nvarchar(max); all existing values fit
            // unchanged.
            migrationBuilder.AlterColumn<string>(
                name: "ShipMethod",
                table: "ShippingInfos",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(140)",
                oldMaxLength: 140,
                oldNullable: true);
        }
    }
}
