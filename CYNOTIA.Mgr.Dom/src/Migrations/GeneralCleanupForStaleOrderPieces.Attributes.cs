using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260418172752_GeneralCleanupForStaleOrderPieces")]
    public partial class GeneralCleanupForStaleOrderPieces : Migration
    {
    }
}
