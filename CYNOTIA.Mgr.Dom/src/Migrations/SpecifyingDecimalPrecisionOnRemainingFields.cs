using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240709173344_SpecifyingDecimalPrecisionOnRemainingFields")]
    public partial class SpecifyingDecimalPrecisionOnRemainingFields : Migration
    {
    }
}
