using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom.Entities;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260729224333_AreaZoneMappingAndLocationSnapshot")]
    public partial class AreaZoneMappingAndLocationSnapshot : Migration
    {
    }
}
