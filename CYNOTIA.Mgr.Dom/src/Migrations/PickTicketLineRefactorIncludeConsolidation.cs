#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class PickTicketLineRefactorIncludeConsolidation : Migration
    {
    }
}
