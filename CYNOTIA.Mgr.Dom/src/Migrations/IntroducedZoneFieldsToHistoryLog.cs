using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260810173007_IntroducedZoneFieldsToHistoryLog")]
    public partial class IntroducedZoneFieldsToHistoryLog : Migration
    {
    }
}
