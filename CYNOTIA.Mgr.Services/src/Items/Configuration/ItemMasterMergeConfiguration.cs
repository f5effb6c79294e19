/*
 * Registers with the shared merge builder the ItemMaster properties that a merge may override.
 * Each call names one property, and the chained calls build up a single list. That list differs
 * from the one in the patch configuration: it includes MasterQuantity, the lot, serial and
 * production-date flags, EnableRestock, NonInventoryItem and HomeLocation, but not MakeBuyPolicy,
 * ProductionLeadTimeDays or StandardYield.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Cmn.Services.Merging.Builders;

namespace CYNOTIA.Mgr.Services.Items.Configuration;


internal class ItemMasterMergeConfiguration : IMergeConfiguration<ItemMaster>
{
    /// <summary>
    /// Calls are made on the builder passed in, so this method holds no state of its own and only
    /// feeds the builder.
    /// </summary>
    public void Configure(MergeConfigurationBuilder<ItemMaster> builder)
    {
        // Each AllowOverride returns the builder, which lets the whole list be one expression, and
        // its order carries no meaning here.
        builder
            .AllowOverride(x => x.ItemDescription)
            .AllowOverride(x => x.Category)
            .AllowOverride(x => x.SubCategory)
            .AllowOverride(x => x.ItemWeight)
            .AllowOverride(x => x.ItemCube)
            .AllowOverride(x => x.Length)
            .AllowOverride(x => x.Width)
            .AllowOverride(x => x.Height)
            .AllowOverride(x => x.UnitCost)
            .AllowOverride(x => x.Value)
            .AllowOverride(x => x.MasterQuantity)
            .AllowOverride(x => x.Department)
            .AllowOverride(x => x.ImageUrl)
            .AllowOverride(x => x.RequireLotNumber)
            .AllowOverride(x => x.RequireSerialNumber)
            .AllowOverride(x => x.ReorderPoint)
            .AllowOverride(x => x.EnableRestock)
            .AllowOverride(x => x.RequireProductionDate)
            .AllowOverride(x => x.PickfaceMinQuantity)
            .AllowOverride(x => x.PickfaceMaxQuantity)
            .AllowOverride(x => x.CellMaxQuantity)
            .AllowOverride(x => x.AreaMinQuantity)
            .AllowOverride(x => x.AreaMaxQuantity)
            .AllowOverride(x => x.IsActive)
            .AllowOverride(x => x.HTSCode)
            .AllowOverride(x => x.CountryOfOrigin)
            .AllowOverride(x => x.IsHazardous)
            .AllowOverride(x => x.ExternalId)
            .AllowOverride(x => x.NonInventoryItem)

            .AllowOverride(x => x.CustomField1)
            .AllowOverride(x => x.CustomField2)
            .AllowOverride(x => x.CustomField3)
            .AllowOverride(x => x.CustomField4)
            .AllowOverride(x => x.HomeLocation, x => x.HomeLocationId);
    }
}
