#pragma warning disable 1591

using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::CYNOTIA.Mgr.Dom.ManagerContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20251028213006_UpdatedIntegrationConnectionDefinitions")]
    public partial class UpdatedIntegrationConnectionDefinitions : Migration
    {
    }
}
#pragma warning restore 1591
