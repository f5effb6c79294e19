/*
 * Marks this class as a migration for ManagerContext, keyed by the identifier in its Migration
 * attribute.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260415122152_OrderManagementTransitionEntities")]
    public partial class OrderManagementTransitionEntities : Migration
    {
        /// <summary>
        /// The migrations framework creates migration instances through a public parameterless
        /// constructor.
        /// </summary>
        public OrderManagementTransitionEntities()
        {
        }
    }
}
