#pragma warning disable IDE0001, IDE0021, IDE0058, IDE0060, IDE0161, IDE0300, IDE0301
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260504225519_AddedIntegrationFlow")]
    public partial class AddedIntegrationFlow : Migration
    {
    }
}
#pragma warning restore IDE0001, IDE0021, IDE0058, IDE0060, IDE0161, IDE0300, IDE0301
