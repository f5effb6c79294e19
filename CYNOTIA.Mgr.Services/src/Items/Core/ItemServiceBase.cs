using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Shared.Errors;

namespace CYNOTIA.Mgr.Services.Items.Core;

/// <summary>
/// What the item services share: item numbers finalized with the client portal prefix, duplicate
/// checks, and item and client lookups.
/// </summary>
public abstract class ItemServiceBase
{
    protected readonly ManagerContext _db;
    protected readonly IAppSettingsService _appSettingsService;
    protected readonly ILocationService _locationService;
    protected readonly IItemAliasService _itemAliasService;
    protected readonly IClientService _clientService;

    protected ItemServiceBase(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        ILocationService locationService,
        IItemAliasService itemAliasService,
        IClientService clientService)
    {
        _db = db;
        _appSettingsService = appSettingsService;
        _locationService = locationService;
        _itemAliasService = itemAliasService;
        _clientService = clientService;
    }

    /// <summary>
    /// Applies the client portal prefix to the item number when the Customer Portal is enabled.
    /// </summary>
    protected async Task<ErrorOr<string>> FinalizeItemNumberAsync(string itemNumber, NameOrIdData client)
    {
        var result = await FinalizeItemNumbersAsync([itemNumber], client).ConfigureAwait(false);
        if (result.IsError)
        {
            return result.Errors;
        }

        return result.Value[0];
    }

    /// <summary>
    /// Applies the client portal prefix of one client to each item number, in input order.
    /// </summary>
    protected async Task<ErrorOr<IReadOnlyList<string>>> FinalizeItemNumbersAsync(IEnumerable<string> itemNumbers, NameOrIdData client)
    {
        var numbers = itemNumbers.ToList();
        if (numbers.Any(string.IsNullOrWhiteSpace))
        {
            return Error.Validation("General.Validation", "Item number can't be blank.");
        }

        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings is null)
        {
            return Error.Failure("General.Failure", "Failed to retrieve app settings.");
        }

        if (!settings.CustomerPortal)
        {
            return numbers;
        }

        var clientResult = await ResolveClientAsync(client).ConfigureAwait(false);
        if (clientResult.IsError)
        {
            return clientResult.Errors;
        }

        return numbers.Select(n => _clientService.GetClientItemNumber(clientResult.Value, n)).ToList();
    }

    /// <summary>
    /// Resolves a client from either its name or its id. Returns a validation error when the
    /// provided form is missing.
    /// </summary>
    protected async Task<ErrorOr<Client>> ResolveClientAsync(NameOrIdData data)
    {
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
    /// Finds the item with the finalized form of the number.
    /// </summary>
    protected async Task<ErrorOr<ItemMaster>> ResolveItemAsync(string itemNumber, NameOrIdData client)
    {
        var finalizeResult = await FinalizeItemNumberAsync(itemNumber, client).ConfigureAwait(false);
        if (finalizeResult.IsError)
        {
            return finalizeResult.Errors;
        }

        var item = await _db.ItemMasters
            .FirstOrDefaultAsync(i => i.ItemNumber == finalizeResult.Value)
            .ConfigureAwait(false);

        if (item is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find item '{finalizeResult.Value}'.");
        }

        return item;
    }

    /// <summary>
    /// Finds numbers that repeat within the list (ignoring case) or that an existing item already
    /// has.
    /// </summary>
    protected async Task<ErrorOr<DuplicateItemNumbers>> HasDuplicatesAsync(IEnumerable<string> itemNumbers)
    {
        var numbers = itemNumbers.ToList();
        var repeated = numbers
            .Select((number, index) => (number, index))
            .GroupBy(x => x.number, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g.Skip(1))
            .ToList();

        // Compared upper-cased on both sides, so the check ignores case whatever the database
        // collation is.
        var distinct = numbers.Select(n => n.ToUpper()).Distinct().ToList();
        var existing = new List<string>();
        foreach (var chunk in distinct.Chunk(2000))
        {
            existing.AddRange(await _db.ItemMasters
                .Where(i => chunk.Contains(i.ItemNumber.ToUpper()))
                .Select(i => i.ItemNumber)
                .ToListAsync()
                .ConfigureAwait(false));
        }

        var existingSet = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var inUse = numbers
            .Select((number, index) => (number, index))
            .Where(x => existingSet.Contains(x.number))
            .ToList();

        return new DuplicateItemNumbers(repeated, inUse);
    }

    /// <summary>
    /// Loads the clients the filter selects, keyed for lookup; string keys ignore case.
    /// </summary>
    protected async Task<Dictionary<TKey, Client>> BulkLookupClients<TKey>(
        Func<IQueryable<Client>, IQueryable<Client>> filter,
        Func<Client, TKey> keySelector)
        where TKey : notnull
    {
        var clients = await filter(_db.Clients).ToListAsync().ConfigureAwait(false);
        var comparer = typeof(TKey) == typeof(string)
            ? (IEqualityComparer<TKey>)StringComparer.OrdinalIgnoreCase
            : EqualityComparer<TKey>.Default;

        var result = new Dictionary<TKey, Client>(comparer);
        foreach (var client in clients)
        {
            result.TryAdd(keySelector(client), client);
        }
        return result;
    }

    /// <summary>
    /// Item numbers found twice in one request, and item numbers that an existing item has.
    /// </summary>
    protected sealed class DuplicateItemNumbers(
        IReadOnlyList<(string Number, int Index)> repeated,
        IReadOnlyList<(string Number, int Index)> inUse)
    {
        public bool HasDuplicates => repeated.Count > 0 || inUse.Count > 0;

        public List<Error> ToErrors() =>
            repeated.Select(x => Error.Conflict("General.Conflict",
                    $"Item number '{x.Number}' is given more than once (row {x.Index}).",
                    BulkErrorMetadata.Build(x.Index, "ItemNumber")))
                .Concat(inUse.Select(x => Error.Conflict("General.Conflict",
                    $"An item already exists with the number '{x.Number}' (row {x.Index}).",
                    BulkErrorMetadata.Build(x.Index, "ItemNumber"))))
                .ToList();
    }

    /// <summary>
    /// Carries either a client name or a client id. Only one of the two forms is populated.
    /// </summary>
    protected class NameOrIdData
    {
        public NameOrIdData(string? name)
        {
            Id = null;
            Name = name;
            IsNamedData = true;
        }

        public NameOrIdData(int? id)
        {
            Id = id;
            Name = null;
            IsNamedData = false;
        }

        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(Name))]
        public bool IsNamedData { get; }

        public int? Id { get; }

        public string? Name { get; }
    }
}
