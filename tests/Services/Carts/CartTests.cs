/*
 * Drives cart types, carts, and the moving and clearing of cart contents through the services
 * CartsHost resolves over one in-memory ManagerContext. Each test creates carts through
 * ICartService and seeds pick tickets whose lines sit on a cart with host.PickTicket. It then
 * calls ICartOrderService and reads rows back from host.Db, using AsNoTracking where the shared
 * context may still hold changed instances. Results are ErrorOr values, unwrapped with Value or
 * checked by FirstError.Type.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.CartTypes;
using CYNOTIA.Mgr.Services.CartTypes.Models;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Carts.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Carts;

/// <summary>J42 carts and cart types on the SQLite stand-in (no SQL Server needed on these paths).</summary>
public class CartTests
{
    [Fact]
    public async Task J42_cart_type_grid_stub_carts_move_a_pick_ticket_and_clear_the_cart()
    {
        using var host = new CartsHost();
        var typeId = (await host.Get<ICartTypeService>().CreateAsync(new AddCartType { Name = "Cart 2x3", Rows = 2, Columns = 3, Purpose = default })).Value;
        // Compartments are generated per cell and named by row letter then column number, so 2
        // rows by 3 columns in Sequence order give A1, A2, A3, B1, B2, B3.
        Assert.Equal(["A1", "A2", "A3", "B1", "B2", "B3"], host.Db.CartCompartments.Where(c => c.CartTypeId == typeId).OrderBy(c => c.Sequence).Select(c => c.CompartmentName).ToArray());
        // Renaming a type to a name that differs from its own only in case is accepted, although a
        // second type with such a name is refused with Conflict.
        Assert.False((await host.Get<ICartTypeService>().UpdateAsync(new UpdateCartType { Id = typeId, Name = "CART 2X3", Description = "d" })).IsError);

        var carts = host.Get<ICartService>();
        var c1 = (await carts.CreateStubAsync("C1", typeId)).Value;
        var c2 = (await carts.CreateStubAsync("C2", null)).Value;
        var ticket = host.PickTicket("SO-1", 2, c1);
        var other = host.PickTicket("SO-2", 1, c2);

        var cartOrders = host.Get<ICartOrderService>();
        // C2 already holds another ticket's line: the move asks first, then moves when confirmed
        var ask = (await cartOrders.MovePickTicketToCartAsync(ticket.Id, " c1", "c2", false)).Value;
        // Labels are matched after trimming and ignoring case, so " c1" finds C1. The reply names
        // the destination as stored, "C2", and moves nothing until confirmed.
        Assert.Equal((MoveOrderToCartStatus.ConfirmationRequired, 0, "C2"), (ask.Status, ask.MovedLineCount, ask.ToCartLabel));
        var moved = (await cartOrders.MovePickTicketToCartAsync(ticket.Id, "C1", "C2", true)).Value;
        Assert.Equal((MoveOrderToCartStatus.Moved, 2), (moved.Status, moved.MovedLineCount));
        Assert.All(host.Db.PickTicketLines.AsNoTracking().Where(l => l.PickTicketId == ticket.Id), l => Assert.Equal((c2, c1), (l.CurrentCartId!.Value, l.PreviousCartId!.Value)));

        // A PO receipt received onto C2 is seeded with its detail, header and item, and Seed fills
        // their required text left null with empty strings.
        host.Seed(new PoDetailReceipt { ReceivedCartId = c2, PoDetail = new PoDetail { PoHeader = new PoHeader { PoNumber = "PO-1" }, ItemMaster = new ItemMaster { ItemNumber = "RCV" } } });
        var cleared = (await cartOrders.ClearAsync(c2)).Value;
        // After the move C2 held 3 order lines, SO-1's 2 and SO-2's 1, plus the one receipt.
        Assert.Equal(("C2", 3, 1), (cleared.CartLabel, cleared.ClearedOrderLineCount, cleared.ClearedPoReceiptCount));
        Assert.False(host.Db.PickTicketLines.Any(l => l.CurrentCartId != null));

        // an emptied cart can go; so can the cart type once its orders are complete (none here)
        Assert.False((await carts.DeleteAsync(c2)).IsError);
        Assert.False((await host.Get<ICartTypeService>().DeleteAsync(typeId)).IsError);
        // Only C1 is left, because C2 was deleted and deleting the cart type did not remove C1,
        // which uses it.
        Assert.Equal(["C1"], host.Db.Carts.Select(c => c.Label).ToArray());
    }

    /// <summary>
    /// Each case first creates "Tote" 1 by 1, then "TOTE" at the given size. Zero rows, or 21 times
    /// 24 = 504 compartments, fail Validation even though the name also clashes, so the size rules
    /// come out as the first error. A valid 1 by 1 reaches the name check, which ignores case and
    /// gives Conflict.
    /// </summary>
    [Theory]
    [InlineData(0, 3, ErrorType.Validation)]   // no rows
    [InlineData(21, 24, ErrorType.Validation)] // 504 compartments, over 500
    [InlineData(1, 1, ErrorType.Conflict)]     // same name in another case
    public async Task Cart_type_create_rules(int rows, int columns, ErrorType expected)
    {
        using var host = new CartsHost();
        var types = host.Get<ICartTypeService>();
        await types.CreateAsync(new AddCartType { Name = "Tote", Rows = 1, Columns = 1 });
        var result = await types.CreateAsync(new AddCartType { Name = "TOTE", Rows = rows, Columns = columns });
        Assert.Equal(expected, result.FirstError.Type);
    }

    [Fact]
    public async Task Carts_keep_labels_unique_and_refuse_delete_while_carrying_lines()
    {
        using var host = new CartsHost();
        var carts = host.Get<ICartService>();
        // CreateAsync takes a whole Cart entity and returns its id.
        var id = (await carts.CreateAsync(new Cart { Label = "C1", StagingLocation = "S" })).Value;
        // The label clash is found regardless of case, and on the next line a cart type id that
        // does not exist, 42, gives NotFound.
        Assert.Equal(ErrorType.Conflict, (await carts.CreateStubAsync("c1", null)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await carts.CreateStubAsync("C9", 42)).FirstError.Type);
        host.PickTicket("SO-1", 1, id);
        Assert.Equal(ErrorType.Conflict, (await carts.DeleteAsync(id)).FirstError.Type);
    }

    [Fact]
    public async Task Move_all_needs_an_empty_destination_that_supports_the_batch_cart_type()
    {
        using var host = new CartsHost();
        var types = host.Get<ICartTypeService>();
        var typeId = (await types.CreateAsync(new AddCartType { Name = "T", Rows = 1, Columns = 2 })).Value;
        var carts = host.Get<ICartService>();
        var c1 = (await carts.CreateStubAsync("C1", typeId)).Value;
        var c2 = (await carts.CreateStubAsync("C2", null)).Value;
        var c3 = (await carts.CreateStubAsync("C3", typeId)).Value;
        var ticket = host.PickTicket("SO-1", 2, c1);
        var batch = new PickTicketBatch { Name = "B1", CartId = c1 };
        host.Seed(batch);
        // A set-based update writes the batch and cart type straight to the database, bypassing
        // the context's tracking, so the ticket belongs to batch B1 with cart type T.
        await host.Db.PickTickets.Where(pt => pt.Id == ticket.Id).ExecuteUpdateAsync(x => x.SetProperty(pt => pt.BatchId, batch.Id).SetProperty(pt => pt.CartTypeId, typeId));

        var cartOrders = host.Get<ICartOrderService>();
        // Source and destination resolve to the same cart after trimming and case folding, which
        // is refused as Validation.
        Assert.Equal(ErrorType.Validation, (await cartOrders.MoveAllToCartAsync("C1", " c1 ", false)).FirstError.Type);
        // C2 is empty but has no cart type, so it cannot take the batch's type T, and confirming
        // does not get past this Conflict.
        Assert.Equal(ErrorType.Conflict, (await cartOrders.MoveAllToCartAsync("C1", "C2", true)).FirstError.Type);
        var moved = (await cartOrders.MoveAllToCartAsync("C1", "C3", false)).Value;
        Assert.Equal((MoveOrderToCartStatus.Moved, 2, "C3"), (moved.Status, moved.MovedLineCount, moved.ToCartLabel));
        Assert.Equal(c3, host.Db.PickTicketBatches.AsNoTracking().Single().CartId);
        // C1 is now empty, so a second move finds nothing to move.
        Assert.Equal(ErrorType.NotFound, (await cartOrders.MoveAllToCartAsync("C1", "C3", false)).FirstError.Type);
    }

    [Theory]
    [InlineData("all", 2, 1)]
    [InlineData("lines", 2, 0)]
    [InlineData("receipts", 0, 1)]
    public async Task Clear_takes_off_only_what_it_names(string what, int lines, int receipts)
    {
        using var host = new CartsHost();
        var cartId = (await host.Get<ICartService>().CreateStubAsync("C1", null)).Value;
        host.PickTicket("SO-1", 2, cartId);
        host.Seed(new PoDetailReceipt { ReceivedCartId = cartId, PoDetail = new PoDetail { PoHeader = new PoHeader { PoNumber = "PO-1" }, ItemMaster = new ItemMaster { ItemNumber = "RCV" } } });
        var cartOrders = host.Get<ICartOrderService>();
        var result = (what switch
        {
            "all" => await cartOrders.ClearAsync(cartId),
            "lines" => await cartOrders.ClearOrderLinesAsync(cartId),
            _ => await cartOrders.ClearPoReceiptsAsync(cartId),
        }).Value;
        Assert.Equal((lines, receipts), (result.ClearedOrderLineCount, result.ClearedPoReceiptCount));
        // Lines left on the cart are 2 minus those cleared: "receipts" leaves both, while "lines"
        // and "all" leave none.
        Assert.Equal(2 - lines, host.Db.PickTicketLines.Count(l => l.CurrentCartId == cartId));
        Assert.Equal(ErrorType.NotFound, (await cartOrders.ClearAsync(999)).FirstError.Type);
    }

    [Fact]
    public async Task Move_pick_ticket_rules_and_taking_it_off_its_cart()
    {
        using var host = new CartsHost();
        var carts = host.Get<ICartService>();
        var c1 = (await carts.CreateStubAsync("C1", null)).Value;
        await carts.CreateStubAsync("C2", null);
        var ticket = host.PickTicket("SO-1", 2, c1);
        var cartOrders = host.Get<ICartOrderService>();

        // No source and a blank destination leave nothing to move from or to, so the result is
        // Validation.
        Assert.Equal(ErrorType.Validation, (await cartOrders.MovePickTicketToCartAsync(ticket.Id, null, " ", false)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await cartOrders.MovePickTicketToCartAsync(Guid.NewGuid(), "C1", "C2", false)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await cartOrders.MovePickTicketToCartAsync(ticket.Id, "C2", "C1", false)).FirstError.Type); // no lines on C2

        // no destination: the lines leave C1 and remember it
        var off = (await cartOrders.MovePickTicketToCartAsync(ticket.Id, "C1", null, false)).Value;
        // With no destination the reply's ToCartLabel is null, and the casts give both tuples
        // matching types for Equal.
        Assert.Equal((MoveOrderToCartStatus.Moved, 2, (string?)null), (off.Status, off.MovedLineCount, off.ToCartLabel));
        Assert.All(host.Db.PickTicketLines.AsNoTracking(), l => Assert.Equal(((int?)null, (int?)c1), (l.CurrentCartId, l.PreviousCartId)));

        // no source: every line of the ticket goes onto C2, keeping C1 as previous
        Assert.Equal(2, (await cartOrders.MovePickTicketToCartAsync(ticket.Id, null, "c2", false)).Value.MovedLineCount);
        // Moving from no cart does not overwrite PreviousCartId with null, so it still reads C1
        // after the lines land on C2.
        Assert.All(host.Db.PickTicketLines.AsNoTracking(), l => Assert.Equal(c1, l.PreviousCartId));
    }
}
