using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class TweaksForNewOrderManagementStructures : Migration
    {
    }
}
