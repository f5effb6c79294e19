/*
 * Reverses this migration by removing the foreign key and index that link ItemMetadata to
 * ItemAliases, then recreating five per-user-group settings tables (inventory move, pull, put,
 * packing and replenishment). Each recreated table is keyed by UserGroupId, cascades from
 * UserGroups, and gets a nonclustered index on that same column. Only the schema comes back: no
 * rows are inserted, so the restored tables start empty. EF Core runs this method when the
 * database is rolled back to the migration before this one.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class RemovingInvidualUserGroupSettingsTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The ItemMetadata foreign key to ItemAliases is dropped before its index, so this
            // step stays ahead of the index removal below. Both are named by their EF Core
            // conventional names, so these drops succeed only if those exact names exist in the
            // database.
            migrationBuilder.DropForeignKey(
                name: "FK_ItemMetadata_ItemAliases_ItemAliasId",
                table: "ItemMetadata");

            // Removing this index leaves ItemMetadata.ItemAliasId unindexed, though the column
            // itself is not touched here.
            migrationBuilder.DropIndex(
                name: "IX_ItemMetadata_ItemAliasId",
                table: "ItemMetadata");

            // The column layout repeats across all five tables: a UserGroupId key, a set of
            // non-null bit flags, and shared audit columns (DateTimeStamp, UniqueId, EnTrace,
            // TraceDescription, TraceDateTime). RecordTransUserId appears in the move, pull and
            // put tables but not in packing or replenishment. TraceDescription is the only
            // nullable column, so any insert must give a value for every other column because none
            // has a database default.
            migrationBuilder.CreateTable(
                name: "UserGroupInvMoveSettings",
                columns: table => new
                {
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    EnOverPromptLocId = table.Column<bool>(type: "bit", nullable: false),
                    DateTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EnSuggFromLocIdInInvMove = table.Column<bool>(type: "bit", nullable: false),
                    EnMoveMerge = table.Column<bool>(type: "bit", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    RecordTransUserId = table.Column<int>(type: "int", nullable: false),
                    EnRecPriSorting = table.Column<bool>(type: "bit", nullable: false),
                    EnTrace = table.Column<bool>(type: "bit", nullable: false),
                    TraceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TraceDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // With UserGroupId as the primary key, a user group can own at most one row in
                    // this table. For example, a second insert with UserGroupId 7 fails on
                    // PK_UserGroupInvMoveSettings.
                    table.PrimaryKey("PK_UserGroupInvMoveSettings", x => x.UserGroupId);
                    // The cascade means that deleting UserGroups row Id 7 also deletes the row
                    // with UserGroupId 7 here. The same rule holds for the other four tables
                    // below, so a group's settings never outlive the group.
                    table.ForeignKey(
                        name: "FK_UserGroupInvMoveSettings_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The pull-settings table has the same shape as the move table above and differs only
            // in its three behaviour flags.
            migrationBuilder.CreateTable(
                name: "UserGroupInvPullSettings",
                columns: table => new
                {
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    EnRestrictSourceIdSelectionUsingDevToolTimeout = table.Column<bool>(type: "bit", nullable: false),
                    DateTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EnPrompDetailPick = table.Column<bool>(type: "bit", nullable: false),
                    EnMergeInvPullSourceId = table.Column<bool>(type: "bit", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    RecordTransUserId = table.Column<int>(type: "int", nullable: false),
                    EnToAltNumPromptLocId = table.Column<bool>(type: "bit", nullable: false),
                    EnTrace = table.Column<bool>(type: "bit", nullable: false),
                    TraceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TraceDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // This key is again one row per user group, and it is what the foreign key
                    // below refers to from the UserGroupId column.
                    table.PrimaryKey("PK_UserGroupInvPullSettings", x => x.UserGroupId);
                    table.ForeignKey(
                        name: "FK_UserGroupInvPullSettings_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The put-settings flags are named as warnings rather than with the En prefix, but
            // they are stored the same way, as non-null bit columns.
            migrationBuilder.CreateTable(
                name: "UserGroupInvPutSettings",
                columns: table => new
                {
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    ARecordMergedWarning = table.Column<bool>(type: "bit", nullable: false),
                    DateTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CarrierCompleteWarning = table.Column<bool>(type: "bit", nullable: false),
                    CarrierRejectWarning = table.Column<bool>(type: "bit", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    RecordTransUserId = table.Column<int>(type: "int", nullable: false),
                    DiffPackTypeSuggestWarning = table.Column<bool>(type: "bit", nullable: false),
                    EnTrace = table.Column<bool>(type: "bit", nullable: false),
                    TraceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TraceDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // A single-column key on UserGroupId makes the relationship with UserGroups
                    // one-to-one, as in the other settings tables.
                    table.PrimaryKey("PK_UserGroupInvPutSettings", x => x.UserGroupId);
                    table.ForeignKey(
                        name: "FK_UserGroupInvPutSettings_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table carries the most flags of the five (eleven En columns) and, unlike the
            // first three, has no RecordTransUserId column.
            migrationBuilder.CreateTable(
                name: "UserGroupPackingSettings",
                columns: table => new
                {
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    EnTaskMove = table.Column<bool>(type: "bit", nullable: false),
                    EnUnitIdEditable = table.Column<bool>(type: "bit", nullable: false),
                    EnCloseUnitPrompt = table.Column<bool>(type: "bit", nullable: false),
                    DateTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EnSuggMaxPackInv = table.Column<bool>(type: "bit", nullable: false),
                    EnMaxPackInvError = table.Column<bool>(type: "bit", nullable: false),
                    EnPrintUnitLabel = table.Column<bool>(type: "bit", nullable: false),
                    EnPackDimensionCapture = table.Column<bool>(type: "bit", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EnUnitTypeEditable = table.Column<bool>(type: "bit", nullable: false),
                    EnFpCaptureMode = table.Column<bool>(type: "bit", nullable: false),
                    EnScanToFpDropOff = table.Column<bool>(type: "bit", nullable: false),
                    EnPackQtyConfirm = table.Column<bool>(type: "bit", nullable: false),
                    EnTrace = table.Column<bool>(type: "bit", nullable: false),
                    TraceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TraceDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key and the cascading foreign key below follow the same
                    // one-row-per-group rule as the earlier tables.
                    table.PrimaryKey("PK_UserGroupPackingSettings", x => x.UserGroupId);
                    table.ForeignKey(
                        name: "FK_UserGroupPackingSettings_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The replenishment table has the fewest columns of the five and, like packing, has no
            // RecordTransUserId.
            migrationBuilder.CreateTable(
                name: "UserGroupReplenSettings",
                columns: table => new
                {
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    EnDisregardReplenDestLocIdVol = table.Column<bool>(type: "bit", nullable: false),
                    DateTimeStamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EnMoveUseOrigPackLoc = table.Column<bool>(type: "bit", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EnFromAltNumPromptLocId = table.Column<bool>(type: "bit", nullable: false),
                    EnTrace = table.Column<bool>(type: "bit", nullable: false),
                    TraceDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TraceDateTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // This key completes the set: each of the five tables is keyed by UserGroupId
                    // alone.
                    table.PrimaryKey("PK_UserGroupReplenSettings", x => x.UserGroupId);
                    table.ForeignKey(
                        name: "FK_UserGroupReplenSettings_UserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "UserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The indexes are created only after all five tables exist, because each CreateIndex
            // targets a table made above. The SqlServer:Clustered annotation set to false makes
            // each one a nonclustered index over the same column that the primary key already
            // covers.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroupInvMoveSettings_UserGroupId",
                table: "UserGroupInvMoveSettings",
                column: "UserGroupId")
                .Annotation("SqlServer:Clustered", false);

            // This is the same nonclustered UserGroupId index as above, here for the pull-settings
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroupInvPullSettings_UserGroupId",
                table: "UserGroupInvPullSettings",
                column: "UserGroupId")
                .Annotation("SqlServer:Clustered", false);

            // The put-settings table gets a matching nonclustered index on UserGroupId.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroupInvPutSettings_UserGroupId",
                table: "UserGroupInvPutSettings",
                column: "UserGroupId")
                .Annotation("SqlServer:Clustered", false);

            // The packing-settings table gets a matching nonclustered index on UserGroupId.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroupPackingSettings_UserGroupId",
                table: "UserGroupPackingSettings",
                column: "UserGroupId")
                .Annotation("SqlServer:Clustered", false);

            // This is the last of the five indexes, one per recreated table. After it runs, every
            // table has both its primary key and this separate index on UserGroupId.
            migrationBuilder.CreateIndex(
                name: "IX_UserGroupReplenSettings_UserGroupId",
                table: "UserGroupReplenSettings",
                column: "UserGroupId")
                .Annotation("SqlServer:Clustered", false);
        }
    }
}
