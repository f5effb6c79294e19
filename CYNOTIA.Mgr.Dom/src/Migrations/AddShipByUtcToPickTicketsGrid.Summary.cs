using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <summary>
    /// Pick Tickets grid view: store the authoritative UTC ship-by instant (ShipBy).
    /// </summary>
    public partial class AddShipByUtcToPickTicketsGrid : Migration
    {
    }
}
