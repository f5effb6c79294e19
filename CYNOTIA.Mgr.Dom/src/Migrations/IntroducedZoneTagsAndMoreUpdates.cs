namespace CYNOTIA.Mgr.Dom.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
[DbContext(typeof(ManagerContext))]
[Migration("20260430174248_IntroducedZoneTagsAndMoreUpdates")]
public partial class IntroducedZoneTagsAndMoreUpdates : Migration
{
}
