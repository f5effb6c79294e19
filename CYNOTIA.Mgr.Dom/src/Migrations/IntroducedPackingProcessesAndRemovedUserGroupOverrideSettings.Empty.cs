using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class IntroducedPackingProcessesAndRemovedUserGroupOverrideSettings : Migration
    {
    }
}
