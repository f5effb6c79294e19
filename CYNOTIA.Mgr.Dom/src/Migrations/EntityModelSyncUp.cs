using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20231006164945_EntityModelSyncUp")]
    public partial class EntityModelSyncUp : Migration
    {
        /// <inheritdoc />
        public EntityModelSyncUp()
        {
        }
    }
}
