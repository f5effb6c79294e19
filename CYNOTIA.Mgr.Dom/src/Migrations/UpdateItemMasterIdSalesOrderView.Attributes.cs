using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260515223727_UpdateItemMasterIdSalesOrderView")]
    public partial class UpdateItemMasterIdSalesOrderView : Migration
    {
    }
}
