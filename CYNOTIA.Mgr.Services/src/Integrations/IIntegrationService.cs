/*
 * Declares management of integration definitions and their app connections: reading either by
 * Guid, syncing, creating, updating, setting a connection authenticated or unauthenticated, and
 * deleting. Create and update calls take an updatedBy name. Creates return the new Guid, and other
 * changes return Success through ErrorOr.
 */
using ErrorOr;
using System;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Integrations.Models;
using Mediator;

namespace CYNOTIA.Mgr.Services.Integrations;

public interface IIntegrationService
{
    Task<ErrorOr<IntegrationDefinition>> GetIntegrationAsync(
        Guid id);

    Task<ErrorOr<IntegrationAppConnection>> GetAppConnectionAsync(
        Guid id);

    Task<ErrorOr<Success>> SyncAsync(
        SyncIntegration data);

    Task<ErrorOr<Guid>> CreateAsync(
        AddOrUpdateIntegration data,
        string updatedBy);

    Task<ErrorOr<Guid>> CreateAppConnectionAsync(
        AddOrUpdateAppConnection data,
        string updatedBy);

    /// <summary>
    /// UpdateAppConnectionAsync is overloaded on the payload type, accepting either
    /// UpdateAppConnection or the AddOrUpdateAppConnection shape used by creation.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAppConnectionAsync(
        UpdateAppConnection data,
        string updatedBy);

    Task<ErrorOr<Success>> UpdateAppConnectionAsync(
        AddOrUpdateAppConnection data,
        string updatedBy);

    Task<ErrorOr<Success>> UpdateDataConnectionAsync(
        UpdateDataConnection data,
        string updatedBy);

    /// <summary>
    /// The authenticated and unauthenticated states are set by two separate calls keyed by the
    /// connection's Guid.
    /// </summary>
    Task<ErrorOr<Success>> SetAppConnectionAsAuthenticatedAsync(
        Guid id,
        string updatedBy);

    Task<ErrorOr<Success>> SetAppConnectionAsUnauthenticatedAsync(
        Guid id,
        string updatedBy);

    /// <summary>
    /// Deleting an integration and deleting an app connection are separate calls, and neither takes
    /// updatedBy.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(
        Guid id);

    Task<ErrorOr<Success>> DeleteAppConnectionAsync(
        Guid id);

}
