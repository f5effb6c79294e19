using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20231017152314_InventoryLpnsAdded")]
    public partial class InventoryLpnsAdded : Migration
    {
    }
}
