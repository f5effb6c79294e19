/*
 * Excludes CartType's Rows and Cols members from the model, so they get no columns and are never
 * saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CartTypeConfiguration : IEntityTypeConfiguration<CartType>
{
	public void Configure(EntityTypeBuilder<CartType> builder)
	{
		builder.Ignore("Rows");

		builder.Ignore("Cols");
	}
}
