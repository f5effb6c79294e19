using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260410214727_UpdateSqlViewsShippingLabel")]
    public partial class UpdateSqlViewsShippingLabel : Migration
    {
    }
}
