/*
 * Exercises printer purposes, print agents, printers, print stations and print jobs, with each
 * test on a fresh test database and services resolved from Build. AgentWithPrinters creates,
 * registers and syncs an agent so that its printers exist before stations or jobs refer to them.
 * Doc saves a document owned by an order fulfillment for the jobs to print. Checks read through
 * TestDb.Second(db), a second context over the same database, so the asserts see what was saved
 * instead of entities tracked by db.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PrintAgents;
using CYNOTIA.Mgr.Services.PrintAgents.Models;
using CYNOTIA.Mgr.Services.PrinterPurposes;
using CYNOTIA.Mgr.Services.Printers;
using CYNOTIA.Mgr.Services.Printers.Models;
using CYNOTIA.Mgr.Services.PrintJobBatches;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.PrintJobs.Models;
using CYNOTIA.Mgr.Services.PrintStations;
using CYNOTIA.Mgr.Services.PrintStations.Models;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Printing;

// J46 on SQLite in memory (TestDb). Services are built from a ServiceCollection as a caller builds them,
// with the generated AddMediator for the IPublisher the print job services publish through.
// PrintJobBatchService (and IPrintJobBatchService) declares no operations yet: it only holds the context,
// so there is no Dapper / SQL Server text of it to run here.
public class PrintingTests
{
    /// <summary>
    /// Shares the one test context with every service through a singleton. The blob store is rooted
    /// in a fixed folder under the temp path, so all runs use the same directory.
    /// </summary>
    private static ServiceProvider Build(ManagerContext db) => new ServiceCollection()
        .AddSingleton(db)
        .AddLogging()
        .AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped)
        .AddScoped<IPrinterPurposeService, PrinterPurposeService>()
        .AddScoped<IPrintAgentService, PrintAgentService>()
        .AddScoped<IPrinterService, PrinterService>()
        .AddScoped<IPrintStationService, PrintStationService>()
        .AddScoped<IPrintJobService, PrintJobService>()
        .AddScoped<IPrintJobUpdateService, PrintJobUpdateService>()
        .AddScoped<IPrintJobBatchService, PrintJobBatchService>()
        .AddSingleton<CYNOTIA.Mgr.Services.Documents.IDocumentBlobStore>(new CYNOTIA.Mgr.Services.Documents.DocumentBlobStore(Path.Combine(Path.GetTempPath(), "cynotia-printing-blobs")))
        .BuildServiceProvider();

    /// <summary>
    /// The three calls have to run in this order, since register and sync both take the id that
    /// creation returns. The name set passed to sync decides which printers the agent has.
    /// </summary>
    private static async Task<Guid> AgentWithPrinters(IServiceProvider sp, string name, string machine, params string[] printers)
    {
        var agents = sp.GetRequiredService<IPrintAgentService>();
        // "t" is passed as the acting user name in every call of these tests.
        var id = (await agents.CreateAgentAsync(new CreateAgentModel { Name = name }, "t")).Value.Id;
        Assert.False((await agents.RegisterAgentAsync(new RegisterAgentModel { Id = id, MachineId = machine, MachineName = machine, OperatingSystem = "Win" }, "t")).IsError);
        Assert.False((await agents.SyncPrintersAsync(new SyncPrintersModel { Id = id, PrinterNames = printers.ToHashSet() }, "t")).IsError);
        return id;
    }

    private static Document Doc(ManagerContext db)
    {
        // a document has exactly one owner (CK_Document_ExactlyOneOwner): here an order fulfillment
        var order = new SalesOrder { OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "", Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "" };
        // The fulfillment and its consolidation both point at the same order, and the document is
        // owned only through the fulfillment.
        var fulfillment = new OrderFulfillment { OrderFulfillmentNumber = "OF-1", Order = order, FulfillableConsolidation = new FulfillableConsolidation { Order = order, Notes = "" } };
        var doc = new Document { Name = "Label 1", RefNumber = "OF-1", Kind = DocumentKind.ShippingLabel, DataUrl = "blob://1", OrderFulfillment = fulfillment };
        db.Documents.Add(doc);
        db.SaveChanges();
        return doc;
    }

    [Fact]
    public async Task J46_print_job_queued_for_a_station_printer_and_updated_by_its_agent()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var agentId = await AgentWithPrinters(sp, "Agent 1", "PC-1", "P1", "P2");
        var p1 = db.PrintersNew.Single(p => p.Name == "P1");
        // Printers created by a sync start with the purpose named "Unused".
        Assert.Equal("Unused", db.PrinterPurposes.Single(p => p.Id == p1.PrinterPurposeId).Name);

        var purposeId = (await sp.GetRequiredService<IPrinterPurposeService>().CreateAsync(" Shipping Label ", "t")).Value;
        Assert.False((await sp.GetRequiredService<IPrinterService>().UpdateAsync(
            new AddOrUpdatePrinter { Id = p1.Id, PrintAgentId = agentId, Name = "P1", MachineName = "PC-1", PrinterPurpose = "Shipping Label" }, "t")).IsError);

        var stations = sp.GetRequiredService<IPrintStationService>();
        var stationId = (await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = agentId, Name = " Pack 1 ", PrinterIds = [p1.Id] }, "t")).Value;
        // The station was created as " Pack 1 " but is found as "Pack 1", so station names are
        // trimmed as well.
        Assert.Equal(stationId, await stations.GetIdAsync("Pack 1"));
        Assert.Equal(["P1"], Assert.Single(await stations.GetPrintStationGridDataAsync(agentId)).PrinterNames);

        var doc = Doc(db);
        var jobId = (await sp.GetRequiredService<IPrintJobService>().CreateAsync(
            new AddOrUpdatePrintJob { DocumentId = doc.Id, PrintPurposeId = purposeId, AssignedPrintStationId = stationId }, "t")).Value;
        // The name list chooses which PatchPrintJob fields to apply. Here Sequence is set to 3.
        Assert.False((await sp.GetRequiredService<IPrintJobUpdateService>().PatchAsync(
            jobId, new PatchPrintJob { Sequence = 3, PrintBatchId = null }, ["Sequence"])).IsError);

        using (var check = TestDb.Second(db))
        {
            var job = check.PrintJobs.Include(j => j.AssignedPrintStation!).ThenInclude(s => s.AssignedPrinters).ThenInclude(a => a.Printer).Single(j => j.Id == jobId);
            Assert.Equal(3, job.Sequence);
            Assert.Equal(PrintJobStatus.Paused, job.Status);
            var printer = Assert.Single(job.AssignedPrintStation!.AssignedPrinters).Printer!;
            // The job's purpose matches the purpose of the station's only printer, P1, which was
            // set by the printer update.
            Assert.Equal(job.PrintPurposeId, printer.PrinterPurposeId);
        }

        // the agent no longer reports P1: the printer and its station assignment go
        Assert.False((await sp.GetRequiredService<IPrintAgentService>().SyncPrintersAsync(new SyncPrintersModel { Id = agentId, PrinterNames = new HashSet<string> { "P2" } }, "t")).IsError);
        // Syncing with only P2 deletes P1 and its station assignment. The station itself remains,
        // but with no printer names.
        Assert.Empty(Assert.Single(await stations.GetPrintStationGridDataAsync(agentId)).PrinterNames);
        Assert.Equal(["P2"], db.PrintersNew.Select(p => p.Name).ToList());
    }

    [Fact]
    public async Task J46_printer_purpose_and_station_rules()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var purposes = sp.GetRequiredService<IPrinterPurposeService>();
        var stations = sp.GetRequiredService<IPrintStationService>();
        var a1 = await AgentWithPrinters(sp, "A1", "PC-1", "P1");
        var a2 = await AgentWithPrinters(sp, "A2", "PC-2", "Q1");
        var q1 = db.PrintersNew.Single(p => p.Name == "Q1").Id;

        // unknown printer purpose: no id, no rename; a printer naming it creates it
        Assert.Null(await purposes.GetIdAsync("Bin Label"));
        Assert.Equal(ErrorType.NotFound, (await purposes.UpdateAsync("Bin Label", "Bins", "t")).FirstError.Type);
        // Creating a printer that names an unknown purpose creates that purpose. Creating the same
        // purpose again is then a conflict.
        Assert.False((await sp.GetRequiredService<IPrinterService>().CreateAsync(
            new AddOrUpdatePrinter { PrintAgentId = a1, Name = "P9", MachineName = "PC-1", PrinterPurpose = "Bin Label" }, "t")).IsError);
        Assert.NotNull(await purposes.GetIdAsync("Bin Label"));
        Assert.Equal(ErrorType.Conflict, (await purposes.CreateAsync("Bin Label", "t")).FirstError.Type);

        // stations: printers of the same agent only, names unique per agent
        Assert.Equal("General.NotFound", (await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = a1, Name = "S", PrinterIds = [q1] }, "t")).FirstError.Code);
        // A whitespace-only station name is a validation error.
        Assert.Equal("General.Validation", (await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = a1, Name = " " }, "t")).FirstError.Code);
        var s1 = (await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = a1, Name = "S" }, "t")).Value;
        // A second "S" under a1 conflicts, while "S" under a2 with its own printer q1 is accepted,
        // because names are unique per agent only.
        Assert.Equal(ErrorType.Conflict, (await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = a1, Name = "S" }, "t")).FirstError.Type);
        Assert.False((await stations.CreateAsync(new AddOrUpdatePrintStation { PrintAgentId = a2, Name = "S", PrinterIds = [q1] }, "t")).IsError);
        // The update replaces the station's printer list, here with P1 of the same agent.
        Assert.False((await stations.UpdateAsync(new AddOrUpdatePrintStation { Id = s1, PrintAgentId = a1, Name = "S", PrinterIds = [db.PrintersNew.Single(p => p.Name == "P1").Id] }, "t")).IsError);
        Assert.Equal(["P1"], Assert.Single(await stations.GetPrintStationGridDataAsync(a1)).PrinterNames);
        Assert.Equal(ErrorType.NotFound, (await stations.UpdateAsync(new AddOrUpdatePrintStation { Id = Guid.NewGuid(), PrintAgentId = a1, Name = "X" }, "t")).FirstError.Type);

        // deleting a station keeps its queued job, which loses the station
        var jobId = (await sp.GetRequiredService<IPrintJobService>().CreateAsync(new AddOrUpdatePrintJob { DocumentId = Doc(db).Id, AssignedPrintStationId = s1 }, "t")).Value;
        Assert.False((await stations.DeleteAsync(s1)).IsError);
        Assert.Equal(ErrorType.NotFound, (await stations.DeleteAsync(s1)).FirstError.Type);
        using var check = TestDb.Second(db);
        // After the station is deleted, the job still exists with AssignedPrintStationId cleared,
        // and no printer assignment for the station remains.
        Assert.Null(check.PrintJobs.Single(j => j.Id == jobId).AssignedPrintStationId);
        Assert.Empty(check.Set<PrinterToStationAssignment>().Where(a => a.PrintStationId == s1));
    }

    [Fact]
    public async Task J46_print_job_rules_and_reprint()
    {
        using var db = TestDb.Create();
        using var sp = Build(db);
        var jobs = sp.GetRequiredService<IPrintJobService>();
        var doc = Doc(db);

        // A missing document id and an unknown document give their own PrintJob error codes.
        Assert.Equal("PrintJob.DocumentIdRequired", (await jobs.CreateAsync(new AddOrUpdatePrintJob(), "t")).FirstError.Code);
        Assert.Equal("PrintJob.DocumentNotFound", (await jobs.CreateAsync(new AddOrUpdatePrintJob { DocumentId = Guid.NewGuid() }, "t")).FirstError.Code);
        // A patch with an empty property list is a validation error even for an unknown job. With
        // a property named, the same id is reported as PrintJob.NotFound.
        Assert.Equal(ErrorType.Validation, (await sp.GetRequiredService<IPrintJobUpdateService>().PatchAsync(Guid.NewGuid(), new PatchPrintJob(), [])).FirstError.Type);
        Assert.Equal("PrintJob.NotFound", (await sp.GetRequiredService<IPrintJobUpdateService>().PatchAsync(Guid.NewGuid(), new PatchPrintJob(), ["Sequence"])).FirstError.Code);

        var jobId = (await jobs.CreateAsync(new AddOrUpdatePrintJob { DocumentId = doc.Id }, "t")).Value;
        var job = db.PrintJobs.Single(j => j.Id == jobId);
        // The job is marked printed by hand so that a reprint has something to reset.
        job.Status = PrintJobStatus.Printed;
        job.PrintedUtc = DateTime.UtcNow;
        db.SaveChanges();

        PrintJobReprint? sent = null;
        // The reprint passes a PrintJobReprint to the callback, carrying the document's name,
        // reference number and kind and the job id. It also sets the job back to Ready with
        // PrintedUtc cleared.
        Assert.False((await jobs.ReprintAsync(jobId, r => sent = r)).IsError);
        Assert.Equal(("Label 1", "OF-1", DocumentKind.ShippingLabel, jobId), (sent!.DocumentName, sent.ReferenceNumber, sent.DocumentKind, sent.PrintJobId));
        using (var check = TestDb.Second(db))
        {
            var reset = check.PrintJobs.Single(j => j.Id == jobId);
            Assert.Equal(PrintJobStatus.Ready, reset.Status);
            Assert.Null(reset.PrintedUtc);
        }
        // For an unknown job the callback must not run, since Assert.Fail inside it would fail the
        // test.
        Assert.Equal("PrintJob.NotFound", (await jobs.ReprintAsync(Guid.NewGuid(), _ => Assert.Fail("no trigger"))).FirstError.Code);

        // single delete reports an unknown id; the bulk delete ignores it
        Assert.False((await jobs.DeleteAsync(jobId)).IsError);
        Assert.Equal("PrintJob.NotFound", (await jobs.DeleteAsync(jobId)).FirstError.Code);
        Assert.False((await jobs.DeleteAsync(new[] { jobId })).IsError);
    }
}
