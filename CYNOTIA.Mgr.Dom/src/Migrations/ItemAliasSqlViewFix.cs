using CYNOTIA.Mgr.Dom;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Text.Json;

#nullable disable
namespace CYNOTIA.Mgr.Dom.Migrations;

[DbContext(typeof(ManagerContext))]
[Migration("20240729193751_ItemAliasSqlViewFix")]
public partial class ItemAliasSqlViewFix : Migration
{

}
