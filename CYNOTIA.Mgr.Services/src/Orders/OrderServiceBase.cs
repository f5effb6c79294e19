using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.OrderProcesses;

namespace CYNOTIA.Mgr.Services.Orders;

public abstract class OrderServiceBase
{
    protected static readonly DateTime _minDate = new(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    protected readonly ManagerContext _db;
    protected readonly IAppSettingsService _appSettingsService;
    protected readonly IOrderProcessService _orderProcessService;
    protected readonly IClientService _clientService;

    protected OrderServiceBase(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService)
    {
        _db = db;
        _appSettingsService = appSettingsService;
        _orderProcessService = orderProcessService;
        _clientService = clientService;
    }

    /// <summary>
    /// Applies the client portal prefix to the order number when the Customer Portal is enabled.
    /// </summary>
    protected async Task<ErrorOr<string>> FinalizeOrderNumberAsync(string orderNumber, string client)
    {
        // A blank or whitespace-only number is rejected before settings are read.
        if (string.IsNullOrWhiteSpace(orderNumber))
        {
            return Error.Validation("General.Validation", "Order number can't be blank.");
        }

        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings is null)
        {
            return Error.Failure("General.Failure", "Failed to retrieve app settings.");
        }

        var finalOrderNumber = orderNumber;
        // When the portal is off, the number is returned as given and the client is never looked
        // up, so a blank client is accepted.
        if (settings.CustomerPortal)
        {
            // The client argument is always treated as a name, never as an id.
            var clientResult = await ResolveClientAsync(new NameOrIdData<int>(client)).ConfigureAwait(false);
            if (clientResult.IsError)
            {
                // Errors from the client lookup, including the blank-client validation error, are
                // returned unchanged.
                return clientResult.Errors;
            }

            finalOrderNumber = _clientService.GetClientOrderNumber(clientResult.Value, orderNumber);
        }

        return finalOrderNumber;
    }

    /// <summary>
    /// Resolves an order process by either its name or its id. Returns the lookup's errors when the
    /// specified process can't be located and a validation error when the resolved process is not
    /// of the expected type.
    /// </summary>
    protected async Task<ErrorOr<OrderProcess>> ResolveOrderProcessAsync(
        NameOrIdData<Guid> data,
        OrderProcessType expectedType)
    {
        OrderProcess? orderProcess = null;

        if (data.IsNamedData && !string.IsNullOrWhiteSpace(data.Name))
        {
            var result = await _orderProcessService.GetOrderProcessAsync(data.Name).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }

            orderProcess = result.Value;
        }
        else if (!data.IsNamedData && data.Id.HasValue)
        {
            var result = await _orderProcessService.GetOrderProcessAsync(data.Id.Value).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }

            orderProcess = result.Value;
        }

        // The type check runs only on a process that was actually found.
        if (orderProcess is not null && orderProcess.Type != expectedType)
        {
            // Any expected type other than WorkOrder is described as fulfillable.
            var expectedTypeDescription = expectedType == OrderProcessType.WorkOrder
                ? "a work order process"
                : "a fulfillable order process";

            return Error.Validation("General.Validation", $"Order process '{orderProcess.Name}' is not {expectedTypeDescription}.");
        }

        if (orderProcess is null)
        {
            return Error.Validation("General.Validation", "Order process is required.");
        }

        return orderProcess;
    }

    /// <summary>
    /// Resolves a client from either its name or its id. Returns a validation error when the
    /// provided form is missing.
    /// </summary>
    protected async Task<ErrorOr<Client>> ResolveClientAsync(NameOrIdData<int> data)
    {
        // The named form is checked before the id form. The message mentions the Client Portal
        // because FinalizeOrderNumberAsync calls this only when the portal is enabled.
        if (data.IsNamedData)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return Error.Validation("General.Validation", "Client is required when using the Client Portal.");
            }

            return await _clientService.GetClientAsync(data.Name).ConfigureAwait(false);
        }

        if (!data.Id.HasValue)
        {
            return Error.Validation("General.Validation", "Client is required when using the Client Portal.");
        }

        return await _clientService.GetClientAsync(data.Id.Value).ConfigureAwait(false);
    }

    /// <summary>
    /// Carries either a name or an id used to locate a related entity. Only one of the two forms is
    /// populated.
    /// </summary>
    protected class NameOrIdData<TId>
        where TId : struct
    {
        /// <summary>
        /// The private constructor forces callers to pick one of the two public forms, so
        /// IsNamedData always matches the field that was set.
        /// </summary>
        private NameOrIdData()
        {
        }

        public NameOrIdData(string name)
        {
            Id = null;
            Name = name;
            IsNamedData = true;
        }

        /// <summary>
        /// The id may be null. ResolveClientAsync then returns a validation error instead of
        /// calling the lookup.
        /// </summary>
        public NameOrIdData(TId? id)
        {
            Id = id;
            Name = null;
            IsNamedData = false;
        }

        /// <summary>
        /// These attributes let the compiler treat Name as non-null after IsNamedData is checked to
        /// be true.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(Name))]
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(false, nameof(Id))]
        public bool IsNamedData { get; }

        public TId? Id { get; }

        public string? Name { get; }
    }
}
