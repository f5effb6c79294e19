/*
 * Builds the legacy printing, mass mail, cart, box config, print job and document services over
 * one in-memory context and checks their effects on it. Held print messages are released to the
 * queue of the station that owns a device, then marked printed, reprinted and removed. Mass mail
 * queues a batch's orders to a station. Old order management moves and clears cart lines. New
 * print jobs and legacy messages follow each other's changes through mediator handlers, and box
 * configs are kept by code.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Carts.Models;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.PrintJobs.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using Mediator;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

// J56-J58 on SQLite in memory (TestDb): the legacy packing, printing, mass mail and old order management
// services built from a ServiceCollection with the generated AddMediator, as a caller builds them.
public class LegacyPackingPrintingTests
{
    /// <summary>
    /// The context is a singleton, so every scoped service and mediator handler writes to the same
    /// database the test reads. The blob store gets a fresh directory under the temp path for each
    /// provider, so runs never share blobs.
    /// </summary>
    private static ServiceProvider Build(ManagerContext db)
    {
        var services = new ServiceCollection();
        services.AddSingleton(db).AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<ILegacyPrintingService, LegacyPrintingService>().AddScoped<ILegacyMassMailService, LegacyMassMailService>()
            .AddScoped<IOldOrderMgmtCartOrderService, OldOrderMgmtCartOrderService>()
            .AddScoped<ILegacyBoxConfigService, LegacyBoxConfigService>()
            .AddScoped<IPrintJobService, PrintJobService>().AddScoped<IDocumentService, DocumentService>()
            .AddSingleton<IDocumentBlobStore>(new DocumentBlobStore(Path.Combine(Path.GetTempPath(), "cynotia-legacy3-blobs", Guid.NewGuid().ToString("N"))));
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Saves a print station with two named printers and a device bound to it, so lookups by the
    /// device resolve to this station's name and printers.
    /// </summary>
    private static PrintStation Station(ManagerContext db, string name, string device)
    {
        var station = new PrintStation { Name = name, Printer1 = new Printer { Name = name + "-P1" }, Printer2 = new Printer { Name = name + "-P2" } };
        db.PrintStations.Add(station);
        db.Devices.Add(new Device { Name = device, PrintStation = station });
        db.SaveChanges();
        return station;
    }

    /// <summary>
    /// Every job starts on Hold with an empty print queue. GetPrintMessagesAsync is expected to
    /// return none of these jobs before one is released at a device.
    /// </summary>
    private static LegacyPrintJob Job(string reference, string document) => new()
    {
        DocumentName = document, DocumentData = "AA==", ReferenceNumber = reference, PrintQueue = "", DefaultPrinter = DefaultPrinter.Printer1, PrintStatus = PrintMessageStatus.Hold,
    };

    [Fact]
    public async Task J57_legacy_print_messages_printed_at_the_device_station_marked_and_reprinted()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var printing = sp.GetRequiredService<ILegacyPrintingService>();
        Station(db, "Pack 1", "HH-1");

        // Two jobs share OF-1, so releasing that reference moves both of them. The OF-2 job stays
        // held for the unknown-device case below.
        Assert.Equal(0, (await printing.InsertMultiplePrintJobsAsync([Job("OF-1", "Label"), Job("OF-1", "Packing slip"), Job("OF-2", "Label")])).ErrorCode);
        Assert.Equal("Pack 1", await printing.GetPrintStationByDeviceAsync("HH-1"));
        Assert.Equal(2, (await printing.GetPrintersByDeviceAsync("HH-1")).Count);
        Assert.Empty(await printing.GetPrintMessagesAsync());

        // Releasing OF-1 at device HH-1 puts both of its jobs in the queue named after the
        // device's station, Pack 1, in insertion order.
        var print = await printing.PrintMessageAsync("OF-1", "HH-1");
        Assert.Equal(0, print.ErrorCode);
        var queued = await printing.GetPrintMessagesByPrintQueueAsync("Pack 1");
        Assert.Equal(["Label", "Packing slip"], queued.Select(j => j.DocumentName));
        Assert.Equal(2, (await printing.GetPrintMessagesByDeviceAndReferencePrinter1Async("HH-1", "OF-1")).Count);

        // Once both are marked printed, the plain device-and-reference query returns nothing. The
        // overload called with true still returns both, so that flag brings printed messages back.
        Assert.Equal(0, (await printing.MarkMultiplePrintJobsPrintedAsync(queued.Select(j => j.Id).ToList())).ErrorCode);
        Assert.Empty(await printing.GetPrintMessagesByDeviceAndReferenceAsync("HH-1", "OF-1"));
        Assert.Equal(2, (await printing.GetPrintMessagesByDeviceAndReferenceNumberAsync("HH-1", "OF-1", true)).Count);

        ReprintMessage? reprint = null;
        // The reprint callback receives a ReprintMessage that carries the station queue, and the
        // job returns to Pending.
        Assert.Equal(0, (await printing.MarkPrintJobForReprintAsync(queued[0].Id, m => reprint = m)).ErrorCode);
        Assert.Equal("Pack 1", reprint!.PrintQueue);
        Assert.Equal(PrintMessageStatus.Pending, (await printing.GetPrintJobAsync(queued[0].Id))!.PrintStatus);

        // rules: an unknown device has no station, a removed message cannot be reprinted
        Assert.Equal(1, (await printing.PrintMessageAsync("OF-2", "HH-9")).ErrorCode);
        // Removing by reference deletes both OF-1 jobs, so reprinting the first of them afterwards
        // fails with ErrorCode 1.
        Assert.Equal(0, (await printing.RemovePrintJobByReferenceNumbersAsync(["OF-1"])).ErrorCode);
        Assert.Equal(1, (await printing.MarkPrintJobForReprintAsync(queued[0].Id, _ => { })).ErrorCode);
        Assert.Single(await printing.GetPrintMessagesByDateAsync(DateTime.Now));
    }

    [Fact]
    public async Task J57_mass_mail_queues_a_batch_to_a_print_station_and_requeues_one()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var printing = sp.GetRequiredService<ILegacyPrintingService>();
        var massMail = sp.GetRequiredService<ILegacyMassMailService>();
        var station = Station(db, "Mail 1", "HH-1");
        var batch = new Batch { Name = "B-1", Notes = "" };
        batch.OrderHeaders.Add(new OrderHeader { OrderNumber = "O-1" });
        batch.OrderHeaders.Add(new OrderHeader { OrderNumber = "O-2" });
        db.Batches.Add(batch);
        db.SaveChanges();
        // O-3 is not in the batch. O-2 has two jobs, and the second of them is marked printed
        // before queuing.
        await printing.InsertMultiplePrintJobsAsync([Job("O-1", "Label"), Job("O-2", "Label"), Job("O-2", "Invoice"), Job("O-3", "Label")]);
        var printed = (await printing.GetPrintMessagesByReferenceNumberAsync("O-2"))[1].Id;
        await printing.MarkPrintJobPrintedAsync(printed);

        // Of the batch's three jobs, the two unprinted ones are queued and the printed one is
        // counted as AlreadyPrinted, with none printing. The O-3 job lies outside the batch and is
        // not queued.
        var result = (await massMail.QueueBatchAsync(batch.Id, station.Id)).Value;
        Assert.Equal(("B-1", 2, 1, 0), (result.BatchName, result.Queued, result.AlreadyPrinted, result.AlreadyPrinting));
        Assert.Equal(2, (await printing.GetPrintMessagesByPrintQueueAsync("Mail 1")).Count);

        // Requeueing the printed message by id puts it back in the station's queue, which raises
        // the count to three.
        Assert.Equal(1, (await massMail.RequeueMessagesAsync([printed], station.Id)).Value.Queued);
        Assert.Equal(3, (await printing.GetPrintMessagesByPrintQueueAsync("Mail 1")).Count);

        // An unknown batch id or station id gives an ErrorOr NotFound rather than a numeric code.
        Assert.Equal("General.NotFound", (await massMail.QueueBatchAsync(999, station.Id)).FirstError.Code);
        Assert.Equal("General.NotFound", (await massMail.RequeueMessagesAsync([printed], 999)).FirstError.Code);
    }

    [Fact]
    public async Task J58_old_order_management_moves_an_order_to_a_cart_and_clears_a_cart()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var carts = sp.GetRequiredService<IOldOrderMgmtCartOrderService>();
        // Labels are stored upper case, and the calls below pass a1 and " b1 ", so cart lookup
        // ignores case and surrounding spaces.
        var (a, b) = (new Cart { Label = "A1", StagingLocation = "" }, new Cart { Label = "B1", StagingLocation = "" });
        var item = new ItemMaster { ItemNumber = "I-1", IsActive = true };
        var (o1, o2) = (new OrderHeader { OrderNumber = "O-1" }, new OrderHeader { OrderNumber = "O-2" });
        db.AddRange(a, b, item, o1, o2);
        db.SaveChanges();
        db.OrderDetails.AddRange(
            new OrderDetail { OrderHeader = o1, ItemMaster = item, LineNumber = 1, Quantity = 1, CurrentCartId = a.Id },
            new OrderDetail { OrderHeader = o1, ItemMaster = item, LineNumber = 2, Quantity = 1, CurrentCartId = a.Id },
            new OrderDetail { OrderHeader = o2, ItemMaster = item, LineNumber = 1, Quantity = 1, CurrentCartId = b.Id });
        db.SaveChanges();

        // Without confirmation the move only returns ConfirmationRequired. With confirmation both
        // O-1 lines move, and the result reports the target cart's stored label.
        var ask = (await carts.MoveOrderToCartAsync(o1.Id, "a1", " b1 ", false)).Value;
        Assert.Equal(MoveOrderToCartStatus.ConfirmationRequired, ask.Status);
        var moved = (await carts.MoveOrderToCartAsync(o1.Id, "a1", " b1 ", true)).Value;
        Assert.Equal((MoveOrderToCartStatus.Moved, 2, "B1"), (moved.Status, moved.MovedLineCount, moved.ToCartLabel));
        // Clearing the tracker makes the counts read saved rows. The two moved lines keep A1 as
        // their PreviousCartId.
        db.ChangeTracker.Clear();
        Assert.Equal(3, db.OrderDetails.Count(od => od.CurrentCartId == b.Id));
        Assert.Equal(2, db.OrderDetails.Count(od => od.PreviousCartId == a.Id));

        // A move whose source and target are the same fails validation, and an unknown target cart
        // is NotFound. A1 no longer holds O-1's lines, so moving from it again is also NotFound.
        Assert.Equal("General.Validation", (await carts.MoveOrderToCartAsync(o1.Id, "B1", "b1", true)).FirstError.Code);
        Assert.Equal("General.NotFound", (await carts.MoveOrderToCartAsync(o1.Id, "A1", "Z9", true)).FirstError.Code);
        Assert.Equal("General.NotFound", (await carts.MoveOrderToCartAsync(o1.Id, "A1", "B1", true)).FirstError.Code);

        // All three lines now sit on B1, so clearing it leaves no line on any cart. An unknown
        // cart id is NotFound.
        Assert.False((await carts.ClearAsync(b.Id)).IsError);
        db.ChangeTracker.Clear();
        Assert.Equal(0, db.OrderDetails.Count(od => od.CurrentCartId != null));
        Assert.Equal("General.NotFound", (await carts.ClearAsync(999)).FirstError.Code);
    }

    [Fact]
    public async Task J57_print_jobs_and_legacy_messages_mirror_each_other_through_the_mediator()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var order = new SalesOrder { OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "", Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "" };
        var fulfillment = new OrderFulfillment { OrderFulfillmentNumber = "OF-1", Order = order, FulfillableConsolidation = new FulfillableConsolidation { Order = order, Notes = "" } };
        var doc = new Document { Name = "Label 1", RefNumber = "OF-1", Kind = DocumentKind.ShippingLabel, DataUrl = "blob://none", DataFormat = PrintJobDocumentFileFormat.Pdf, OrderFulfillment = fulfillment };
        db.Documents.Add(doc);
        db.SaveChanges();

        // PrintJobChangedHandler: a new job writes its legacy message
        var jobId = (await sp.GetRequiredService<IPrintJobService>().CreateAsync(new AddOrUpdatePrintJob { DocumentId = doc.Id }, "t")).Value;
        // The mirrored message is linked back to its job by SourcePrintJobId. It takes the
        // document's Name and RefNumber, and the Pdf data format becomes DocumentType.PDF.
        var message = db.PrintMessages.Single(pm => pm.SourcePrintJobId == jobId);
        Assert.Equal(("Label 1", "OF-1", DocumentType.PDF), (message.DocumentName, message.ReferenceNumber, message.DocumentType));

        // A later change whose download fails keeps the document data the message holds
        var jobs = sp.GetRequiredService<IPrintJobService>();
        // Uploading two bytes gives a real blob URL, so the first reprint downloads them into the
        // message. The second reprint points at a URL with no blob, and the message keeps the data
        // from the first download.
        doc.DataUrl = await sp.GetRequiredService<IDocumentBlobStore>().UploadAsync(doc.Id, [1, 2], "pdf");
        db.SaveChanges();
        Assert.False((await jobs.ReprintAsync(jobId, null)).IsError);
        doc.DataUrl = "blob://none";
        db.SaveChanges();
        Assert.False((await jobs.ReprintAsync(jobId, null)).IsError);
        db.ChangeTracker.Clear();
        Assert.Equal("AQI=", db.PrintMessages.Single(pm => pm.SourcePrintJobId == jobId).DocumentData);

        // OldPrintingCoordinator: the old agent marks the message printed, the job follows; removal deletes the job
        var printing = sp.GetRequiredService<ILegacyPrintingService>();
        // Marking the legacy message printed by its own id carries the Printed status to the
        // source job. Removing the message deletes that job as well.
        Assert.Equal(0, (await printing.MarkPrintJobPrintedAsync(message.Id)).ErrorCode);
        db.ChangeTracker.Clear();
        Assert.Equal(PrintJobStatus.Printed, db.PrintJobs.Single(j => j.Id == jobId).Status);
        Assert.Equal(0, (await printing.RemovePrintJobAsync([message.Id])).ErrorCode);
        db.ChangeTracker.Clear();
        Assert.False(db.PrintJobs.Any(j => j.Id == jobId));
    }

    [Fact]
    public async Task J56_legacy_box_configs_created_patched_and_deleted_by_code_and_unknown_box_config()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var boxes = sp.GetRequiredService<ILegacyBoxConfigService>();
        // Creating twice with the same BoxCode gives a Conflict.
        var data = new LegacyAddOrUpdateBoxConfig { Name = "Small", BoxCode = "S1", Length = 10, Width = 8, Height = 4, BoxWeight = 0.2m, Upc = "" };
        var id = (await boxes.CreateAsync(data)).Value;
        Assert.Equal("General.Conflict", (await boxes.CreateAsync(data)).FirstError.Code);

        // A patch with a field list changes only Name: the Length of 99 is ignored, and the stored
        // Length stays 10.
        Assert.False((await boxes.PatchAsync("S1", new LegacyAddOrUpdateBoxConfig { Name = "Small box", Length = 99 }, ["Name"])).IsError);
        // AddOrUpdate with a code that does not exist yet creates a second config, M1.
        Assert.False((await boxes.AddOrUpdateAsync("M1", new LegacyAddOrUpdateBoxConfig { Name = "Medium", BoxCode = "M1", Upc = "" })).IsError);
        db.ChangeTracker.Clear();
        var small = db.BoxConfigs.Single(b => b.Id == id);
        Assert.Equal(("Small box", 10m), (small.Name, small.Length));
        Assert.Equal(2, db.BoxConfigs.Count());

        // Update and patch of an unknown code are NotFound. Delete works by code or by id, and a
        // second delete of the same id is NotFound.
        Assert.Equal("General.NotFound", (await boxes.UpdateAsync("X9", data)).FirstError.Code);
        Assert.Equal("General.NotFound", (await boxes.PatchAsync("X9", data, ["Name"])).FirstError.Code);
        Assert.False((await boxes.DeleteAsync("M1")).IsError);
        Assert.False((await boxes.DeleteAsync(id)).IsError);
        Assert.Equal("General.NotFound", (await boxes.DeleteAsync(id)).FirstError.Code);
    }
}
