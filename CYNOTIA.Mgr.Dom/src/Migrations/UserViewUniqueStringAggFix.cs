/*
 * Replaces the SQL Server view UserView with a per-user summary that lists each user's area and
 * zone names without duplicates. Up drops any existing view and recreates it, while Down only
 * drops it. The GO lines split the script into separate batches, which is needed because CREATE
 * VIEW must be the first statement in its batch.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20250612053155_UserViewUniqueStringAggFix")]
    public partial class UserViewUniqueStringAggFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Counts and name lists come from correlated subqueries, so a user with no links gets
            // a count of 0 and a NULL list. Names are deduplicated before STRING_AGG, so two areas
            // that are both named North give AreaCount 2 but UserAreas "North". The cast to
            // VARCHAR(MAX) lets the joined string grow past 8000 bytes.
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
                (SELECT COUNT(DISTINCT a.Id) FROM dbo.UserAreas ua 
                JOIN dbo.Areas a ON a.Id = ua.AreaId 
                WHERE ua.UserId = u.Id) AS AreaCount,
                (SELECT COUNT(DISTINCT z2.Id) FROM dbo.UserZones uz2 
                JOIN dbo.Zones z2 ON z2.Id = uz2.ZoneId 
                WHERE uz2.UserId = u.Id) AS ZoneCount,
                (SELECT STRING_AGG(CAST(Name AS VARCHAR(MAX)), ',') 
                FROM (SELECT DISTINCT a.Name FROM dbo.UserAreas ua 
                        JOIN dbo.Areas a ON a.Id = ua.AreaId 
                        WHERE ua.UserId = u.Id) AS DistinctAreas(Name)) AS UserAreas,
                (SELECT STRING_AGG(CAST(Name AS VARCHAR(MAX)), ',') 
                FROM (SELECT DISTINCT z2.Name FROM dbo.UserZones uz2 
                        JOIN dbo.Zones z2 ON z2.Id = uz2.ZoneId 
                        WHERE uz2.UserId = u.Id) AS DistinctZones(Name)) AS UserZones
            FROM dbo.Users AS u
            LEFT JOIN dbo.Groups AS g ON g.Id = u.GroupId
            LEFT JOIN dbo.UserGroups AS ug ON ug.Id = u.UserGroupId
            GO
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back this migration leaves the database with no UserView at all.
            migrationBuilder.Sql(@"
            DROP VIEW IF EXISTS [dbo].[UserView]
            GO");
        }
    }
}
