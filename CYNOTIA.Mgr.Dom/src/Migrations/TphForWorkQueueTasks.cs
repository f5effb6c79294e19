/*
 * Moves the task rows of ManagerContext's CycleCountTasks table into a table named WorkQueueTasks.
 * Up renames the table and its indexes, lets LocationId hold null, and adds two nullable
 * ReplenishmentTask_ columns, each with its own index and foreign key. The ReplenishmentTask_
 * prefix matches the pattern EF Core uses when two entity types share one table and each maps a
 * same-named property to its own column. Down undoes the steps in reverse and restores the old
 * names and the required LocationId.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240517221238_TphForWorkQueueTasks")]
    public partial class TphForWorkQueueTasks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four foreign keys are dropped before the rename because their constraint names
            // embed CycleCountTasks. They are re-added under WorkQueueTasks names once the table
            // has been renamed.
            migrationBuilder.DropForeignKey(
                name: "FK_CycleCountTasks_CycleCountsPerformed_ParentCountId",
                table: "CycleCountTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_CycleCountTasks_Devices_DeviceId",
                table: "CycleCountTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_CycleCountTasks_ItemMasters_ItemMasterId",
                table: "CycleCountTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_CycleCountTasks_Locations_LocationId",
                table: "CycleCountTasks");

            // RenameTable does not rename the primary key constraint. Dropping it here and
            // re-adding it after the rename gives it the PK_WorkQueueTasks name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_CycleCountTasks",
                table: "CycleCountTasks");

            // Renaming keeps every existing row and Id, so cycle count tasks already stored carry
            // over into the new table.
            migrationBuilder.RenameTable(
                name: "CycleCountTasks",
                newName: "WorkQueueTasks");

            // The five existing indexes are renamed rather than recreated, so their contents are
            // kept and only their names follow the new table name.
            migrationBuilder.RenameIndex(
                name: "IX_CycleCountTasks_ParentCountId",
                table: "WorkQueueTasks",
                newName: "IX_WorkQueueTasks_ParentCountId");

            migrationBuilder.RenameIndex(
                name: "IX_CycleCountTasks_LocationId",
                table: "WorkQueueTasks",
                newName: "IX_WorkQueueTasks_LocationId");

            migrationBuilder.RenameIndex(
                name: "IX_CycleCountTasks_ItemMasterId",
                table: "WorkQueueTasks",
                newName: "IX_WorkQueueTasks_ItemMasterId");

            migrationBuilder.RenameIndex(
                name: "IX_CycleCountTasks_Group",
                table: "WorkQueueTasks",
                newName: "IX_WorkQueueTasks_Group");

            migrationBuilder.RenameIndex(
                name: "IX_CycleCountTasks_DeviceId",
                table: "WorkQueueTasks",
                newName: "IX_WorkQueueTasks_DeviceId");

            // LocationId becomes optional, so a row may be stored without a location. The existing
            // values are not changed.
            migrationBuilder.AlterColumn<int>(
                name: "LocationId",
                table: "WorkQueueTasks",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Both new columns are nullable, so rows already in the table get null here instead of
            // needing a default value.
            migrationBuilder.AddColumn<int>(
                name: "ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ReplenishmentTask_LocationId",
                table: "WorkQueueTasks",
                type: "int",
                nullable: true);

            // The key is re-added on the same Id column, so only its name changes.
            migrationBuilder.AddPrimaryKey(
                name: "PK_WorkQueueTasks",
                table: "WorkQueueTasks",
                column: "Id");

            // Indexes are created on the two new foreign key columns, matching the index that each
            // older foreign key column already has.
            migrationBuilder.CreateIndex(
                name: "IX_WorkQueueTasks_ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks",
                column: "ReplenishmentTask_ItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkQueueTasks_ReplenishmentTask_LocationId",
                table: "WorkQueueTasks",
                column: "ReplenishmentTask_LocationId");

            // The first three foreign keys come back with the same columns and principals as
            // before. They set no onDelete, so the default NoAction applies.
            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_CycleCountsPerformed_ParentCountId",
                table: "WorkQueueTasks",
                column: "ParentCountId",
                principalTable: "CycleCountsPerformed",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_Devices_DeviceId",
                table: "WorkQueueTasks",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_ItemMasters_ItemMasterId",
                table: "WorkQueueTasks",
                column: "ItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id");

            // This key cascades, while the one on ItemMasterId does not. For example, deleting
            // ItemMaster 7 removes rows whose ReplenishmentTask_ItemMasterId is 7. However, the
            // database rejects the delete while any row still has ItemMasterId 7.
            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_ItemMasters_ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks",
                column: "ReplenishmentTask_ItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // LocationId keeps the cascade delete it had before, so deleting a Location removes
            // every task row that points to it through this column.
            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_Locations_LocationId",
                table: "WorkQueueTasks",
                column: "LocationId",
                principalTable: "Locations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The replenishment location key has no cascade. A Location still referenced through
            // this column cannot be deleted until those rows change.
            migrationBuilder.AddForeignKey(
                name: "FK_WorkQueueTasks_Locations_ReplenishmentTask_LocationId",
                table: "WorkQueueTasks",
                column: "ReplenishmentTask_LocationId",
                principalTable: "Locations",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops all six foreign keys first, including the two added by Up, because their
            // names and columns are about to change or disappear.
            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_CycleCountsPerformed_ParentCountId",
                table: "WorkQueueTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_Devices_DeviceId",
                table: "WorkQueueTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_ItemMasters_ItemMasterId",
                table: "WorkQueueTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_ItemMasters_ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_Locations_LocationId",
                table: "WorkQueueTasks");

            migrationBuilder.DropForeignKey(
                name: "FK_WorkQueueTasks_Locations_ReplenishmentTask_LocationId",
                table: "WorkQueueTasks");

            // The key is dropped so it can be re-added as PK_CycleCountTasks after the table is
            // renamed back.
            migrationBuilder.DropPrimaryKey(
                name: "PK_WorkQueueTasks",
                table: "WorkQueueTasks");

            // The indexes on the ReplenishmentTask_ columns are removed before the columns they
            // cover are dropped.
            migrationBuilder.DropIndex(
                name: "IX_WorkQueueTasks_ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks");

            migrationBuilder.DropIndex(
                name: "IX_WorkQueueTasks_ReplenishmentTask_LocationId",
                table: "WorkQueueTasks");

            // Dropping these columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "ReplenishmentTask_ItemMasterId",
                table: "WorkQueueTasks");

            migrationBuilder.DropColumn(
                name: "ReplenishmentTask_LocationId",
                table: "WorkQueueTasks");

            // This runs after the extra columns are gone, so the table returns to its earlier name
            // with its earlier set of columns.
            migrationBuilder.RenameTable(
                name: "WorkQueueTasks",
                newName: "CycleCountTasks");

            migrationBuilder.RenameIndex(
                name: "IX_WorkQueueTasks_ParentCountId",
                table: "CycleCountTasks",
                newName: "IX_CycleCountTasks_ParentCountId");

            migrationBuilder.RenameIndex(
                name: "IX_WorkQueueTasks_LocationId",
                table: "CycleCountTasks",
                newName: "IX_CycleCountTasks_LocationId");

            migrationBuilder.RenameIndex(
                name: "IX_WorkQueueTasks_ItemMasterId",
                table: "CycleCountTasks",
                newName: "IX_CycleCountTasks_ItemMasterId");

            migrationBuilder.RenameIndex(
                name: "IX_WorkQueueTasks_Group",
                table: "CycleCountTasks",
                newName: "IX_CycleCountTasks_Group");

            migrationBuilder.RenameIndex(
                name: "IX_WorkQueueTasks_DeviceId",
                table: "CycleCountTasks",
                newName: "IX_CycleCountTasks_DeviceId");

            // LocationId becomes required again. A defaultValue of 0 is given for rows that lack a
            // value when the column turns non-nullable.
            migrationBuilder.AlterColumn<int>(
                name: "LocationId",
                table: "CycleCountTasks",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // The key is restored under its old name on the same Id column.
            migrationBuilder.AddPrimaryKey(
                name: "PK_CycleCountTasks",
                table: "CycleCountTasks",
                column: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_CycleCountTasks_CycleCountsPerformed_ParentCountId",
                table: "CycleCountTasks",
                column: "ParentCountId",
                principalTable: "CycleCountsPerformed",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_CycleCountTasks_Devices_DeviceId",
                table: "CycleCountTasks",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_CycleCountTasks_ItemMasters_ItemMasterId",
                table: "CycleCountTasks",
                column: "ItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id");

            // Only four foreign keys are restored, the ones CycleCountTasks had before Up ran.
            // LocationId regains its cascade delete.
            migrationBuilder.AddForeignKey(
                name: "FK_CycleCountTasks_Locations_LocationId",
                table: "CycleCountTasks",
                column: "LocationId",
                principalTable: "Locations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
