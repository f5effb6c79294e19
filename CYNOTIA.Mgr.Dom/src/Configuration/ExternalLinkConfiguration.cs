/*
 * Makes Uid an alternate key for external links, so it must be unique and other entities can point
 * at it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ExternalLinkConfiguration : IEntityTypeConfiguration<ExternalLink>
{
	public void Configure(EntityTypeBuilder<ExternalLink> builder)
	{
		builder.HasAlternateKey(x => x.Uid);
	}
}
