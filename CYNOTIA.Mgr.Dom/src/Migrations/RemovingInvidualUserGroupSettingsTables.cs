/*
 * Entity Framework Core migration for ManagerContext that deletes five user-group settings tables,
 * then indexes ItemMetadata.ItemAliasId and ties that column to ItemAliases. The steps run in the
 * order written, so the index exists before the foreign key is added.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20230921235729_RemovingInvidualUserGroupSettingsTables")]
    public partial class RemovingInvidualUserGroupSettingsTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each drop removes the table together with any rows it holds, and this migration
            // copies none of that data elsewhere.
            migrationBuilder.DropTable(
                name: "UserGroupInvMoveSettings");

            migrationBuilder.DropTable(
                name: "UserGroupInvPullSettings");

            migrationBuilder.DropTable(
                name: "UserGroupInvPutSettings");

            migrationBuilder.DropTable(
                name: "UserGroupPackingSettings");

            migrationBuilder.DropTable(
                name: "UserGroupReplenSettings");

            // Indexing the referencing column speeds the lookups that checks on the new foreign
            // key rely on.
            migrationBuilder.CreateIndex(
                name: "IX_ItemMetadata_ItemAliasId",
                table: "ItemMetadata",
                column: "ItemAliasId");

            // No delete behaviour is passed, so the library default applies, and each ItemAliasId
            // value must match an existing ItemAliases Id.
            migrationBuilder.AddForeignKey(
                name: "FK_ItemMetadata_ItemAliases_ItemAliasId",
                table: "ItemMetadata",
                column: "ItemAliasId",
                principalTable: "ItemAliases",
                principalColumn: "Id");
        }
    }
}
