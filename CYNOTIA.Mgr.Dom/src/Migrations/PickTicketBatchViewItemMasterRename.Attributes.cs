using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom.Entities;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
	[DbContext(typeof(ManagerContext))]
	[Migration("20260522165331_PickTicketBatchViewItemMasterRename")]
	public partial class PickTicketBatchViewItemMasterRename : Migration
	{
	}
}
