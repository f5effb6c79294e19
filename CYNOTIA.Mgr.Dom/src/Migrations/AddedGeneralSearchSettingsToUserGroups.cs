using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class AddedGeneralSearchSettingsToUserGroups : Migration
    {
    }
}
