/*
 * Defines the notification raised when a legacy print message changes.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators.Models;

public sealed record PrintMessageChangedEvent(int PrintMessageId) : INotification;
