/*
 * Order create and inquiry requests are turned into response objects and passed through chains of
 * extension methods. Each step gets a database context factory built from connection strings that
 * the connection provider supplies. Create paths use a warehouse connection opened with the
 * request's user and password, then the app connection named "WorkOrderSystemTest"; inquiry paths
 * use the same two connections in the reverse order. Two investigate methods record a request
 * command, either through a stored procedure on the warehouse database or as a row in the app
 * database, and run that work on a thread pool task. Every public method logs any exception it
 * catches through the shared investigation logger and rethrows it.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities.Base;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities.Base;
using CYNOTIA.Mgr.Dom.Extensions.Misc;
using CYNOTIA.Mgr.Services.Abst.ZZZLegacy;
using CYNOTIA.Mgr.Services.Abst.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Extensions;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy order header operations; most methods receive connection details through the provider,
/// while the delete, investigate and settings methods work on a context the caller passes in.
/// </summary>
[Obsolete("This is used for WMS Fusion, legacy web APIs, and some controller actions only.")]
public class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    /// <inheritdoc />
    public async Task<Models.ILegacyServiceResponse> CreateBulkOrder(ILegacyConnectionProvider connectionProvider, ILegacyCreateBulkOrderRequest request)
    {
        try
        {
            // The chain runs synchronously and each extension receives the response built by the
            // previous call, so the warehouse step finishes before the request is updated and
            // before the app database step runs.
            var response = request
                .BuildLegacyCreateBulkOrderResponse()
                .CreateLegacyOrders(
                    connectionProvider.GetWarehouseDbContextFactory(
                        connectionProvider.GetWarehouseConnectionString(request.User, request.Password)))
                .UpdateLegacyRequest()
                .ReturnPastDateLegacyOrders(
                    connectionProvider
                        .GetAppConnectionString("WorkOrderSystemTest")
                        .GetAppDbContextFactory());

            // Task.FromResult wraps the already finished response, so the await completes at once
            // and the method does no asynchronous I/O of its own.
            return await Task.FromResult(response);
        }
        catch (Exception exception)
        {
            // If the shared logger has not been set, ThrowIfNull throws an ArgumentNullException
            // from inside the catch, and that exception replaces the original one for the caller.
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(CreateBulkOrder));
            // A bare throw rethrows the caught exception with its original stack trace.
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Models.ILegacyServiceResponse> CreateLegacyOrder(ILegacyConnectionProvider connectionProvider, ILegacyCreateOrderRequest request)
    {
        try
        {
            // Same order of steps as CreateBulkOrder, starting from the single-order response
            // builder.
            return await Task.FromResult(
                request
                    .BuildLegacyCreateResponse()
                    .CreateLegacyOrders(
                        connectionProvider.GetWarehouseDbContextFactory(
                            connectionProvider.GetWarehouseConnectionString(request.User, request.Password)))
                    .UpdateLegacyRequest()
                    .ReturnPastDateLegacyOrders(
                        connectionProvider
                            .GetAppConnectionString("WorkOrderSystemTest")
                            .GetAppDbContextFactory()));
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(CreateLegacyOrder));
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Models.ILegacyServiceResponse> InquiryBulkOrder(ILegacyConnectionProvider connectionProvider, ILegacyInquiryBulkOrderRequest request)
    {
        try
        {
            // The app database step runs first, so the inquiry status is assigned before orders
            // are read from the warehouse with the caller's credentials.
            var response = request
                .BuildLegacyInquiryBulkResponse()
                .AssignLegacyInquiryStatus(
                    connectionProvider.GetAppConnectionString("WorkOrderSystemTest").GetAppDbContextFactory())
                .ReturnLegacyOrders(
                    connectionProvider.GetWarehouseConnectionString(request.User, request.Password)
                        .GetWarehouseDbContextFactory());

            return await Task.FromResult(response);
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(InquiryBulkOrder));
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Models.ILegacyServiceResponse> InquiryLegacyOrder(ILegacyConnectionProvider connectionProvider, ILegacyInquiryOrderRequest request)
    {
        try
        {
            // Mirrors InquiryBulkOrder for a single-order request.
            return await Task.FromResult(
                request
                    .BuildLegacyInquiryResponse()
                    .AssignLegacyInquiryStatus(
                        connectionProvider
                            .GetAppConnectionString("WorkOrderSystemTest")
                            .GetAppDbContextFactory())
                    .ReturnLegacyOrders(
                        connectionProvider.GetWarehouseConnectionString(request.User, request.Password)
                            .GetWarehouseDbContextFactory()));
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(InquiryLegacyOrder));
            throw;
        }
    }

    /// <inheritdoc />
    public Task InvestigateLegacyOrder(WarehouseDbContext warehouseDbContext, Models.ILegacyServiceRequestCommand legacyServiceRequestCommand)
    {
        try
        {
            // An invalid command returns an already completed task, so callers can await either
            // way and nothing is written.
            if (!legacyServiceRequestCommand.IsRequestValid())
            {
                return Task.CompletedTask;
            }

            // The work starts on the thread pool and the task is returned without awaiting it; an
            // exception thrown inside faults the returned task instead of reaching the catch
            // below, which only sees failures raised before Task.Run returns.
            var task = Task.Run(async () =>
            {
                // The four values are passed as parameters @p0 to @p3, not spliced into the SQL
                // text; the third is built here as an http URL from the command's IpAddress and
                // Port, ending in /ojreceiver/OJ.
                await warehouseDbContext.Database.ExecuteSqlRawAsync(
                    "EXEC dbo.InsertCommand @p0, @p1, @p2, @p3",
                    legacyServiceRequestCommand.RefNumber,
                    legacyServiceRequestCommand.OrderStatus,
                    $"http://{legacyServiceRequestCommand.IpAddress}:{legacyServiceRequestCommand.Port}/ojreceiver/OJ",
                    legacyServiceRequestCommand.CommandData);
            });

            return task;
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(InvestigateLegacyOrder));
            throw;
        }
    }

    /// <inheritdoc />
    public Task InvestigateLegacyService(AppDbContext appDbContext, Models.ILegacyServiceRequestCommand legacyServiceRequestCommand)
    {
        try
        {
            // The command is skipped when it is invalid or when the context already has an open
            // transaction, so this write never runs inside a transaction the caller started.
            if (!legacyServiceRequestCommand.IsRequestValid() ||
                appDbContext.Database.CurrentTransaction != null)
            {
                return Task.CompletedTask;
            }

            // Add and SaveChangesAsync run on the thread pool against the same context passed in;
            // as above, failures there fault the returned task and are not logged here.
            var task = Task.Run(async () =>
            {
                appDbContext.LegacyServiceRequestCommands.Add(
                    legacyServiceRequestCommand.GetDatabaseLegacyServiceRequestCommand());

                await appDbContext.SaveChangesAsync();
            });

            return task;
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(InvestigateLegacyService));
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<Models.ILegacyServiceResponse> DeleteLegacyOrder(WarehouseDbContext warehouseDbContext, Models.ILegacyDeleteOrderRequest request)
    {
        try
        {
            // Works on a context the caller supplies, not one built from a connection provider as
            // in the create and inquiry methods.
            return await Task.FromResult(
                request
                    .BuildLegacyDeleteResponse()
                    .DeleteLegacyOrders(warehouseDbContext));
        }
        catch (Exception exception)
        {
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(DeleteLegacyOrder));
            throw;
        }
    }

    /// <inheritdoc />
    public bool LegacyServiceRequestCommandLogSettings(
        AppDbContext appDbContext,
        Services.Abst.ZZZLegacy.Models.ILegacyServiceRequestCommandLogSettings legacyServiceRequestCommandLogSettings)
    {
        try
        {
            // First takes the first settings row; an empty table makes it throw
            // InvalidOperationException, which is logged and rethrown below.
            var databaseLegacyServiceRequestCommandLogSettings = appDbContext
                .LegacyServiceRequestCommandLogSettings
                .First();

            // All incoming settings values are copied onto the tracked entity in one call, so the
            // SaveChanges below persists them together.
            databaseLegacyServiceRequestCommandLogSettings.SetWarehouseLogResult(
                legacyServiceRequestCommandLogSettings.LogOnlyFailedRequests,
                legacyServiceRequestCommandLogSettings.Connected,
                legacyServiceRequestCommandLogSettings.Host,
                legacyServiceRequestCommandLogSettings.Database,
                legacyServiceRequestCommandLogSettings.LastResult,
                legacyServiceRequestCommandLogSettings.ConnectionHealth,
                legacyServiceRequestCommandLogSettings.LastFailure,
                legacyServiceRequestCommandLogSettings.CheckedAt);

            // Returns true only when at least one entry was written; false means EF found no
            // tracked changes to save.
            return appDbContext.SaveChanges() > 0;
        }
        catch (Exception exception)
        {
            // Same logging and rethrow as the other methods, so a missing logger replaces the
            // original exception here too.
            ArgumentNullException.ThrowIfNull(LogSettings.InvestigationLogger);
            LogSettings.InvestigationLogger.LogError(exception, "{method}", nameof(LegacyServiceRequestCommandLogSettings));
            throw;
        }
    }
}
