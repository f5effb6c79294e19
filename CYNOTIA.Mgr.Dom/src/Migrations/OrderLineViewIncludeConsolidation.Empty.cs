using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class OrderLineViewIncludeConsolidation : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
