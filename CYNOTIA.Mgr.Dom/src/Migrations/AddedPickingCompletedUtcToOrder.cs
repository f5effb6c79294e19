using System.Text.Json;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ManagerContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260716211334_AddedPickingCompletedUtcToOrder")]
public partial class AddedPickingCompletedUtcToOrder : Microsoft.EntityFrameworkCore.Migrations.Migration {
}
