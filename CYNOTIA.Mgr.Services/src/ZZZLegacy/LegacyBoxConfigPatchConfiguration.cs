/*
 * Lists which properties of a legacy box-config add-or-update request are paired with BoxConfig
 * entity properties, by registering each pair with the patch configuration builder.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

internal class LegacyBoxConfigPatchConfiguration : IPatchConfiguration<LegacyAddOrUpdateBoxConfig, BoxConfig>
{
	public void Configure(PatchConfigurationBuilder<LegacyAddOrUpdateBoxConfig, BoxConfig> builder)
	{
		// Each chained call pairs one request property with its same-named entity property;
		// properties not listed here are not registered by this configuration.
		builder
			.AllowPatch(s => s.Name, e => e.Name)
			.AllowPatch(s => s.BoxCode, e => e.BoxCode)
			.AllowPatch(s => s.BoxType, e => e.BoxType)
			.AllowPatch(s => s.Length, e => e.Length)
			.AllowPatch(s => s.Width, e => e.Width)
			.AllowPatch(s => s.Height, e => e.Height)
			.AllowPatch(s => s.BoxWeight, e => e.BoxWeight)
			.AllowPatch(s => s.Upc, e => e.Upc)
			.AllowPatch(s => s.Sequence, e => e.Sequence)
			.AllowPatch(s => s.IsDefault, e => e.IsDefault);
	}
}
