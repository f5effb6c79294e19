using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20240617195119_AddedLastCycleCountUserToInventory")]
public partial class AddedLastCycleCountUserToInventory : Migration
{
}
