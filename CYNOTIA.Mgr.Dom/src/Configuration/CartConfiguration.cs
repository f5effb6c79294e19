/*
 * Sets up carts with a unique label and links to picking processes, cart types, order details,
 * pick ticket lines, consolidation lines and PO receipts. Order details, pick ticket lines and
 * consolidation lines each point at a cart twice, as current and previous, so each pair gets two
 * separate one-to-many links.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class CartConfiguration : IEntityTypeConfiguration<Cart>
{
	public void Configure(EntityTypeBuilder<Cart> builder)
	{
		// 450 characters keeps the label within SQL Server's index key size, so the unique index
		// below can hold it.
		builder.Property(x => x.Label)
			.HasMaxLength(450);

		builder.HasIndex(x => new
			{
				Label = x.Label,
			})
			.IsUnique()
			.IsClustered(false);

		builder.HasMany(x => x.PickingProcesses)
			.WithOne(y => y.Cart)
			.HasForeignKey(y => y.CartId);

		// No join entity is named, so EF supplies the join table between carts and cart types.
		builder.HasMany(x => x.CartTypes)
			.WithMany(y => y.Carts);

		// Naming both navigations tells EF which foreign key belongs to CurrentCart and which to
		// PreviousCart.
		builder.HasMany(x => x.CurrentCartOrderDetails)
			.WithOne(y => y.CurrentCart);

		builder.HasMany(x => x.PreviousCartOrderDetails)
			.WithOne(y => y.PreviousCart);

		builder.HasMany(x => x.CurrentCartPickTicketLines)
			.WithOne(y => y.CurrentCart);

		builder.HasMany(x => x.PreviousCartPickTicketLines)
			.WithOne(y => y.PreviousCart);

		builder.HasMany(x => x.CurrentCartConsolidationLines)
			.WithOne(y => y.CurrentCart);

		builder.HasMany(x => x.PreviousCartConsolidationLines)
			.WithOne(y => y.PreviousCart);

		builder.HasMany(x => x.PoDetailReceipts)
			.WithOne(y => y.ReceivedCart);
	}
}
