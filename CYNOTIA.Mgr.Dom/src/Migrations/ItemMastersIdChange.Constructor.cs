/*
 * Supplies an empty public parameterless constructor for the ItemMastersIdChange migration.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class ItemMastersIdChange : Migration
    {
        /// <summary>
        /// Only the implicit base Migration constructor runs.
        /// </summary>
        public ItemMastersIdChange()
        {
        }
    }
}
