/*
 * Shared ErrorOr errors for print job operations, each with a fixed code and message. Each
 * property builds a new Error on every access. DocumentNotFound puts the missing document id into
 * its message.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.PrintJobs.Models;

public static class PrintJobErrors
{
    public static Error NotFound => Error.NotFound("PrintJob.NotFound", "Print Job not found.");

    public static Error DataNull => Error.Validation("PrintJob.DataNull", "Print Job data can't be null.");

    public static Error DocumentIdRequired => Error.Validation("PrintJob.DocumentIdRequired", "Print Job must reference a document.");

    public static Error DocumentNotFound(Guid documentId) => Error.NotFound("PrintJob.DocumentNotFound", $"Document '{documentId}' was not found.");

    public static Error IdsNull => Error.Validation("PrintJob.IdsNull", "Print Job ids can't be null.");
}
