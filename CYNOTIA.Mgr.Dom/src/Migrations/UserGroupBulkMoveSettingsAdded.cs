#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ManagerContext))]
    [Migration("20231010202118_UserGroupBulkMoveSettingsAdded")]
    public partial class UserGroupBulkMoveSettingsAdded : Migration
    {
    }
}
