#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260619120000_PickTicketsViewAddAllocationProcess")]
    public partial class PickTicketsViewAddAllocationProcess : Migration
    {
    }
}
