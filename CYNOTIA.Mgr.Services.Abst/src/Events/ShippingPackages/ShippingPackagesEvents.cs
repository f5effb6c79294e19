/*
 * Two Mediator notifications, each carrying only a shipping package identifier: one when a package
 * is added, one when it completes.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.ShippingPackages;

public sealed record ShippingPackageAddedEvent(Guid ShippingPackageId) : INotification;

public sealed record ShippingPackageCompletedEvent(Guid ShippingPackageId) : INotification;
