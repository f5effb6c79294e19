/*
 * Mediator notification carrying only the identifier of a deleted print job.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;

public sealed record PrintJobDeletedEvent(Guid PrintJobId) : INotification;
