using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20240416171008_RapidscanDelayAndItemAliasIndex")]
    public partial class RapidscanDelayAndItemAliasIndex : Migration
    {
    }
}
