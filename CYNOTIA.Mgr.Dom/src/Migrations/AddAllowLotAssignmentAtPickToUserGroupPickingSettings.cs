using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260824214348_AddAllowLotAssignmentAtPickToUserGroupPickingSettings")]
    public partial class AddAllowLotAssignmentAtPickToUserGroupPickingSettings : Migration
    {
    }
}
