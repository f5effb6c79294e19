using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.Documents.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>
/// J16 documents: IDocumentService with IDocumentBlobStore (the file system store, in a temporary
/// folder).
/// </summary>
public class DocumentServiceTests
{
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3];
    private static readonly byte[] Pdf = "%PDF-1.7 body"u8.ToArray();

    /// <summary>A shipping package (with the order, consolidation and fulfillment it needs) to own documents.</summary>
    private static Guid SeedShippingPackage(CallerHost host)
    {
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var consolidation = new FulfillableConsolidation { Order = order };
        var fulfillment = new OrderFulfillment { OrderFulfillmentNumber = "SO-1-1", Order = order, FulfillableConsolidation = consolidation };
        var package = new ShippingPackage { OrderFulfillment = fulfillment };
        host.Seed(order, consolidation, fulfillment, package);
        return package.Id;
    }

    private static AddOrUpdateDocument Label(Guid packageId, byte[]? data, PrintJobDocumentFileFormat format = PrintJobDocumentFileFormat.Png) => new()
    {
        Kind = DocumentKind.ShippingLabel, Name = "Label", DataFormat = format, ShippingPackageId = packageId,
        Data = data == null ? null : Convert.ToBase64String(data),
    };

    [Fact]
    public async Task A_document_keeps_its_bytes_in_the_blob_store_through_update_and_delete()
    {
        using var host = new CallerHost();
        var packageId = SeedShippingPackage(host);
        var documents = host.Get<IDocumentService>();
        var blobs = host.Get<IDocumentBlobStore>();

        var id = (await documents.CreateAsync(Label(packageId, Png), "ann")).Value;
        string firstUrl = (await host.Db.Documents.AsNoTracking().SingleAsync(d => d.Id == id)).DataUrl;
        Assert.Equal(Png, await blobs.DownloadAsync(firstUrl));

        var update = Label(packageId, Pdf, PrintJobDocumentFileFormat.Pdf);
        update.Id = id;
        update.Name = "Label 2";
        Assert.False((await documents.UpdateAsync(update, "bob")).IsError);
        var stored = await host.Db.Documents.AsNoTracking().SingleAsync(d => d.Id == id);
        Assert.Equal(("Label 2", "bob"), (stored.Name, stored.UpdatedBy));
        Assert.Equal(Pdf, await blobs.DownloadAsync(stored.DataUrl));
        Assert.False(File.Exists(new Uri(firstUrl).LocalPath));

        Assert.False((await documents.DeleteAsync(id)).IsError);
        Assert.False(await host.Db.Documents.AnyAsync());
        Assert.False(File.Exists(new Uri(stored.DataUrl).LocalPath));
        await Assert.ThrowsAsync<ArgumentException>(() => blobs.DownloadAsync("https://elsewhere/x.png"));
    }

    [Fact]
    public async Task Requests_are_checked_for_name_sizes_owner_and_data()
    {
        using var host = new CallerHost();
        var packageId = SeedShippingPackage(host);
        var documents = host.Get<IDocumentService>();

        async Task<string> Code(Action<AddOrUpdateDocument> change)
        {
            var data = Label(packageId, Png);
            change(data);
            return (await documents.CreateAsync(data, "ann")).FirstError.Code;
        }

        Assert.Equal("Document.DataNull", (await documents.CreateAsync(null!, "ann")).FirstError.Code);
        Assert.Equal("Document.NameRequired", await Code(d => d.Name = " "));
        Assert.Equal("Document.InvalidWidth", await Code(d => d.Width = 0));
        Assert.Equal("Document.OwnerRequired", await Code(d => d.ShippingPackageId = null));
        Assert.Equal("Document.OwnerRequired", await Code(d => d.OrderFulfillmentId = Guid.NewGuid()));
        Assert.Equal("Document.ShippingPackageNotFound", await Code(d => d.ShippingPackageId = Guid.NewGuid()));
        Assert.Equal("Document.InvalidBase64", await Code(d => d.Data = "not base64!"));
        Assert.Equal("Document.DataEmpty", await Code(d => d.Data = ""));
        Assert.Equal("Document.DataFormatMismatch", await Code(d => d.DataFormat = PrintJobDocumentFileFormat.Pdf));

        Assert.Equal("Document.NotFound", (await documents.UpdateAsync(Label(packageId, null), "ann")).FirstError.Code);
        Assert.Equal("Document.NotFound", (await documents.DeleteAsync(Guid.NewGuid())).FirstError.Code);
        Assert.Equal("Document.IdsNull", (await documents.DeleteAsync((IReadOnlyList<Guid>)null!)).FirstError.Code);
        Assert.False((await documents.DeleteAsync([Guid.NewGuid()])).IsError);
    }

    [Fact]
    public async Task A_patch_changes_only_the_provided_fields_and_keeps_the_blob()
    {
        using var host = new CallerHost();
        var packageId = SeedShippingPackage(host);
        var documents = host.Get<IDocumentService>();
        var create = Label(packageId, Png);
        create.Description = "first";
        var id = (await documents.CreateAsync(create, "ann")).Value;
        string dataUrl = (await host.Db.Documents.AsNoTracking().SingleAsync()).DataUrl;

        var patch = new AddOrUpdateDocument { Name = "", Description = "second", RefNumber = "R1" };
        Assert.False((await documents.PatchAsync(id, patch, [nameof(patch.Description), nameof(patch.RefNumber)], "bob")).IsError);

        var stored = await host.Db.Documents.AsNoTracking().SingleAsync();
        Assert.Equal(("Label", "second", "R1", dataUrl), (stored.Name, stored.Description, stored.RefNumber, stored.DataUrl));
        Assert.Equal(ErrorType.Validation, (await documents.PatchAsync(id, patch, [], "bob")).FirstError.Type);
        Assert.Equal("Document.NameRequired", (await documents.PatchAsync(id, patch, [nameof(patch.Name)], "bob")).FirstError.Code);
        Assert.Equal("Document.OwnerRequired", (await documents.PatchAsync(id, patch, [nameof(patch.ShippingPackageId)], "bob")).FirstError.Code);
        Assert.Equal("Document.NotFound", (await documents.PatchAsync(Guid.NewGuid(), patch, [nameof(patch.Description)], "bob")).FirstError.Code);
    }

    [Fact]
    public async Task Create_and_queue_print_saves_document_and_job_together_or_neither()
    {
        using var host = new CallerHost();
        var packageId = SeedShippingPackage(host);
        var documents = host.Get<IDocumentService>();

        var queued = await documents.CreateAndQueuePrintAsync(Label(packageId, Png), new AddPrintRequest { Sequence = 2 }, new QueuePrintConfig { Paused = true }, "ann");
        var job = await host.Db.PrintJobs.AsNoTracking().Include(j => j.Document).SingleAsync(j => j.Id == queued.Value.PrintJobId);
        Assert.Equal((queued.Value.DocumentId, PrintJobStatus.Paused, 2), (job.DocumentId, job.Status, job.Sequence));
        Assert.Equal(Png, await host.Get<IDocumentBlobStore>().DownloadAsync(job.Document.DataUrl));
        Assert.Equal("Document.DataNull", (await documents.CreateAndQueuePrintAsync(Label(packageId, null), new(), new(), "ann")).FirstError.Code);

        // A print purpose that does not exist fails the job's save: the document row is rolled
        // back and its uploaded blob removed.
        await Assert.ThrowsAnyAsync<Exception>(() => documents.CreateAndQueuePrintAsync(
            Label(packageId, Pdf, PrintJobDocumentFileFormat.Pdf), new AddPrintRequest { PrintPurposeId = Guid.NewGuid() }, new(), "ann"));
        Assert.Equal(1, await host.Db.Documents.CountAsync());
        Assert.Single(Directory.GetFiles(host.BlobFolder, "*", SearchOption.AllDirectories));

        // A blob still named by a document is not an orphan.
        await documents.DeleteOrphanedBlobsAsync([job.Document.DataUrl]);
        Assert.Single(Directory.GetFiles(host.BlobFolder, "*", SearchOption.AllDirectories));
    }
}
