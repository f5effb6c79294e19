using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260507221717_SqlViewUpdatesForStatusUpdates")]
    public partial class SqlViewUpdatesForStatusUpdates : Migration
    {
    }
}
