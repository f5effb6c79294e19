/*
 * An immutable record pairing a document id with a print job id, compared by value.
 */
using System;

namespace CYNOTIA.Mgr.Services.Documents
{
    public sealed record CreateAndQueuePrintResult(Guid DocumentId, Guid PrintJobId);
}
