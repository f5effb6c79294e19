/*
 * Exercises legacy order packing against one LegacyHost. Orders are packed into shipping boxes
 * line by line, and boxes are closed until the order is packed complete. Units are allocated to
 * box configs by 3-D placement under each strategy, and pack-one orders are batched into cart
 * compartments, packed out, unpacked and removed from their batch. The nested Packing fixture
 * wires the scoped mediator and legacy services over the host's context, seeds a device and two
 * box configs, and sizes item CUBE5. Its Order and UserAsync helpers create in-process orders and
 * users whose group settings steer auto-pack and pack-one permissions, while callbacks passed to
 * the services collect the events they raise.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

// J56 on SQLite in memory (LegacyHost): legacy packing of orders into shipping boxes
// (IOldOrderMgmtPackingService), the 3-D box allocation behind its auto-pack (ILegacyPackingService)
// and pack-one batching and packout (IOldOrderMgmtPackOneService).
public class LegacyPackingTests
{
    /// <summary>
    /// Each test creates its own instance, and each instance its own host, so tests share no
    /// database.
    /// </summary>
    private sealed class Packing : IDisposable
    {
        public LegacyHost Host { get; } = new();
        public ServiceProvider Sp { get; }
        public Device Device { get; } = new() { Name = "PACK1", LastUserName = "packer" };
        public BoxConfig Small { get; } = new() { Name = "Small", BoxCode = "S", Length = 10, Width = 10, Height = 10, BoxWeight = 0.5m, Upc = "" };
        public BoxConfig Large { get; } = new() { Name = "Large", BoxCode = "L", Length = 20, Width = 10, Height = 10, BoxWeight = 1m, Upc = "" };
        public ItemMaster Item { get; }

        /// <summary>
        /// createLpn is written to CreateShippingLPN on the single app settings row before any
        /// service call.
        /// </summary>
        public Packing(bool createLpn = true)
        {
            var services = new ServiceCollection();
            services.AddSingleton(Host.Db).AddLogging();
            services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
            services.AddScoped<IAppSettingsService, AppSettingsService>().AddScoped<IUserService, UserService>()
                .AddScoped<ILegacyPrintingService, LegacyPrintingService>().AddScoped<ILegacyPackingService, LegacyPackingService>()
                .AddScoped<IOldOrderMgmtPackingService, OldOrderMgmtPackingService>().AddScoped<IOldOrderMgmtPackOneService, OldOrderMgmtPackOneService>()
                .AddScoped(_ => Host.Get<ILegacyNewBatchService>());
            Sp = services.BuildServiceProvider();
            Host.Db.AppSettings.Single().CreateShippingLPN = createLpn;
            Item = Host.Items("CUBE5")[0];
            (Item.Length, Item.Width, Item.Height, Item.ItemWeight) = (5, 5, 5, 2);
            Host.Db.AddRange(Device, Small, Large);
            Host.Db.SaveChanges();
        }

        public IOldOrderMgmtPackingService Service => Sp.GetRequiredService<IOldOrderMgmtPackingService>();

        /// <summary>A user in a group whose pack-one settings allow unpacking and batch removal, or not.</summary>
        public async Task<int> UserAsync(string name, bool allowUnpacking, AutoPackTriggerType autoPack = AutoPackTriggerType.None)
        {
            // Each user gets a group of its own, named after the user plus s. allowUnpacking sets
            // both unpacking and batch removal in its PackOneSettings.
            var groupId = (await new UserGroupService(Host.Db).CreateUserGroupAsync(new AddOrUpdateUserGroup
            {
                Name = name + "s",
                PackingSettings = new() { AutoPackTrigger = autoPack },
                PackOneSettings = new() { AllowOrderUnpacking = allowUnpacking, AllowBatchRemoval = allowUnpacking },
            })).Value;
            // The returned value is the user id that the pack-one calls take.
            return (await new UserService(Host.Db).CreateAsync(new AddOrUpdateUser { UserName = name, Passkey = name + "01", UserGroupId = groupId })).Value;
        }

        /// <summary>An order in process with one line per (ordered, picked) pair, all of item CUBE5.</summary>
        public OrderHeader Order(string number, params (int Ordered, int Picked)[] lines)
        {
            // Lines are numbered from 1 in the order given, all for CUBE5. A pick row is added
            // only when the picked count is above zero, so a pair such as (1, 0) leaves the line
            // unpicked.
            var order = new OrderHeader { OrderNumber = number, OrderStatus = LegacyOrderStatus.InProcess };
            var n = 0;
            foreach (var (ordered, picked) in lines)
            {
                var line = new OrderDetail { LineNumber = ++n, Quantity = ordered, ItemMasterId = Item.Id };
                if (picked > 0) line.OrderDetailPicks.Add(new OrderDetailPick { Quantity = picked, BatchName = "" });
                order.OrderDetails.Add(line);
            }
            Host.Db.OrderHeaders.Add(order);
            Host.Db.SaveChanges();
            return order;
        }

        public void Dispose()
        {
            // The provider is disposed first, because it holds the host's context as a singleton.
            Sp.Dispose();
            Host.Dispose();
        }
    }

    [Fact]
    public async Task J56_legacy_order_packed_into_shipping_boxes_and_closed()
    {
        using var p = new Packing();
        var order = p.Order("ORD1", (2, 2), (1, 1));
        // First and Last give the two lines: a, ordered and picked 2, and b, ordered and picked 1.
        var (a, b) = (order.OrderDetails.First().Id, order.OrderDetails.Last().Id);
        var added = new List<PackingBoxAdded>();
        var closed = new List<PackingBoxComplete>();
        var packed = new List<FulfillmentPackComplete>();

        // A new box is labelled with the order number plus a three-digit sequence, and takes its
        // length and code from the Small config.
        var boxes = (await p.Service.CreateShippingBoxAsync(new() { OrderId = order.Id, DeviceId = p.Device.Id, BoxConfigId = p.Small.Id }, added.Add)).Value;
        var box1 = Assert.Single(boxes);
        Assert.Equal(("ORD1-001", 10m, "S"), (box1.Label, box1.Length, box1.BoxCode));

        boxes = (await p.Service.PackOrderLinesAsync(new() { DeviceId = p.Device.Id, ShippingBoxId = box1.Id, OrderLines = [new() { OrderLineId = a, QtyToPack = 2 }] })).Value;
        // Weight is the box weight plus the packed units: 0.5 + 2 x 2 = 4.5.
        Assert.Equal((2, 4.5m), (boxes[0].ShippingBoxItems.Sum(i => i.Quantity), boxes[0].Weight));

        // Line b is picked but not packed, so closing the box opens the next one.
        var close = (await p.Service.CloseShippingBoxAsync(new() { ShippingBoxId = box1.Id, DeviceId = p.Device.Id }, closed.Add, added.Add, packed.Add)).Value;
        Assert.False(close.IsPackedComplete);
        Assert.Equal(["ORD1-001", "ORD1-002"], close.ShippingBoxes.Select(x => x.Label));
        Assert.Equal((int)ShippingBoxStatus.Complete, close.ShippingBoxes[0].Status);

        // Packing all of line b puts its one picked unit into the second box.
        boxes = (await p.Service.PackAllOrderLinesAsync(new() { DeviceId = p.Device.Id, ShippingBoxId = close.ShippingBoxes[1].Id, OrderLines = [new() { OrderLineId = b }] })).Value;
        Assert.Equal(1, boxes[1].ShippingBoxItems.Single().Quantity);
        // Line a is already packed in the first box, so packing all of it into the second adds nothing.
        boxes = (await p.Service.PackAllOrderLinesAsync(new() { DeviceId = p.Device.Id, ShippingBoxId = close.ShippingBoxes[1].Id, OrderLines = [new() { OrderLineId = a }] })).Value;
        Assert.Equal(1, boxes[1].ShippingBoxItems.Single().Quantity);

        // Closing all boxes also closes box 2. Both closes and both box additions have now been
        // reported, and the single pack-complete event lists two boxes.
        var all = (await p.Service.CloseAllShippingBoxesAsync(new() { OrderId = order.Id, DeviceId = p.Device.Id }, closed.Add, added.Add, packed.Add)).Value;
        Assert.True(all.IsPackedComplete);
        Assert.Equal([1, 2], closed.Select(c => c.BoxNumber));
        Assert.Equal(2, added.Count);
        Assert.Equal(("ORD1", 2, PackStatus.Packed), (packed.Single().OrderNumber, packed.Single().Boxes.Count, packed.Single().PackStatus));
        p.Host.Db.ChangeTracker.Clear();
        // After the tracker is cleared, the saved order is flagged packed and line a is Complete.
        Assert.True(p.Host.Db.OrderHeaders.Single().IsPackedOrVerified);
        Assert.Equal(OrderDetailStatus.Complete, p.Host.Db.OrderDetails.Single(d => d.Id == a).Status);
    }

    [Fact]
    public async Task J56_auto_pack_on_pick_allocates_the_picked_units_to_boxes_by_strategy()
    {
        using var p = new Packing();
        var order = p.Order("ORD2", (12, 12));
        var lineId = order.OrderDetails.Single().Id;
        var legacy = p.Sp.GetRequiredService<ILegacyPackingService>();

        // Eight 5-cubes fill the small box, sixteen the large one: twelve take one large box, or a
        // full small box and a second one when small boxes are preferred; fewer boxes win.
        var all = (await legacy.ComputeAllAllocationsAsync([lineId])).Value.ToDictionary(x => x.Strategy);
        Assert.Equal(["L"], all[BinPackingStrategy.MinimizeBoxCount].Bins.Select(x => x.BoxCode));
        Assert.Equal([8, 4], all[BinPackingStrategy.PreferSmallBoxes].Bins.Select(x => x.Items.Count));
        // Full use: 8 units of 125 each make 1000, the Small box's whole 10x10x10 volume.
        Assert.Equal(100m, all[BinPackingStrategy.PreferSmallBoxes].Bins[0].Utilization);
        Assert.Equal(1, (await legacy.EstimateBoxCountAsync([lineId])).Value);

        // The user's group sets AutoPackTrigger to PickingComplete, so opening the fully picked
        // order for packing packs it at once and leaves no lines to show.
        var userId = await p.UserAsync("pam", false, AutoPackTriggerType.PickingComplete);

        var lines = (await p.Service.GetPackingOrderLinesAsync(new() { OrderId = order.Id, DeviceId = p.Device.Id, UserId = userId })).Value;
        Assert.Empty(lines);
        p.Host.Db.ChangeTracker.Clear();
        var boxes = p.Host.Db.ShippingBoxes.Include(x => x.ShippingBoxItems).OrderBy(x => x.BoxNumber).ToList();
        // One Large box holds all 12 units and weighs 1 + 12 x 2 = 25.
        Assert.Equal([("ORD2-001", 12, 1m + 12 * 2)], boxes.Select(x => (x.Label, x.ShippingBoxItems.Sum(i => i.Quantity), x.Weight)));
        // The line is already fully packed, so packing it again fails validation.
        Assert.Equal("General.Validation", (await legacy.PackOrderDetailsAsync([lineId])).FirstError.Code);
    }

    [Fact]
    public async Task J56_allocation_packs_units_by_their_sizes_in_layers_not_by_volume()
    {
        using var p = new Packing();
        var legacy = p.Sp.GetRequiredService<ILegacyPackingService>();
        // Two spans on one axis are apart when one ends at or before the other begins. Two units
        // overlap only when no axis keeps them apart.
        static bool Apart(decimal a, decimal la, decimal b, decimal lb) => a + la <= b || b + lb <= a;

        // Ten 2x10x5 plates fill the small box exactly, turned and stacked in layers: every one
        // inside the box and no two overlapping.
        (p.Item.Length, p.Item.Width, p.Item.Height) = (2, 10, 5);
        p.Host.Db.SaveChanges();
        var plates = (await legacy.ComputeOptimalAllocationAsync([p.Order("ORD4", (10, 10)).OrderDetails.Single().Id])).Value;
        // Ten plates of 2 x 10 x 5 = 100 each make exactly the Small box's 1000, hence one S box
        // at 100 percent.
        Assert.Equal([("S", 10, 100m)], plates.Bins.Select(b => (b.BoxCode, b.Items.Count, b.Utilization)));
        var items = plates.Bins[0].Items;
        // Each placed unit must end within 10 on every axis, measured with its packed dimensions
        // after any turn.
        Assert.All(items, i => Assert.True(i.PositionX + i.PackedLength <= 10 && i.PositionY + i.PackedWidth <= 10 && i.PositionZ + i.PackedHeight <= 10));
        // Every ordered pair of distinct units is checked, and being apart on any one axis clears
        // the pair.
        Assert.All(items.SelectMany(a => items.Where(b => b != a), (a, b) => (a, b)), t => Assert.True(Apart(t.a.PositionX, t.a.PackedLength, t.b.PositionX, t.b.PackedLength)
            || Apart(t.a.PositionY, t.a.PackedWidth, t.b.PositionY, t.b.PackedWidth) || Apart(t.a.PositionZ, t.a.PackedHeight, t.b.PositionZ, t.b.PackedHeight)));

        // Two 6-cubes take under half the small box's volume, but only one fits in it.
        (p.Item.Length, p.Item.Width, p.Item.Height) = (6, 6, 6);
        p.Host.Db.SaveChanges();
        var cubes = (await legacy.ComputeAllAllocationsAsync([p.Order("ORD5", (2, 2)).OrderDetails.Single().Id])).Value.ToDictionary(x => x.Strategy);
        // Each 6-cube uses 6 of the 10 on every side, so PreferSmallBoxes opens a second Small
        // box. The Large box's length of 20 holds both side by side.
        Assert.Equal([1, 1], cubes[BinPackingStrategy.PreferSmallBoxes].Bins.Select(b => b.Items.Count));
        Assert.Equal(["L"], cubes[BinPackingStrategy.MinimizeBoxCount].Bins.Select(b => b.BoxCode));
    }

    [Fact]
    public async Task J56_pack_one_orders_batched_by_compartment_packed_out_and_unpacked()
    {
        using var p = new Packing();
        var cartType = new CartType { Name = "PackOne", Description = "" };
        cartType.CartCompartments.Add(new CartCompartment { CompartmentName = "A", Sequence = 1 });
        cartType.CartCompartments.Add(new CartCompartment { CompartmentName = "B", Sequence = 2 });
        p.Host.Db.CartTypes.Add(cartType);
        // PO2 is ordered 2 but picked 1, while PO1 and PO3 are fully picked.
        var orders = new[] { p.Order("PO1", (1, 1)), p.Order("PO2", (2, 1)), p.Order("PO3", (1, 1)) };
        int[] ids = [.. orders.Select(o => o.Id)];
        // paco's group allows unpacking and batch removal, and tim's does not.
        var (packer, temp) = (await p.UserAsync("paco", true), await p.UserAsync("tim", false));
        var packOne = p.Sp.GetRequiredService<IOldOrderMgmtPackOneService>();

        Assert.False((await packOne.AssignOrdersToPackOneCartTypeAsync(cartType.Id, ids)).IsError);
        var locked = new List<int>();
        // With two compartments, three orders make two batches, and the lock callback receives all
        // three order ids.
        var batches = (await packOne.BatchOrdersAsync(new(cartType.Id, ids, locked.AddRange))).Value.ToList();
        Assert.Equal((2, 3), (batches.Count, locked.Count));
        var entries = (await packOne.GetPackOneOrdersByBatchIdAsync(batches[0])).Value;
        // Orders fill the compartments in sequence order, A and then B.
        Assert.Equal([("PO1", "A"), ("PO2", "B")], entries.Select(e => (e.OrderNumber, e.CartCompartment)));
        // Without the pack-one app, an order of a batch brings up the batch's orders as packing rows.
        var list = (await p.Service.GetPackingOrdersByFulfillmentNumberAsync(p.Device.Id, packer, "po2")).Value;
        Assert.Equal(batches[0], list.BatchId);
        Assert.Equal(["PO1", "PO2"], list.PackingOrders.Select(o => o.OrderNumber));

        // PO2 is picked one short: packed out short, printed at the device and reported to the host.
        var printed = new List<(int, int)>();
        PackOneComplete? host = null;
        var po2 = new PackOneCompletePackout { OrderId = ids[1], BoxConfigId = p.Small.Id, Details = [new() { OrderLineId = orders[1].OrderDetails.Single().Id, Qty = 1 }] };
        // Packing 1 of 2 ordered gives PackedWithShortPacks. The box closes at once, weighing 0.5
        // + 1 x 2 = 2.5.
        var boxId = (await packOne.CompletePackOnePackoutAsync(packer, p.Device.Id, po2, (d, o) => printed.Add((d, o)), c => host = c)).Value;
        Assert.Equal([(p.Device.Id, ids[1])], printed);
        Assert.Equal(("PO2", (int)PackStatus.PackedWithShortPacks, 1), (host!.OrderNumber, host.Status, host.PickedQty));
        var box = p.Host.Db.ShippingBoxes.Single(b => b.Id == boxId);
        Assert.Equal((ShippingBoxStatus.Complete, "PO2-001", 2.5m), (box.Status, box.Label, box.Weight));
        // A second packout of the same order is a Conflict, and packing 2 of a line picked 1 fails
        // validation.
        Assert.Equal("General.Conflict", (await packOne.CompletePackOnePackoutAsync(packer, p.Device.Id, po2, (_, _) => { }, _ => { })).FirstError.Code);
        var overPack = new PackOneCompletePackout { OrderId = ids[0], Details = [new() { OrderLineId = orders[0].OrderDetails.Single().Id, Qty = 2 }] };
        Assert.Equal("General.Validation", (await packOne.CompletePackOnePackoutAsync(packer, p.Device.Id, overPack, (_, _) => { }, _ => { })).FirstError.Code);

        // Unpacking needs a user group that allows it; unpacked, PO2 can be taken out of its batch.
        Assert.Equal("General.Forbidden", (await packOne.UnverifyPackOneOrderAsync(temp, ids[1])).FirstError.Code);
        // Unverify returns the order id. Repeating it is a Conflict, since the order is no longer
        // packed.
        Assert.Equal(ids[1], (await packOne.UnverifyPackOneOrderAsync(packer, ids[1])).Value);
        Assert.Equal("General.Conflict", (await packOne.UnverifyPackOneOrderAsync(packer, ids[1])).FirstError.Code);
        Assert.False((await packOne.UnPackOrderForBatchRemoval(packer, ids[1])).IsError);
        p.Host.Db.ChangeTracker.Clear();
        var order = p.Host.Db.OrderHeaders.Include(o => o.ShippingBoxes).Single(o => o.Id == ids[1]);
        // Removal from the batch clears BatchId and deletes the order's shipping boxes.
        Assert.Equal((false, null, 0), (order.IsPackedOrVerified, order.BatchId, order.ShippingBoxes.Count));
        Assert.Equal("General.Conflict", (await packOne.UnassignOrdersFromPackOneCartTypeAsync(ids)).FirstError.Code);
    }

    [Fact]
    public async Task J56_empty_box_closes_without_items_and_unknown_box_configs()
    {
        // With CreateShippingLPN off, the box takes the given Lpn as its label.
        using var p = new Packing(createLpn: false);
        var order = p.Order("ORD3", (1, 1));
        var closed = new List<PackingBoxComplete>();

        // An unknown box config still gives a box, without a config and with no size.
        var box = (await p.Service.CreateShippingBoxAsync(new() { OrderId = order.Id, DeviceId = p.Device.Id, BoxConfigId = 999, Lpn = "LPN-9" }, _ => { })).Value.Single();
        Assert.Equal(("LPN-9", null, 0m), (box.Label, box.BoxConfigId, box.Length));
        // Changing a box to an unknown config is NotFound, even though creating a box with one was
        // not.
        Assert.Equal("General.NotFound", (await p.Service.UpdateShippingBoxConfigAsync(new() { ShippingBoxId = box.Id, BoxConfigId = 999 })).FirstError.Code);

        // Closing the empty box closes it and reports it with no items; the picked unit keeps the
        // order from being packed complete.
        var close = (await p.Service.CloseShippingBoxAsync(new() { ShippingBoxId = box.Id, DeviceId = p.Device.Id }, closed.Add, _ => { }, _ => { })).Value;
        Assert.False(close.IsPackedComplete);
        Assert.Equal((int)ShippingBoxStatus.Complete, close.ShippingBoxes.Single().Status);
        // Items is expected to be non-null, only empty.
        Assert.Empty(closed.Single().Items!);
    }
}
