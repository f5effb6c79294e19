using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;


#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260615220619_ShortPerformedToPickTicketLineRelationshipUpdates")]
    partial class ShortPerformedToPickTicketLineRelationshipUpdates
    {
    }
}
