using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20260609203130_AddDeviceIdToPack")]
public partial class AddDeviceIdToPack : Migration
{
}
