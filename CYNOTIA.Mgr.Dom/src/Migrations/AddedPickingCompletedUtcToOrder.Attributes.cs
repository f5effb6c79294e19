using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260716211334_AddedPickingCompletedUtcToOrder")]
    public partial class AddedPickingCompletedUtcToOrder : Migration
    {
    }
}
