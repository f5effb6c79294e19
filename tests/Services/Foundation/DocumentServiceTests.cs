/*
 * Checks IDocumentService with the file-system IDocumentBlobStore on CallerHost, where a
 * document's bytes live in a blob file whose URL is stored in DataUrl. SeedPackage supplies a
 * shipping package as owner, and Label builds a request around it. Tests follow the blob through
 * patch, update and delete, check validation error codes, and check that create-and-queue-print
 * keeps document, print job and blob together.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.Documents.Models;
using Microsoft.EntityFrameworkCore;
using Format = CYNOTIA.Mgr.Dom.Entities.Enums.PrintJobDocumentFileFormat;

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J16 documents: IDocumentService with the file system IDocumentBlobStore.</summary>
public class DocumentServiceTests
{
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1];
    /// <summary>
    /// The Pdf bytes come from a UTF-8 literal, while Png is a fixed byte array.
    /// </summary>
    private static readonly byte[] Pdf = "%PDF-1.7 x"u8.ToArray();

    private static Guid SeedPackage(CallerHost host)
    {
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var consolidation = new FulfillableConsolidation { Order = order };
        // The consolidation and the fulfillment share one order, so the package hangs off that
        // single order.
        var package = new ShippingPackage { OrderFulfillment = new OrderFulfillment { Order = order, FulfillableConsolidation = consolidation } };
        host.Seed(order, consolidation, package);
        return package.Id;
    }

    /// <summary>
    /// Data is sent as base64, and a null byte array leaves Data null so the service's null-data
    /// checks can be reached.
    /// </summary>
    private static AddOrUpdateDocument Label(Guid owner, byte[]? data, Format format = Format.Png) =>
        new() { Name = "Label", DataFormat = format, ShippingPackageId = owner, Data = data == null ? null : Convert.ToBase64String(data) };

    [Fact]
    public async Task Bytes_kept_in_blob_store_through_patch_update_delete()
    {
        using var host = new CallerHost();
        var owner = SeedPackage(host);
        var (documents, blobs) = (host.Get<IDocumentService>(), host.Get<IDocumentBlobStore>());
        Task<Document> Stored() => host.Db.Documents.AsNoTracking().SingleAsync();

        var id = (await documents.CreateAsync(Label(owner, Png), "ann")).Value;
        string firstUrl = (await Stored()).DataUrl;
        // The blob store returns exactly the bytes sent.
        Assert.Equal(Png, await blobs.DownloadAsync(firstUrl));

        var patch = new AddOrUpdateDocument { Name = "", Description = "d", RefNumber = "R1" };
        // Only the listed fields are applied, so the patch's empty Name is ignored and the blob
        // URL is untouched.
        Assert.False((await documents.PatchAsync(id, patch, ["Description", "RefNumber"], "bob")).IsError);
        var patched = await Stored();
        Assert.Equal(("Label", "d", "R1", firstUrl), (patched.Name, patched.Description, patched.RefNumber, patched.DataUrl));
        // Listing Name applies the empty name and fails.
        Assert.Equal("Document.NameRequired", (await documents.PatchAsync(id, patch, ["Name"], "bob")).FirstError.Code);

        var update = Label(owner, Pdf, Format.Pdf);
        update.Id = id;
        Assert.False((await documents.UpdateAsync(update, "bob")).IsError);
        var stored = await Stored();
        Assert.Equal(Pdf, await blobs.DownloadAsync(stored.DataUrl));
        // DataUrl is a file URI; the update wrote a new blob and removed the old file.
        Assert.False(File.Exists(new Uri(firstUrl).LocalPath));

        Assert.False((await documents.DeleteAsync(id)).IsError);
        Assert.False(await host.Db.Documents.AnyAsync() || File.Exists(new Uri(stored.DataUrl).LocalPath));
    }

    [Fact]
    public async Task Requests_checked_for_name_owner_data_ids()
    {
        using var host = new CallerHost();
        var owner = SeedPackage(host);
        var documents = host.Get<IDocumentService>();
        async Task<string> Code(Action<AddOrUpdateDocument> change)
        {
            var data = Label(owner, Png);
            change(data);
            return (await documents.CreateAsync(data, "ann")).FirstError.Code;
        }

        Assert.Equal("Document.NameRequired", await Code(d => d.Name = " "));
        // A second owner alongside the shipping package is refused as OwnerRequired.
        Assert.Equal("Document.OwnerRequired", await Code(d => d.OrderFulfillmentId = Guid.NewGuid()));
        Assert.Equal("Document.ShippingPackageNotFound", await Code(d => d.ShippingPackageId = Guid.NewGuid()));
        Assert.Equal("Document.InvalidBase64", await Code(d => d.Data = "not base64!"));
        // Declaring Pdf over the Png bytes is caught as a mismatch.
        Assert.Equal("Document.DataFormatMismatch", await Code(d => d.DataFormat = Format.Pdf));
        // Label sets no Id, so the update finds no document.
        Assert.Equal("Document.NotFound", (await documents.UpdateAsync(Label(owner, null), "ann")).FirstError.Code);
        // The cast picks the list overload of DeleteAsync.
        Assert.Equal("Document.IdsNull", (await documents.DeleteAsync((IReadOnlyList<Guid>)null!)).FirstError.Code);
    }

    [Fact]
    public async Task Create_and_queue_print_saves_both_or_neither()
    {
        using var host = new CallerHost();
        var owner = SeedPackage(host);
        var documents = host.Get<IDocumentService>();
        int Blobs() => Directory.GetFiles(host.BlobFolder, "*", SearchOption.AllDirectories).Length;

        // A paused queue config gives the job status Paused, and the request's Sequence of 2 is
        // kept.
        var queued = (await documents.CreateAndQueuePrintAsync(Label(owner, Png), new AddPrintRequest { Sequence = 2 }, new QueuePrintConfig { Paused = true }, "ann")).Value;
        var job = await host.Db.PrintJobs.AsNoTracking().Include(j => j.Document).SingleAsync();
        Assert.Equal((queued.PrintJobId, queued.DocumentId, PrintJobStatus.Paused, 2), (job.Id, job.DocumentId, job.Status, job.Sequence));
        Assert.Equal("Document.DataNull", (await documents.CreateAndQueuePrintAsync(Label(owner, null), new(), new(), "ann")).FirstError.Code);

        // An unknown print purpose fails the job's save: document rolled back, blob removed.
        await Assert.ThrowsAnyAsync<DbUpdateException>(() => documents.CreateAndQueuePrintAsync(
            Label(owner, Pdf, Format.Pdf), new AddPrintRequest { PrintPurposeId = Guid.NewGuid() }, new(), "ann"));
        // There is still one document and one blob, both from the first call.
        Assert.Equal((1, 1), (await host.Db.Documents.CountAsync(), Blobs()));

        await documents.DeleteOrphanedBlobsAsync([job.Document.DataUrl]); // referenced: kept
        Assert.Equal(1, Blobs());
    }
}
