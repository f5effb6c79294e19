/*
 * Inventory at one location: id, name, zone, pick sequence, type as a raw int, quantity, created
 * date and lot as strings, plus candidate lots. Every string and the lot list default to empty.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ReplenLocationOverrideInventory
{
	public int Id { get; set; }

	public int? LocationId { get; set; }

	public string LocationName { get; set; } = string.Empty;

	public string LocationZone { get; set; } = string.Empty;

	public int LocationPickSeq { get; set; }

	public int LocationType { get; set; }

	public int LocationQuantity { get; set; }

	public string CreatedDate { get; set; } = string.Empty;

	public string LotNumber { get; set; } = string.Empty;

	public string LotExpirationDate { get; set; } = string.Empty;

	/// <summary>
	/// Array.Empty gives a shared empty array, so this default allocates nothing.
	/// </summary>
	public IEnumerable<ReplenInventoryLot> AvailableLots { get; set; } = Array.Empty<ReplenInventoryLot>();
};
