using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class ItemMastersViewAddBundleItemCounts : Migration
    {
    }
}
