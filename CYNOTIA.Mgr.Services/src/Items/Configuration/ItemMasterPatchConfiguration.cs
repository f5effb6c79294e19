/*
 * Tells the shared patch builder which PatchItem properties may be copied onto an ItemMaster. Each
 * AllowPatch pairs a source property on the incoming PatchItem (s) with the target property on the
 * entity (e). In this list every pair uses the same name on both sides. The set is not the same as
 * the merge configuration's: it adds MakeBuyPolicy, ProductionLeadTimeDays and StandardYield, and
 * leaves out MasterQuantity, the lot, serial and production-date flags, EnableRestock,
 * NonInventoryItem and HomeLocation.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Services.Items.Update.Models;

namespace CYNOTIA.Mgr.Services.Items.Configuration;


internal class ItemMasterPatchConfiguration : IPatchConfiguration<PatchItem, ItemMaster>
{
    /// <summary>
    /// The generic arguments fix the direction: PatchItem is always the source and ItemMaster is
    /// always the target.
    /// </summary>
    public void Configure(PatchConfigurationBuilder<PatchItem, ItemMaster> builder)
    {
        // Each call returns the builder, so the calls chain into one expression. Adding a field to
        // PatchItem has no effect on the entity until it is paired here.
        builder
            .AllowPatch(s => s.ItemDescription, e => e.ItemDescription)
            .AllowPatch(s => s.Category, e => e.Category)
            .AllowPatch(s => s.SubCategory, e => e.SubCategory)
            .AllowPatch(s => s.ItemWeight, e => e.ItemWeight)
            .AllowPatch(s => s.ItemCube, e => e.ItemCube)
            .AllowPatch(s => s.Length, e => e.Length)
            .AllowPatch(s => s.Width, e => e.Width)
            .AllowPatch(s => s.Height, e => e.Height)
            .AllowPatch(s => s.UnitCost, e => e.UnitCost)
            .AllowPatch(s => s.Value, e => e.Value)
            .AllowPatch(s => s.ImageUrl, e => e.ImageUrl)
            .AllowPatch(s => s.Department, e => e.Department)
            .AllowPatch(s => s.ReorderPoint, e => e.ReorderPoint)
            .AllowPatch(s => s.PickfaceMaxQuantity, e => e.PickfaceMaxQuantity)
            .AllowPatch(s => s.PickfaceMinQuantity, e => e.PickfaceMinQuantity)
            .AllowPatch(s => s.CellMaxQuantity, e => e.CellMaxQuantity)
            .AllowPatch(s => s.AreaMaxQuantity, e => e.AreaMaxQuantity)
            .AllowPatch(s => s.AreaMinQuantity, e => e.AreaMinQuantity)
            .AllowPatch(s => s.CustomField1, e => e.CustomField1)
            .AllowPatch(s => s.CustomField2, e => e.CustomField2)
            .AllowPatch(s => s.CustomField3, e => e.CustomField3)
            .AllowPatch(s => s.CustomField4, e => e.CustomField4)
            .AllowPatch(s => s.IsActive, e => e.IsActive)
            .AllowPatch(s => s.HTSCode, e => e.HTSCode)
            .AllowPatch(s => s.CountryOfOrigin, e => e.CountryOfOrigin)
            .AllowPatch(s => s.IsHazardous, e => e.IsHazardous)
            .AllowPatch(s => s.ExternalId, e => e.ExternalId)
            .AllowPatch(s => s.MakeBuyPolicy, e => e.MakeBuyPolicy)
            // ProductionLeadTimeDays is declared decimal? on PatchItem (nullable) and decimal? on ItemMaster,
            // so it maps as a same-type nullable = nullable patch.
            .AllowPatch(s => s.ProductionLeadTimeDays, e => e.ProductionLeadTimeDays)
            .AllowPatch(s => s.StandardYield, e => e.StandardYield);
    }
}
