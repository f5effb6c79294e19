using System.Text.Json;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Update;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260824214348_AddAllowLotAssignmentAtPickToUserGroupPickingSettings")]
    public partial class AddAllowLotAssignmentAtPickToUserGroupPickingSettings : Migration
    {
    }
}
