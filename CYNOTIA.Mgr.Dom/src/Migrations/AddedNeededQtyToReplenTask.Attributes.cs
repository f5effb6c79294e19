using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20250918184602_AddedNeededQtyToReplenTask")]
    public partial class AddedNeededQtyToReplenTask : Migration
    {
    }
}
