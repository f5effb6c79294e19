/*
 * Declares an Entity Framework Core migration, tied by its attributes to ManagerContext and to the
 * identifier EF Core uses to order and record migrations.
 */
namespace CYNOTIA.Mgr.Dom.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(CYNOTIA.Mgr.Dom.ManagerContext))]
    [Migration("20260612171142_ProductionRunsAndWorkStations")]
    public partial class ProductionRunsAndWorkStations : Migration
    {
        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor, and this one only
        /// calls the Migration base.
        /// </summary>
        public ProductionRunsAndWorkStations()
            : base()
        {
        }
    }
}
