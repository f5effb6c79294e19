namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// How many records hold a lot number, broken down across every table
/// that stores it.
/// </summary>
public class LotReferenceCounts
{
    public int LotId { get; set; }

    public string LotNumber { get; set; } = string.Empty;

    /// <summary>
    /// Each count is a number of records, not a quantity.
    /// </summary>
    public int Inventories { get; set; }
    public int Picks { get; set; }
    public int Packs { get; set; }
    public int PickTicketLines { get; set; }
    public int PickTicketConsolidationLines { get; set; }
    public int OrderLines { get; set; }
    public int CycleCounts { get; set; }
    public int CycleCountsPerformed { get; set; }
    public int AssemblyConsumptions { get; set; }
    public int AssemblyProductions { get; set; }
    public int PoDetailReceipts { get; set; }
    public int ShippingPackageItems { get; set; }
    public int ShippingBoxItems { get; set; }
    public int OrderDetailLotSerials { get; set; }

    /// <summary>
    /// Quantity on hand carried by inventory records for this lot.
    /// Differs from <see cref="Inventories"/>, which is the record count.
    /// </summary>
    public int OnHandQuantity { get; set; }

    /// <summary>
    /// Sum of every per-table record count. OnHandQuantity is a quantity rather than a record
    /// count, so it is left out. A total of zero means no counted table references the lot.
    /// </summary>
    public int Total =>
        Inventories + Picks + Packs + PickTicketLines + PickTicketConsolidationLines +
        OrderLines + CycleCounts + CycleCountsPerformed + AssemblyConsumptions +
        AssemblyProductions + PoDetailReceipts + ShippingPackageItems + ShippingBoxItems +
        OrderDetailLotSerials;

    /// <summary>
    /// The tables holding this lot, as human readable labels with counts.
    /// Only non-zero tables appear.
    /// </summary>
    public IEnumerable<string> Holders()
    {
        // Labels come out in the same order as the properties above. With every count at zero the
        // sequence is empty. A table added to Total also needs a line here, or Holders will not
        // list it.
        if (Inventories > 0) yield return $"{Inventories} inventory record(s)";
        if (Picks > 0) yield return $"{Picks} pick(s)";
        if (Packs > 0) yield return $"{Packs} pack(s)";
        if (PickTicketLines > 0) yield return $"{PickTicketLines} pick ticket line(s)";
        if (PickTicketConsolidationLines > 0) yield return $"{PickTicketConsolidationLines} consolidation line(s)";
        if (OrderLines > 0) yield return $"{OrderLines} order line(s)";
        if (CycleCounts > 0) yield return $"{CycleCounts} cycle count(s)";
        if (CycleCountsPerformed > 0) yield return $"{CycleCountsPerformed} performed cycle count(s)";
        if (AssemblyConsumptions > 0) yield return $"{AssemblyConsumptions} assembly consumption(s)";
        if (AssemblyProductions > 0) yield return $"{AssemblyProductions} assembly production(s)";
        if (PoDetailReceipts > 0) yield return $"{PoDetailReceipts} PO receipt(s)";
        if (ShippingPackageItems > 0) yield return $"{ShippingPackageItems} shipped package item(s)";
        if (ShippingBoxItems > 0) yield return $"{ShippingBoxItems} shipped box item(s)";
        if (OrderDetailLotSerials > 0) yield return $"{OrderDetailLotSerials} order lot/serial record(s)";
    }
}
