using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CYNOTIA.Mgr.Dom.ManagerContext))]
    [Migration("20260616212400_AddUserGroupAssemblySettings")]
    public partial class AddUserGroupAssemblySettings : Migration
    {
    }
}
