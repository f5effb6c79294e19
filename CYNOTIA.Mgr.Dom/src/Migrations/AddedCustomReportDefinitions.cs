#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations;

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20231011005342_AddedCustomReportDefinitions")]
public partial class AddedCustomReportDefinitions : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
        => migrationBuilder.CreateTable(
            "CustomReportDefinitions",
            table =>
            new
            {
                Id = table
                    .Column<int>("int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                Name = table.Column<string>("nvarchar(100)", maxLength: 100, nullable: false),
                SettingsGuid = table.Column<string>("nvarchar(450)", maxLength: 450, nullable: true),
                SettingsName = table.Column<string>("nvarchar(100)", maxLength: 100, nullable: true),
                IsDelete = table.Column<bool>("bit", nullable: false),
                SystemNotes = table.Column<string>("nvarchar(max)", nullable: false),
                Timestamp = table.Column<Guid>("uniqueidentifier", nullable: false),
                CreatedBySsUser = table.Column<string>("nvarchar(max)", nullable: false),
                CreatedDate = table.Column<DateTime>("datetime2", nullable: false),
                ModifiedDate = table.Column<DateTime>("datetime2", nullable: false),
                Configuration = table.Column<string>("nvarchar(max)", nullable: true),
                QueryConfiguration = table.Column<string>("nvarchar(max)", nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_CustomReportDefinitions", x => x.Id));

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
        => migrationBuilder.DropTable("CustomReportDefinitions");
}
