using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260720221701_AddIntegrationDefinitionKeyUniqueIndex")]
    public partial class AddIntegrationDefinitionKeyUniqueIndex : Migration
    {
    }
}
