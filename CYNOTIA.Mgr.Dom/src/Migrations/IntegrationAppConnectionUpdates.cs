/*
 * Removes eight Auth-prefixed columns from the IntegrationAppConnections table as an Entity
 * Framework Core migration for ManagerContext, and puts them back on rollback. Up issues one
 * DropColumn per column. Down issues the matching AddColumn calls in the same order, so Up
 * followed by Down restores the table's shape but not its values.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20251215222121_IntegrationAppConnectionUpdates")]
    public partial class IntegrationAppConnectionUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each DropColumn discards that column's stored values. Nothing here copies them
            // elsewhere first, so this data is gone once Up runs.
            migrationBuilder.DropColumn(
                name: "AuthAccessToken",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthAccessTokenExpiresUtc",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthApiKey",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthIssuedUtc",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthIssuer",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthRefreshToken",
                table: "IntegrationAppConnections");

            migrationBuilder.DropColumn(
                name: "AuthRefreshTokenExpiresUtc",
                table: "IntegrationAppConnections");

            // This is the last of the eight drops. For rollback to return the table to its earlier
            // shape, Down must re-add each column dropped here under the same name.
            migrationBuilder.DropColumn(
                name: "AuthScope",
                table: "IntegrationAppConnections");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every restored column is nullable and has no default value. This lets AddColumn
            // succeed on a table that already has rows, because existing rows simply get null.
            migrationBuilder.AddColumn<string>(
                name: "AuthAccessToken",
                table: "IntegrationAppConnections",
                type: "nvarchar(max)",
                nullable: true);

            // The timestamp columns come back as datetime2 holding DateTime values, and the text
            // columns come back as nvarchar(max).
            migrationBuilder.AddColumn<DateTime>(
                name: "AuthAccessTokenExpiresUtc",
                table: "IntegrationAppConnections",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AuthApiKey",
                table: "IntegrationAppConnections",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "AuthIssuedUtc",
                table: "IntegrationAppConnections",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AuthIssuer",
                table: "IntegrationAppConnections",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AuthRefreshToken",
                table: "IntegrationAppConnections",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "AuthRefreshTokenExpiresUtc",
                table: "IntegrationAppConnections",
                type: "datetime2",
                nullable: true);

            // After rollback, all eight columns exist again but hold null in every existing row,
            // so code that reads them must handle null.
            migrationBuilder.AddColumn<string>(
                name: "AuthScope",
                table: "IntegrationAppConnections",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
