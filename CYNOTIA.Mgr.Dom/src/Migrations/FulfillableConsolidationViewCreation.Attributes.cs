using System.Text.Json;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CYNOTIA.Mgr.Dom.Entities.Context;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom.Entities.Broker;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260522192633_FulfillableConsolidationViewCreation")]
    public partial class FulfillableConsolidationViewCreation : Migration
    {
    }
}
