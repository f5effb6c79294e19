using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CYNOTIA.Mgr.Dom.ManagerContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260603212031_AddDedicatedLocationsToItemsGrid")]
    public partial class AddDedicatedLocationsToItemsGrid : Migration
    {
    }
}
