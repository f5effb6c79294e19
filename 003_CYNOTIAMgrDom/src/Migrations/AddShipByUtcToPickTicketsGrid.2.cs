using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <summary>
    /// Pick Tickets grid view: store the authoritative UTC ship-by instant (ShipBy).
    /// </summary>
    [DbContext(typeof(ManagerContext))]
    [Migration("20260601162708_AddShipByUtcToPickTicketsGrid")]
    public partial class AddShipByUtcToPickTicketsGrid : Migration
    {
    }
}
