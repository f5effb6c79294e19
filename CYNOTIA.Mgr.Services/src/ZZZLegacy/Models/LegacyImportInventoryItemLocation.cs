/*
 * Import row naming an item, a location, notes and a lot, all as strings.
 */
using System;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportInventoryItemLocation
{
    public string ItemNumber { get; set; }
    public string Location { get; set; }
    public string Notes { get; set; }
    public string Lot { get; set; }
}
