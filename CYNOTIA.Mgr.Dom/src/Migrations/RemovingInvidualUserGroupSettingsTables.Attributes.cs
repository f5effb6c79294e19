using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYNOTIA.Mgr.Dom;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20230921235729_RemovingInvidualUserGroupSettingsTables")]
    public partial class RemovingInvidualUserGroupSettingsTables : Migration
    {
    }
}
