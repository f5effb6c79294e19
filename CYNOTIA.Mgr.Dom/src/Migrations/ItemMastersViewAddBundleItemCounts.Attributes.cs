using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260812185648_ItemMastersViewAddBundleItemCounts")]
    public partial class ItemMastersViewAddBundleItemCounts : Migration
    {
    }
}
