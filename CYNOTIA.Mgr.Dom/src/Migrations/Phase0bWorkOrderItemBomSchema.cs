using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CYNOTIA.Mgr.Dom.ManagerContext))]
    [Migration("20260513221918_Phase0bWorkOrderItemBomSchema")]
    public partial class Phase0bWorkOrderItemBomSchema : Migration
    {
    }
}
