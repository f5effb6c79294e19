#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ManagerContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20250701195821_AddedInitialIntegrationDefinitionStructure")]
    public partial class AddedInitialIntegrationDefinitionStructure : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
