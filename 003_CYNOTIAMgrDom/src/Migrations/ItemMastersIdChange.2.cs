using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522174526_ItemMastersIdChange")]
    public partial class ItemMastersIdChange : Migration
    {
        /// <summary>
        /// The migrations tool creates this class by reflection, so it needs a public parameterless
        /// constructor.
        /// </summary>
        public ItemMastersIdChange()
        {
        }
    }
}
