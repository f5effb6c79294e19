/*
 * Declares which PatchPrintJob properties may be copied onto a PrintJob entity when patching:
 * purpose, assigned station, batch and sequence. Each AllowPatch call pairs a source selector with
 * the entity property it writes, and the calls chain on one builder.
 */
using ErrorOr;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobs.Configuration;

internal class PrintJobPatchConfiguration : IPatchConfiguration<PatchPrintJob, PrintJob>
{
    public void Configure(PatchConfigurationBuilder<PatchPrintJob, PrintJob> builder)
    {
        builder
            .AllowPatch(s => s.PrintPurposeId, e => e.PrintPurposeId)
            .AllowPatch(s => s.AssignedPrintStationId, e => e.AssignedPrintStationId)
            .AllowPatch(s => s.PrintBatchId, e => e.PrintBatchId)
            .AllowPatch(s => s.Sequence, e => e.Sequence);
    }
}
