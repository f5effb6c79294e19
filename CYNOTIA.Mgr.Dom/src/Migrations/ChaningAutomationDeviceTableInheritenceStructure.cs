/*
 * Moves the unmanned mobile device table and the Modbus log table into the Mgr schema, renames the
 * log table and both key columns, and rebuilds the foreign key between the two tables. Down undoes
 * each step in mirrored order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20250922195323_ChaningAutomationDeviceTableInheritenceStructure")]
public partial class ChaningAutomationDeviceTableInheritenceStructure : Migration
{
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		// The old key points at the device key column and carries the old table name, so it is
		// removed before either changes and re-created at the end.
		migrationBuilder.DropForeignKey(
			name: "FK_MODBUS_LOG_UNMANNED_MOBILE_DEVICE_UNMANNED_MOBILE_DEVICE_ID",
			table: "MODBUS_LOG");

		// The schema must exist before any table can move into it.
		migrationBuilder.EnsureSchema(
			name: "Mgr");

		// Keeping the same name with a new schema only moves the table into Mgr.
		migrationBuilder.RenameTable(
			name: "UNMANNED_MOBILE_DEVICE",
			newName: "UNMANNED_MOBILE_DEVICE",
			newSchema: "Mgr");

		// The schema must be given here because the table now lives in Mgr after the previous
		// step.
		migrationBuilder.RenameColumn(
			name: "UNMANNED_MOBILE_DEVICE_ID",
			table: "UNMANNED_MOBILE_DEVICE",
			schema: "Mgr",
			newName: "AUTOMATION_DEVICE_ID");

		migrationBuilder.RenameTable(
			name: "MODBUS_LOG",
			newName: "MODBUS_LOGBOOK_ENTRY",
			newSchema: "Mgr");

		migrationBuilder.RenameColumn(
			name: "MODBUS_LOG_ID",
			table: "MODBUS_LOGBOOK_ENTRY",
			schema: "Mgr",
			newName: "MODBUS_LOGBOOK_ENTRY_ID");

		// The log's own column keeps its name while the key targets the renamed
		// AUTOMATION_DEVICE_ID, and deleting a device still deletes its logbook entries.
		migrationBuilder.AddForeignKey(
			name: "FK_MODBUS_LOGBOOK_ENTRY_UNMANNED_MOBILE_DEVICE_UNMANNED_MOBILE_DEVICE_ID",
			table: "MODBUS_LOGBOOK_ENTRY",
			schema: "Mgr",
			column: "UNMANNED_MOBILE_DEVICE_ID",
			principalTable: "UNMANNED_MOBILE_DEVICE",
			principalColumn: "AUTOMATION_DEVICE_ID",
			principalSchema: "Mgr",
			onDelete: ReferentialAction.Cascade);
	}

	/// <inheritdoc />
	protected override void Down(MigrationBuilder migrationBuilder)
	{
		migrationBuilder.DropForeignKey(
			name: "FK_MODBUS_LOGBOOK_ENTRY_UNMANNED_MOBILE_DEVICE_UNMANNED_MOBILE_DEVICE_ID",
			table: "MODBUS_LOGBOOK_ENTRY",
			schema: "Mgr");

		// Each table moves back to the default schema before its column is renamed, so the column
		// renames name no schema.
		migrationBuilder.RenameTable(
			name: "UNMANNED_MOBILE_DEVICE",
			schema: "Mgr",
			newName: "UNMANNED_MOBILE_DEVICE");

		migrationBuilder.RenameColumn(
			name: "AUTOMATION_DEVICE_ID",
			table: "UNMANNED_MOBILE_DEVICE",
			newName: "UNMANNED_MOBILE_DEVICE_ID");

		migrationBuilder.RenameTable(
			name: "MODBUS_LOGBOOK_ENTRY",
			schema: "Mgr",
			newName: "MODBUS_LOG");

		migrationBuilder.RenameColumn(
			name: "MODBUS_LOGBOOK_ENTRY_ID",
			table: "MODBUS_LOG",
			newName: "MODBUS_LOG_ID");

		migrationBuilder.AddForeignKey(
			name: "FK_MODBUS_LOG_UNMANNED_MOBILE_DEVICE_UNMANNED_MOBILE_DEVICE_ID",
			table: "MODBUS_LOG",
			column: "UNMANNED_MOBILE_DEVICE_ID",
			principalTable: "UNMANNED_MOBILE_DEVICE",
			principalColumn: "UNMANNED_MOBILE_DEVICE_ID",
			onDelete: ReferentialAction.Cascade);
	}
}
