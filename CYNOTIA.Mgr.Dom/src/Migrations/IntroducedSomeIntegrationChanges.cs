/*
 * Schema migration that renames IntegrationDefinitions.Name to Key and adds a required Uid GUID
 * column to IntegrationAppConnections, with Down undoing both in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20250728204604_IntroducedSomeIntegrationChanges")]
    public partial class IntroducedSomeIntegrationChanges : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps the stored values, so existing names carry over into Key.
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "IntegrationDefinitions",
                newName: "Key");

            // The column is non-nullable, so a default is needed to fill rows already in the
            // table.
            migrationBuilder.AddColumn<Guid>(
                name: "Uid",
                table: "IntegrationAppConnections",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping Uid discards its stored values; a later Up does not restore them.
            migrationBuilder.DropColumn(
                name: "Uid",
                table: "IntegrationAppConnections");

            // Runs after the drop, so Down mirrors Up in reverse order.
            migrationBuilder.RenameColumn(
                name: "Key",
                table: "IntegrationDefinitions",
                newName: "Name");
        }
    }
}
