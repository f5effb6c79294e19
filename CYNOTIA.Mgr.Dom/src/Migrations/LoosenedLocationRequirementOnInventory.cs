#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <inheritdoc />
public partial class LoosenedLocationRequirementOnInventory : Migration
{
}
