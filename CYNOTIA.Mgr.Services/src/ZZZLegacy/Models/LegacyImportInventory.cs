/*
 * Import row with required item number, location and quantity, plus an optional production date,
 * notes and lot.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportInventory
{
    [Required]
    public string ItemNumber { get; set; }

    [Required]
    public string Location { get; set; }
    [Required]
    public int Quantity { get; set; }
    public DateTime? ProductionDate { get; set; }
    public string Notes { get; set; }
    public string Lot { get; set; }
}
