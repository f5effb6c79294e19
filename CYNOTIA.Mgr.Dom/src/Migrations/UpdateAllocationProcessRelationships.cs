using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260730164611_UpdateAllocationProcessRelationships")]
    public partial class UpdateAllocationProcessRelationships : Migration
    {
    }
}
