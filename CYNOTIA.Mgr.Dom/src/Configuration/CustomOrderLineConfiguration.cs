/*
 * Caps the description at 500 characters and flattens the AmountDelta value into two columns on
 * the order line's own table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CustomOrderLineConfiguration : IEntityTypeConfiguration<CustomOrderLine>
{
	public void Configure(EntityTypeBuilder<CustomOrderLine> builder)
	{
		builder.Property(x => x.Description)
			.HasMaxLength(500);

		builder.ComplexProperty(x => x.AmountDelta, amount =>
		{
			amount.Property(m => m.MinorUnits).HasColumnName("AmountDeltaMinorUnits");
			// Three characters fits an ISO 4217 code such as USD, where MinorUnits would count
			// cents.
			amount.Property(m => m.Currency).HasColumnName("AmountDeltaCurrency").HasMaxLength(3);
		});
	}
}
