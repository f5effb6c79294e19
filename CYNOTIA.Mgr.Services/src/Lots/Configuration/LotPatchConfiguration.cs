using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Lots.Models;

namespace CYNOTIA.Mgr.Services.Lots.Configuration;

/// <summary>
/// Patching system configuration for AddOrUpdateLot
/// Defines which AddOrUpdateLot fields can patch which entity fields
/// </summary>
internal class LotPatchConfiguration : IPatchConfiguration<AddOrUpdateLot, Lot>
{
    public void Configure(PatchConfigurationBuilder<AddOrUpdateLot, Lot> builder)
    {
        // Only the lot number and expiration date can be patched. Any other AddOrUpdateLot field
        // never reaches the Lot entity through this configuration.
        builder
            .AllowPatch(s => s.LotNumber, e => e.LotNumber)
            .AllowPatch(s => s.ExpirationDate, e => e.ExpirationDate);
    }
}
