using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260706200131_AddFulfillmentScanSyncMode")]
    public partial class AddFulfillmentScanSyncMode : Migration
    {
    }
}
