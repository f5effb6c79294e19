/*
 * For each table name in _tables, Up adds the Uid column as nullable, backfills it, makes it
 * required and then constrains it, while Down undoes this per table in the reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <summary>
/// Phase 0a, Wave 1: Pattern B pilot. Adds an immutable alpha GUID
/// (<c>uniqueidentifier NOT NULL</c>, backfilled with NEWID() and guarded by a unique constraint)
/// to each table in <c>_tables</c>.
/// </summary>
[DbContext(typeof(ManagerContext))]
[Migration("20260513005325_Phase0aAlphaGuidPatternB")]
public partial class Phase0aAlphaGuidPatternB : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        foreach (var t in _tables)
        {
            // The column starts nullable because existing rows have no value yet, and a NOT NULL
            // column with no default could not be added to a table that already has rows.
            migrationBuilder.AddColumn<Guid>(
                name: "Uid",
                table: t,
                type: "uniqueidentifier",
                nullable: true);

            // Gives every still-null row its own GUID, so the NOT NULL change and the unique
            // constraint that follow can succeed; suppressTransaction false keeps this inside the
            // migration's transaction.
            migrationBuilder.Sql(
                $@"UPDATE [{t}] SET [Uid] = NEWID() WHERE [Uid] IS NULL;",
                suppressTransaction: false);

            // This runs only after the backfill, once no row has a null Uid.
            migrationBuilder.AlterColumn<Guid>(
                name: "Uid",
                table: t,
                type: "uniqueidentifier",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // The name comes from the table name, so for t = "Orders" it is AK_Orders_Uid, and
            // Down must build the same string.
            migrationBuilder.AddUniqueConstraint(
                name: "AK_" + t + "_Uid",
                table: t,
                columns: new[] { "Uid" });
        }
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        foreach (var t in _tables)
        {
            // The constraint is dropped before the column because it depends on that column.
            migrationBuilder.DropUniqueConstraint(name: "AK_" + t + "_Uid", table: t);
            migrationBuilder.DropColumn(name: "Uid", table: t);
        }
    }
}
