using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class FulfillmentsViewBatchPickTicketsAndAddressValidation : Migration
    {
    }
}
