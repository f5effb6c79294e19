/*
 * Defines the notification raised when a legacy print message is deleted.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators.Models;

public sealed record PrintMessageDeletedEvent(int PrintMessageId, Guid? SourcePrintJobId) : INotification;
