using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <inheritdoc />
[DbContext(typeof(ManagerContext))]
[Migration("20260415181328_AddUserCurrentFacility")]
public partial class AddUserCurrentFacility : Migration
{
}
