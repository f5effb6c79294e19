using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20251028212206_DroppedIntegrationTablesToSimplifyNextMigration")]
    public partial class DroppedIntegrationTablesToSimplifyNextMigration : Migration
    {
    }
}
