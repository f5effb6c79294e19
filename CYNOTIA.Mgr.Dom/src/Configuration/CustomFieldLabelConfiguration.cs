/*
 * Makes Uid an alternate key for custom field labels, so it must be unique and non-null and other
 * entities may reference it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CustomFieldLabelConfiguration : IEntityTypeConfiguration<CustomFieldLabel>
{
	public void Configure(EntityTypeBuilder<CustomFieldLabel> builder)
	{
		builder.HasAlternateKey(x => x.Uid);
	}
}
