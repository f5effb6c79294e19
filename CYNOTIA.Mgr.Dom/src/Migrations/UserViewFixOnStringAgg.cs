/*
 * Rebuilds the UserView SQL view so each user gets one row with their group names, plus counts and
 * comma-separated lists of the areas and zones assigned to them. Up drops and recreates the view,
 * and Down drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20250612043600_UserViewFixOnStringAgg")]
    public partial class UserViewFixOnStringAgg : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // GO splits the script into batches, because CREATE VIEW must start its own batch.
            // Casting to VARCHAR(MAX) lets STRING_AGG results pass 8000 bytes. Joining both areas
            // and zones multiplies rows: 2 areas and 3 zones give 6 rows, and DISTINCT keeps the
            // counts at 2 and 3.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[UserView]
            GO

            CREATE VIEW [dbo].[UserView]
            AS
            SELECT
                u.Id,
                u.UserName,
                u.Active,
                u.UserImageUrl,
                g.Name AS ""Group"",
                ug.Name AS UserGroup,
                COUNT(DISTINCT a.Id) AS AreaCount,
                COUNT(DISTINCT z.Id) AS ZoneCount,
                STRING_AGG(CAST(a.Name AS VARCHAR(MAX)), ',') AS UserAreas,
                STRING_AGG(CAST(z.Name AS VARCHAR(MAX)), ',') AS UserZones
            FROM dbo.Users AS u
            LEFT JOIN dbo.Groups AS g ON g.Id = u.GroupId
            LEFT JOIN dbo.UserGroups AS ug ON ug.Id = u.UserGroupId
            LEFT JOIN dbo.UserAreas AS ua ON ua.UserId = u.Id
            LEFT JOIN dbo.Areas AS a ON a.Id = ua.AreaId
            LEFT JOIN dbo.UserZones AS uz ON uz.UserId = u.Id
            LEFT JOIN dbo.Zones AS z ON z.Id = uz.ZoneId
            GROUP BY u.Id, u.UserName, u.Active, u.UserImageUrl, g.Name, ug.Name
            GO
            ");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Afterwards no UserView exists at all.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[UserView]
            GO");
        }
    }
}
