/*
 * Lets a document belong to either an order fulfillment or a shipping package, with a check
 * constraint that enforces exactly one owner.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class DocumentConfiguration : IEntityTypeConfiguration<Document>
{
	public void Configure(EntityTypeBuilder<Document> builder)
	{
		// Precision 18 and scale 6 allow 12 digits before the point and 6 after, e.g. 123.456789.
		builder.Property(x => x.Width).HasPrecision(18, 6);

		builder.Property(x => x.Height).HasPrecision(18, 6);

		builder.Property(x => x.RefNumber)
			.HasMaxLength(500);

		// Restrict stops deleting an order fulfillment while documents point at it, whereas
		// deleting a shipping package below deletes its documents too.
		builder.HasOne(x => x.OrderFulfillment)
			.WithMany(x => x.Documents)
			.HasForeignKey(x => x.OrderFulfillmentId)
			.OnDelete(DeleteBehavior.Restrict);

		builder.HasOne(x => x.ShippingPackage)
			.WithMany(x => x.Documents)
			.HasForeignKey(x => x.ShippingPackageId)
			.OnDelete(DeleteBehavior.Cascade);

		// Filtered indexes skip rows whose key is null; with one owner per document, each index
		// holds only that owner's rows.
		builder.HasIndex(x => x.OrderFulfillmentId)
			.HasFilter("[OrderFulfillmentId] IS NOT NULL")
			.IsClustered(false);

		builder.HasIndex(x => x.ShippingPackageId)
			.HasFilter("[ShippingPackageId] IS NOT NULL")
			.IsClustered(false);

		// The database rejects a document with both owner ids set, or neither, on insert or
		// update.
		builder.ToTable(t =>
			t.HasCheckConstraint(
				"CK_Document_ExactlyOneOwner",
				"(OrderFulfillmentId IS NOT NULL AND ShippingPackageId IS NULL) OR (OrderFulfillmentId IS NULL AND ShippingPackageId IS NOT NULL)"));
	}
}
