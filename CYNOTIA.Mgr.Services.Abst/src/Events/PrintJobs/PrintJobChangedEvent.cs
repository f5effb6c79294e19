/*
 * Mediator notification carrying only the identifier of a print job that changed.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;

public sealed record PrintJobChangedEvent(Guid PrintJobId) : INotification;
