using CYNOTIA.Mgr.Dom;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260604222617_UpdateItemBundleLogicBatchBuild")]
    public partial class UpdateItemBundleLogicBatchBuild : Migration
    {
    }
}
