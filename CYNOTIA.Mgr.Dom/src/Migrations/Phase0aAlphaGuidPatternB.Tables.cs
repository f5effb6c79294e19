using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <summary>
/// Phase 0a GUID Pattern B conversion of the Manager-side tables: every table
/// keeps an int id based on the sequence and uses the guid as the primary key.
///
/// Tables converted (20):
/// AppSettings, Clients, CustomFieldLabels, CycleCountsPerformed, Devices,
/// ExternalLinks, Inventories, ItemAliases, ItemMasterPricingInfos, ItemMasters,
/// ItemMasterStats, ItemMetadata, Locations, Lots, ReasonCodes, Serials, UserGroups,
/// Users, UserZones, Zones.
/// </summary>
public partial class Phase0aAlphaGuidPatternB : Migration
{
    /// <summary>
    /// Names of the twenty tables this migration converts, matching the list in the class summary;
    /// keep the two in step when a table is added or dropped. Each entry is a table name, so the
    /// spelling and casing must match the table as it exists in the database.
    /// </summary>
    private static readonly string[] _tables =
    {
        "AppSettings",
        "Clients",
        "CustomFieldLabels",
        "CycleCountsPerformed",
        "Devices",
        "ExternalLinks",
        "Inventories",
        "ItemAliases",
        "ItemMasterPricingInfos",
        "ItemMasters",
        "ItemMasterStats",
        "ItemMetadata",
        "Locations",
        "Lots",
        "ReasonCodes",
        "Serials",
        "UserGroups",
        "Users",
        "UserZones",
        "Zones"
    };

}
