#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class UpdateFulfillmentsAddPickTicket : Migration
    {
    }
}
#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional
