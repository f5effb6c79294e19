using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240729135220_NewReceivingAppUpdates")]
    public partial class NewReceivingAppUpdates : Migration
    {
    }
}
