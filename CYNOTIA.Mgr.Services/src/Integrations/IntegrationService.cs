/*
 * Reads, creates, updates and deletes integration definitions and their app connections, data
 * connections and flows through one EF Core context. SyncAsync is the central path. It takes an
 * incoming SyncIntegration snapshot and either builds a new definition with all its children
 * inside a transaction, or reconciles an existing one: children are matched (connections by Id,
 * flows by Key ignoring case), then matches are updated, new ones added and absent ones removed.
 * The other methods act on one row at a time and return ErrorOr results, giving NotFound or
 * Validation errors rather than throwing for missing rows or blank names. Creates and updates
 * stamp UpdatedBy and a UTC UpdatedDateTime.
 */
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Integrations.Models;

namespace CYNOTIA.Mgr.Services.Integrations;

/// <summary>
/// All methods share the injected context. The update methods load entities with tracking, change
/// their properties in place and rely on SaveChangesAsync to write those changes, so each method's
/// changes are saved before it returns.
/// </summary>
public class IntegrationService(ManagerContext db) : IIntegrationService
{
    /// <summary>
    /// The lookup uses AsNoTracking and no Include, so the returned definition's child collections
    /// are not filled by this query. Edits made to it are not picked up by a later SaveChangesAsync
    /// on this context.
    /// </summary>
    public async Task<ErrorOr<IntegrationDefinition>> GetIntegrationAsync(Guid id)
    {
        var integration = await db.IntegrationDefinitions.AsNoTracking()
                                  .FirstOrDefaultAsync(a => a.Id == id)
                                  .ConfigureAwait(false);

        // FirstOrDefaultAsync yields null when no row has the Id, and that null is turned into a
        // NotFound error here. Otherwise the entity converts implicitly to a successful ErrorOr.
        if (integration == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Could not find integration."
            );
        }

        return integration;
    }

    /// <summary>
    /// Same untracked, single-row lookup as GetIntegrationAsync, but for an app connection by its
    /// Id.
    /// </summary>
    public async Task<ErrorOr<IntegrationAppConnection>> GetAppConnectionAsync(Guid id)
    {
        var connection = await db.IntegrationAppConnections.AsNoTracking()
                                 .FirstOrDefaultAsync(a => a.Id == id)
                                 .ConfigureAwait(false);

        if (connection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Could not find app connection."
            );
        }

        return connection;
    }

    public async Task<ErrorOr<Success>> SyncAsync(SyncIntegration data)
    {
        // The definition is loaded with tracking and with all three child collections, because the
        // update path below compares them in memory with the snapshot and edits or removes the
        // loaded entities directly.
        var integration = await db.IntegrationDefinitions.Include(id => id.AppConnections)
                                  .Include(id => id.DataConnections)
                                  .Include(id => id.Flows)
                                  .FirstOrDefaultAsync(i => i.Id == data.Id)
                                  .ConfigureAwait(false);
        // One timestamp is taken up front so every row written by this sync shares the same
        // UpdatedDateTime and CreatedDateTime.
        var now = DateTime.UtcNow;

        if (integration == null)
        {
            // The transaction spans the stale removal and every insert. If any SaveChangesAsync
            // throws before CommitAsync, disposing the uncommitted transaction rolls it back, so a
            // stale row is not deleted without its replacement being written.
            await using var transaction = await db.Database.BeginTransactionAsync().ConfigureAwait(false);

            // An untracked definition with the same key is a leftover: carry over
            // its provisioning state (and, when provisioned, its display name and
            // description), then remove it so the new definition can take its key.
            var stale = await db.IntegrationDefinitions.FirstOrDefaultAsync(i => i.Key == data.Key)
                                .ConfigureAwait(false);

            // These start from the snapshot and are replaced below only when a stale row with the
            // same Key exists.
            string?                          displayName        = data.DisplayName;
            string?                          description        = data.Description;
            IntegrationProvisioningStatus?   provisioningStatus = null;
            string?                          provisioningError  = null;

            if (stale != null)
            {
                provisioningStatus = stale.ProvisioningStatus;
                provisioningError  = stale.ProvisioningError;

                // Names are carried over only when the stale row had a provisioning status. With a
                // null status, the snapshot's names win, but the stale ProvisioningError is still
                // copied.
                if (stale.ProvisioningStatus != null)
                {
                    displayName = stale.DisplayName;
                    description = stale.Description;
                }

                db.IntegrationDefinitions.Remove(stale);
                // The removal is saved before the insert, so the database no longer holds the old
                // row when a new row with the same Key is added.
                await db.SaveChangesAsync().ConfigureAwait(false);
            }

            // The Id comes from the snapshot rather than being generated. That lets the next sync
            // with the same Id find this row through the first query and take the update path.
            integration = new IntegrationDefinition
                          {
                              Id                 = data.Id,
                              Key                = data.Key,
                              DisplayName        = displayName,
                              Description        = description,
                              ProvisioningStatus = provisioningStatus,
                              ProvisioningError  = provisioningError,
                              UpdatedBy          = "SYSTEM",
                              UpdatedDateTime    = now,
                              CreatedDateTime    = now
                          };
            db.IntegrationDefinitions.Add(integration);
            // The parent is saved before its children, so the definition row exists when rows
            // referencing IntegrationDefinitionId are inserted.
            await db.SaveChangesAsync().ConfigureAwait(false);

            // Children are linked only through IntegrationDefinitionId. HasAuthCredentials starts
            // from the snapshot's IsAuthorized.
            foreach (var connection in data.AppConnections)
            {
                db.IntegrationAppConnections.Add(new IntegrationAppConnection
                                                 {
                                                     Id                     = connection.Id,
                                                     Name                   = connection.Name,
                                                     Type                   = connection.Type,
                                                     HasAuthCredentials     = connection.IsAuthorized,
                                                     IntegrationDefinitionId = integration.Id,
                                                     UpdatedBy              = "SYSTEM",
                                                     UpdatedDateTime        = now,
                                                     CreatedDateTime        = now
                                                 });
            }

            await db.SaveChangesAsync().ConfigureAwait(false);

            // Data connections are created without setting IsEnabled. That flag is changed only by
            // UpdateDataConnectionAsync in the code shown.
            foreach (var connection in data.DataConnections)
            {
                db.IntegrationDataConnections.Add(new IntegrationDataConnection
                                                  {
                                                      Id                     = connection.Id,
                                                      Name                   = connection.Name,
                                                      Type                   = connection.Type,
                                                      IntegrationDefinitionId = integration.Id,
                                                      UpdatedBy              = "SYSTEM",
                                                      UpdatedDateTime        = now,
                                                      CreatedDateTime        = now
                                                  });
            }

            await db.SaveChangesAsync().ConfigureAwait(false);

            // Flows get no explicit Id here. The update path identifies them only by Key.
            foreach (var flow in data.Flows)
            {
                db.IntegrationFlows.Add(new IntegrationFlow
                                        {
                                            Key                     = flow.Key,
                                            DisplayName             = flow.DisplayName,
                                            Description             = flow.Description,
                                            TriggerType             = flow.TriggerType,
                                            IsEnabled               = flow.IsEnabled,
                                            IntegrationDefinitionId = integration.Id,
                                            UpdatedBy               = "SYSTEM",
                                            UpdatedDateTime         = now,
                                            CreatedDateTime         = now
                                        });
            }

            await db.SaveChangesAsync().ConfigureAwait(false);
            // Commit happens only after the flows are saved; an exception anywhere earlier leaves
            // nothing from this branch committed.
            await transaction.CommitAsync().ConfigureAwait(false);

            return Result.Success;
        }

        // From here on, each stage is saved on its own, outside any transaction. A failure in a
        // later stage leaves the earlier stages' saves in place.
        integration.Key = data.Key;

        // Once a definition has a provisioning status, its display name and description are kept
        // as stored and sync stops overwriting them, matching the carry-over rule for stale rows
        // above.
        if (integration.ProvisioningStatus == null)
        {
            integration.DisplayName = data.DisplayName;
            integration.Description = data.Description;
        }

        integration.UpdatedBy       = "SYSTEM";
        integration.UpdatedDateTime = now;
        await db.SaveChangesAsync().ConfigureAwait(false);

        // The matched set collects the Id of every incoming connection, whether updated or added,
        // and any loaded connection not in it is removed. Example: loaded {A, B}, incoming {B, C}:
        // B is updated, C is added and A is deleted.
        var existingAppConnections = integration.AppConnections.ToDictionary(c => c.Id, c => c);
        var matchedAppConnectionUids = new HashSet<Guid>();

        foreach (var connection in data.AppConnections)
        {
            if (existingAppConnections.TryGetValue(connection.Id, out var existing))
            {
                existing.Name               = connection.Name;
                existing.Type               = connection.Type;
                // The snapshot's IsAuthorized overwrites HasAuthCredentials on every sync,
                // including values set by SetAppConnectionAsAuthenticatedAsync or
                // SetAppConnectionAsUnauthenticatedAsync.
                existing.HasAuthCredentials = connection.IsAuthorized;
                existing.UpdatedBy          = "SYSTEM";
                existing.UpdatedDateTime    = now;

                matchedAppConnectionUids.Add(connection.Id);
            }
            else
            {
                db.IntegrationAppConnections.Add(new IntegrationAppConnection
                                                 {
                                                     Id                     = connection.Id,
                                                     Name                   = connection.Name,
                                                     Type                   = connection.Type,
                                                     HasAuthCredentials     = connection.IsAuthorized,
                                                     IntegrationDefinitionId = integration.Id,
                                                     UpdatedBy              = "SYSTEM",
                                                     UpdatedDateTime        = now,
                                                     CreatedDateTime        = now
                                                 });

                // If EF Core fixup places the newly added connection in
                // integration.AppConnections, having its Id in the set keeps the removal query
                // below from deleting it.
                matchedAppConnectionUids.Add(connection.Id);
            }
        }

        // The query is materialized with ToArray, so RemoveRange works on a fixed list rather than
        // on a query over the collection it changes.
        var appConnectionsToRemove =
            integration.AppConnections.Where(c => !matchedAppConnectionUids.Contains(c.Id)).ToArray();

        if (appConnectionsToRemove.Any())
        {
            db.IntegrationAppConnections.RemoveRange(appConnectionsToRemove);
        }

        await db.SaveChangesAsync().ConfigureAwait(false);

        // Data connections follow the same Id matching as app connections, but only Name and Type
        // are refreshed. IsEnabled is left as stored.
        var existingDataConnections = integration.DataConnections.ToDictionary(c => c.Id, c => c);
        var matchedDataConnectionUids = new HashSet<Guid>();

        foreach (var connection in data.DataConnections)
        {
            if (existingDataConnections.TryGetValue(connection.Id, out var existing))
            {
                existing.Name            = connection.Name;
                existing.Type            = connection.Type;
                existing.UpdatedBy       = "SYSTEM";
                existing.UpdatedDateTime = now;

                matchedDataConnectionUids.Add(connection.Id);
            }
            else
            {
                db.IntegrationDataConnections.Add(new IntegrationDataConnection
                                                  {
                                                      Id                     = connection.Id,
                                                      Name                   = connection.Name,
                                                      Type                   = connection.Type,
                                                      IntegrationDefinitionId = integration.Id,
                                                      UpdatedBy              = "SYSTEM",
                                                      UpdatedDateTime        = now,
                                                      CreatedDateTime        = now
                                                  });

                matchedDataConnectionUids.Add(connection.Id);
            }
        }

        var dataConnectionsToRemove =
            integration.DataConnections.Where(c => !matchedDataConnectionUids.Contains(c.Id)).ToArray();

        if (dataConnectionsToRemove.Any())
        {
            db.IntegrationDataConnections.RemoveRange(dataConnectionsToRemove);
        }

        await db.SaveChangesAsync().ConfigureAwait(false);

        // Flows are matched by Key ignoring case, so "Import" and "IMPORT" are the same flow. The
        // loaded flows' keys must be unique ignoring case, or ToDictionary throws an
        // ArgumentException.
        var existingFlows = integration.Flows.ToDictionary(f => f.Key, f => f, StringComparer.OrdinalIgnoreCase);
        var matchedFlowKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var flow in data.Flows)
        {
            // A match keeps the stored Key's casing. Example: stored "Import", incoming "IMPORT":
            // the existing flow is updated and its Key stays "Import".
            if (existingFlows.TryGetValue(flow.Key, out var existing))
            {
                // IsEnabled is deliberately not copied here, so local enable or disable choices
                // are preserved.
                existing.DisplayName     = flow.DisplayName;
                existing.Description     = flow.Description;
                existing.TriggerType     = flow.TriggerType;
                existing.UpdatedBy       = "SYSTEM";
                existing.UpdatedDateTime = now;

                matchedFlowKeys.Add(flow.Key);
            }
            else
            {
                db.IntegrationFlows.Add(new IntegrationFlow
                                       {
                                           Key                     = flow.Key,
                                           DisplayName             = flow.DisplayName,
                                           Description             = flow.Description,
                                           TriggerType             = flow.TriggerType,
                                           IsEnabled               = flow.IsEnabled,
                                           IntegrationDefinitionId = integration.Id,
                                           UpdatedBy               = "SYSTEM",
                                           UpdatedDateTime         = now,
                                           CreatedDateTime         = now
                                       });

                matchedFlowKeys.Add(flow.Key);
            }
        }

        // The same case-insensitive comparer is used for the removal check, so a flow matched with
        // different casing is not deleted.
        var flowsToRemove = integration.Flows.Where(f => !matchedFlowKeys.Contains(f.Key)).ToArray();

        if (flowsToRemove.Length != 0)
        {
            db.IntegrationFlows.RemoveRange(flowsToRemove);
        }

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Blank means null or empty only, so a whitespace name passes. The name becomes both Key and
    /// DisplayName.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateIntegration data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Name can't be blank."
            );
        }

        var now = DateTime.UtcNow;

        // No Id is set, so it is produced when the row is saved and read back from the entity
        // after SaveChangesAsync.
        var integration = new IntegrationDefinition
                          {
                              Key             = data.Name,
                              DisplayName     = data.Name,
                              Description     = data.Description,
                              UpdatedBy       = updatedBy,
                              UpdatedDateTime = now,
                              CreatedDateTime = now
                          };

        db.IntegrationDefinitions.Add(integration);
        await db.SaveChangesAsync().ConfigureAwait(false);

        return integration.Id;
    }

    public async Task<ErrorOr<Guid>> CreateAppConnectionAsync(AddOrUpdateAppConnection data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Name can't be blank."
            );
        }

        // The parent is looked up only to confirm it exists before the child is inserted. The
        // loaded definition is not used otherwise.
        var integration = await db.IntegrationDefinitions.Where(i => i.Id == data.IntegrationDefinitionId)
                                  .FirstOrDefaultAsync().ConfigureAwait(false);

        if (integration == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Integration not found."
            );
        }

        var now = DateTime.UtcNow;

        // HasAuthCredentials is not set, so a new connection starts with the property's default
        // until one of the Set methods or a sync changes it.
        var appConnection = new IntegrationAppConnection
                            {
                                Name                   = data.Name,
                                BaseUrl                = data.BaseUrl,
                                Type                   = data.Type,
                                IntegrationDefinitionId = data.IntegrationDefinitionId,
                                UpdatedBy              = updatedBy,
                                UpdatedDateTime        = now,
                                CreatedDateTime        = now
                            };

        db.IntegrationAppConnections.Add(appConnection);
        await db.SaveChangesAsync().ConfigureAwait(false);

        return appConnection.Id;
    }

    /// <summary>
    /// This overload changes only BaseUrl, does no name check and leaves Name untouched.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAppConnectionAsync(UpdateAppConnection data, string updatedBy)
    {
        var appConnection =
            await db.IntegrationAppConnections.FirstOrDefaultAsync(a => a.Id == data.Id).ConfigureAwait(false);

        if (appConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "App Connection not found."
            );
        }

        appConnection.BaseUrl         = data.BaseUrl;
        appConnection.UpdatedBy       = updatedBy;
        appConnection.UpdatedDateTime = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// This overload validates and replaces Name and BaseUrl. Type and HasAuthCredentials are left
    /// as stored.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAppConnectionAsync(AddOrUpdateAppConnection data, string updatedBy)
    {
        if (string.IsNullOrEmpty(data.Name))
        {
            return Error.Validation(
                code: "General.Validation",
                description: "Name can't be blank."
            );
        }

        var appConnection =
            await db.IntegrationAppConnections.FirstOrDefaultAsync(a => a.Id == data.Id).ConfigureAwait(false);

        if (appConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "App Connection not found."
            );
        }

        appConnection.Name               = data.Name;
        appConnection.BaseUrl            = data.BaseUrl;
        appConnection.UpdatedBy          = updatedBy;
        appConnection.UpdatedDateTime    = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Only IsEnabled and the audit fields change. SyncAsync never overwrites IsEnabled on an
    /// existing data connection, so this setting survives later syncs.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateDataConnectionAsync(UpdateDataConnection data, string updatedBy)
    {
        var dataConnection =
            await db.IntegrationDataConnections.FirstOrDefaultAsync(a => a.Id == data.Id).ConfigureAwait(false);

        if (dataConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Data Connection not found."
            );
        }

        dataConnection.IsEnabled = data.IsEnabled;

        dataConnection.UpdatedBy       = updatedBy;
        dataConnection.UpdatedDateTime = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Marks the connection as having credentials. A later sync that lists this connection resets
    /// the flag to the snapshot's IsAuthorized.
    /// </summary>
    public async Task<ErrorOr<Success>> SetAppConnectionAsAuthenticatedAsync(Guid id, string updatedBy)
    {
        var appConnection = await db.IntegrationAppConnections.FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);

        if (appConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "App connection not found."
            );
        }

        appConnection.HasAuthCredentials = true;
        appConnection.UpdatedBy          = updatedBy;
        appConnection.UpdatedDateTime    = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Counterpart of SetAppConnectionAsAuthenticatedAsync; it clears the flag under the same sync
    /// caveat.
    /// </summary>
    public async Task<ErrorOr<Success>> SetAppConnectionAsUnauthenticatedAsync(Guid id, string updatedBy)
    {
        var appConnection = await db.IntegrationAppConnections.FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);

        if (appConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "App connection not found."
            );
        }

        appConnection.HasAuthCredentials = false;
        appConnection.UpdatedBy          = updatedBy;
        appConnection.UpdatedDateTime    = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        // Only app connections are included and removed by this method's own calls. Data
        // connections and flows are neither loaded nor removed here.
        var integration = await db.IntegrationDefinitions.Include(id => id.AppConnections)
                                  .FirstOrDefaultAsync(i => i.Id == id)
                                  .ConfigureAwait(false);

        if (integration == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "Integration not found."
            );
        }

        if (integration.AppConnections.Any())
        {
            db.IntegrationAppConnections.RemoveRange(integration.AppConnections);
        }

        // The children and the definition are removed in one SaveChangesAsync call.
        db.IntegrationDefinitions.Remove(integration);

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Removes a single app connection and leaves its definition as is. A later sync whose snapshot
    /// still lists this Id adds it again.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAppConnectionAsync(Guid id)
    {
        var appConnection =
            await db.IntegrationAppConnections.FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);

        if (appConnection == null)
        {
            return Error.NotFound(
                code: "General.NotFound",
                description: "App Connection not found."
            );
        }

        db.IntegrationAppConnections.Remove(appConnection);

        await db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
