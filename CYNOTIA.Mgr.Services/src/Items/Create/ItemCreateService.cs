/*
 * Creates item master records from per-row input that names its client, locations and zones either
 * by database ID or by name, and also creates bare stub items from a list of numbers. Each public
 * create call wraps its input in one ParsedCreateBatch and hands it to ProcessCreateAsync. That
 * method validates every row, resolves clients, builds each row's final item number, rejects
 * duplicates, and resolves locations and zones in bulk. Only then does it build and save the
 * items, followed by their stats rows and history logs, before linking each item to its stats row.
 * Every validation or lookup error returns before the first save, so a rejected batch writes
 * nothing. The returned IDs follow the order of the input rows.
 */
using ErrorOr;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Items.Core;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.Items.Create.Models;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Items.Create;

/// <summary>
/// Adds the create paths to ItemServiceBase, which supplies _db, _appSettingsService,
/// _locationService, _clientService and the number and duplicate helpers used here.
/// </summary>
public class ItemCreateService : ItemServiceBase, IItemCreateService
{
  /// <summary>
  /// Number of entities handed to each AddRange and SaveChangesAsync pair when ProcessCreateAsync
  /// saves items, stats rows and history logs.
  /// </summary>
  private const int _chunkSize = 500;
  /// <summary>
  /// Used only by ProcessCreateAsync, to resolve and attach each row's tags before the items are
  /// saved.
  /// </summary>
  private readonly ITagService _tagService;

  /// <summary>
  /// Holds pre-loaded lookups for a single create batch so validation does O(distinct) queries
  /// instead of O(rows). Built once per public call via <see cref="ResolveLocationsAsync"/>,
  /// then queried <c>rowIndex</c> times by <see cref="ProcessCreateAsync"/> with no DB access.
  /// Index alignment with input data is preserved either way.
  /// </summary>
  private class ResolvedLocations
  {
    /// <summary>
    /// Supplies per-row input values, so every rowIndex passed in must be below _parsed.Count.
    /// </summary>
    private readonly ParsedCreateBatch _parsed;
    /// <summary>
    /// Set for named batches only; its keys are compared without regard to case when
    /// ResolveLocationsAsync builds it.
    /// </summary>
    private readonly Dictionary<string, Location>? _locationsByName;
    /// <summary>
    /// Set for ID batches only; it holds every home and dedicated location ID that appears in the
    /// batch.
    /// </summary>
    private readonly Dictionary<int, Location>? _locationsById;

    public ResolvedLocations(
      ParsedCreateBatch parsed,
      Dictionary<string, Location>? locationsByName,
      Dictionary<int, Location>? locationsById)
    {
      _parsed = parsed;
      _locationsByName = locationsByName;
      _locationsById = locationsById;
    }

    /// <summary>Home location id at row, or null if the user didn't supply one or didn't match a row.</summary>
    public int? HomeLocationIdAt(int rowIndex)
    {
      // The branch follows how the batch was built, so only the dictionary that matches its shape
      // is read.
      if (_parsed.IsNamedData)
      {
        var name = _parsed.WithNames[rowIndex].HomeLocation;
        // A blank name returns null, and so does a name that is missing from the map (for example,
        // a leftover name when stub creation returned fewer locations).
        if (string.IsNullOrWhiteSpace(name) || _locationsByName == null) return null;
        return _locationsByName.TryGetValue(name, out var loc) ? loc.Id : null;
      }
      // ID rows return their own value without a lookup; ResolveLocationsAsync has already
      // returned NotFound if any given ID is missing from the database.
      return _parsed.WithIds[rowIndex].HomeLocationId;
    }

    /// <summary>Dedicated location rows at row. Empty when none supplied or no matches.</summary>
    public IEnumerable<Location> DedicatedLocationsAt(int rowIndex)
    {
      // This is an iterator, so the lookups run only when the caller enumerates the result, and
      // each row's entities come from the shared map.
      if (_parsed.IsNamedData)
      {
        // A null map yields an empty sequence rather than throwing.
        if (_locationsByName == null) yield break;
        // A null list counts as empty, and blank or unmatched names are skipped silently.
        foreach (var name in _parsed.WithNames[rowIndex].DedicatedLocations ?? [])
          if (!string.IsNullOrWhiteSpace(name) && _locationsByName.TryGetValue(name, out var loc))
            yield return loc;
      }
      else
      {
        if (_locationsById == null) yield break;
        // IDs missing from the map are skipped, though ResolveLocationsAsync rejects a batch with
        // unknown IDs before this runs.
        foreach (var id in _parsed.WithIds[rowIndex].DedicatedLocationIds ?? [])
          if (_locationsById.TryGetValue(id, out var loc))
            yield return loc;
      }
    }
  }

  /// <summary>
  /// Holds resolved putaway/replenishment zone IDs aligned with the input rows.
  /// Entries hold null for rows whose zone wasn't provided or didn't match a real zone.
  /// </summary>
  private class ResolvedZones
  {
    /// <summary>
    /// The arrays are exposed so ResolveZonesAsync can fill them by row index; a slot it leaves
    /// unset stays null.
    /// </summary>
    public int?[] Putaway { get; }
    public int?[] Replenishment { get; }

    /// <summary>
    /// Both arrays are sized to the batch count, which keeps them aligned with the input rows.
    /// </summary>
    public ResolvedZones(int count)
    {
      Putaway = new int?[count];
      Replenishment = new int?[count];
    }

    public int? PutawayZoneIdAt(int rowIndex) => Putaway[rowIndex];
    public int? ReplenishmentZoneIdAt(int rowIndex) => Replenishment[rowIndex];
  }

  /// <summary>
  /// Common validation + processing surface for both named and ID-based batches.
  /// Constructed once per public call; downstream code branches on <see cref="IsNamedData"/>
  /// when it needs to read per-row values or call a model-specific step.
  /// </summary>
  private class ParsedCreateBatch
  {
    /// <summary>
    /// Exactly one of the two lists is non-null, and this flag says which one.
    /// </summary>
    private readonly bool _isNamedData;
    private readonly IReadOnlyList<CreateItemWithIds>? _withIds;
    private readonly IReadOnlyList<CreateItemWithNames>? _withNames;

    /// <summary>
    /// These attributes tell the nullable checker which list is non-null after a test of
    /// IsNamedData, so callers can read WithNames or WithIds without warnings.
    /// </summary>
    [MemberNotNullWhen(true, nameof(_withNames))]
    [MemberNotNullWhen(false, nameof(_withIds))]
    public bool IsNamedData => _isNamedData;
    public int Count { get; }
    /// <summary>
    /// The null-forgiving operator means reading the list that does not match the batch shape
    /// yields null, so callers check IsNamedData first.
    /// </summary>
    public IReadOnlyList<CreateItemWithIds> WithIds => _withIds!;
    public IReadOnlyList<CreateItemWithNames> WithNames => _withNames!;

    private ParsedCreateBatch(IReadOnlyList<CreateItemWithIds> data)
    {
      _isNamedData = false;
      _withIds = data;
      _withNames = null;
      Count = data.Count;
    }
    private ParsedCreateBatch(IReadOnlyList<CreateItemWithNames> data)
    {
      _isNamedData = true;
      _withIds = null;
      _withNames = data;
      Count = data.Count;
    }

    /// <summary>
    /// Returns the fields the two row shapes share through their common base type, which lets the
    /// validation and entity-building loops ignore the batch shape.
    /// </summary>
    public CreateItemBase Base(int rowIndex) =>
      _isNamedData ? WithNames[rowIndex] : WithIds[rowIndex];

    public string ItemNumber(int rowIndex) => Base(rowIndex).ItemNumber;

    /// <summary>
    /// Overload resolution on the list's element type picks the private constructor, and that sets
    /// the batch shape.
    /// </summary>
    public static ParsedCreateBatch For(IReadOnlyList<CreateItemWithIds> data) => new(data);
    public static ParsedCreateBatch For(IReadOnlyList<CreateItemWithNames> data) => new(data);
  }

  /// <summary>
  /// The five shared services are passed on to ItemServiceBase; only the tag service is kept here.
  /// </summary>
  public ItemCreateService(
    ManagerContext db,
    IAppSettingsService appSettingsService,
    ILocationService locationService,
    IItemAliasService itemAliasService,
    IClientService clientService,
    ITagService tagService)
    : base(db, appSettingsService, locationService, itemAliasService, clientService)
  {
    _tagService = tagService;
  }

  // ── Public surface: each shape binds to its model upfront and delegates to the common helper.

  /// <summary>
  /// Create an item with resolved IDs for client and location. Returns the new item ID.
  /// </summary>
  public async Task<ErrorOr<int>> CreateAsync(CreateItemWithIds data, AddOrUpdateItemConfig options, string createdBy)
  {
    // The collection expression wraps the single row in a one-element list, so the single and
    // batch overloads share one path.
    var result = await ProcessCreateAsync(ParsedCreateBatch.For([data]), options, createdBy).ConfigureAwait(false);
    // On success this takes the only ID from the list, and on failure Then passes the errors
    // through unchanged.
    return result.Then(ids => ids[0]);
  }

  /// <summary>
  /// Create an item with client and location names resolved to IDs. Returns the new item ID.
  /// </summary>
  public async Task<ErrorOr<int>> CreateAsync(CreateItemWithNames data, AddOrUpdateItemConfig options, string createdBy)
  {
    var result = await ProcessCreateAsync(ParsedCreateBatch.For([data]), options, createdBy).ConfigureAwait(false);
    return result.Then(ids => ids[0]);
  }

  /// <summary>
  /// Create multiple items with resolved IDs for client and location. Returns IDs of the new items.
  /// </summary>
  public async Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateItemWithIds> data, AddOrUpdateItemConfig options, string createdBy)
  {
    // The batch overloads return the ID list as it is, one ID per input row and in input order.
    return await ProcessCreateAsync(ParsedCreateBatch.For(data), options, createdBy).ConfigureAwait(false);
  }

  /// <summary>
  /// Create multiple items with client and location names resolved to IDs. Returns IDs of the new items.
  /// </summary>
  public async Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateItemWithNames> data, AddOrUpdateItemConfig options, string createdBy)
  {
    return await ProcessCreateAsync(ParsedCreateBatch.For(data), options, createdBy).ConfigureAwait(false);
  }

  /// <summary>
  /// Create bulk item stubs (stub numbers with minimal data). Returns IDs of the new stubs.
  /// </summary>
  public async Task<ErrorOr<IReadOnlyList<int>>> CreateStubsAsync(CreateStubItems data)
  {
    // Stub numbers are finalized with the client Id, so they get the same prefix as normal items.
    var finalizeResult = await FinalizeItemNumbersAsync(data.ItemNumbers, new NameOrIdData(data.ClientId)).ConfigureAwait(false);
    // Errors from finalizing the numbers are returned before any duplicate check or database
    // write.
    if (finalizeResult.IsError)
      return finalizeResult.Errors;
    // The numbers are copied into an array so the duplicate check and the entity building both use
    // the same finalized values.
    var finalizedNumbers = finalizeResult.Value.ToArray();

    // The duplicate check runs on the finalized stub numbers, which are also the numbers saved.
    var duplicatesCheck = await HasDuplicatesAsync(finalizedNumbers).ConfigureAwait(false);
    if (duplicatesCheck.IsError)
      return duplicatesCheck.Errors;
    if (duplicatesCheck.Value.HasDuplicates)
      return duplicatesCheck.Value.ToErrors();

    // One timestamp is shared by the create, created and updated fields of every stub.
    var now = DateTime.UtcNow;

    var itemMasters = finalizedNumbers.Select(itemNumber => new ItemMaster
    {
      ItemNumber = itemNumber,
      IsActive = true,
      ClientId = data.ClientId,
      CreateDateTime = now,
      CreatedDateTime = now,
      UpdatedDateTime = now
    }).ToList();

    // The first save gives each ItemMaster its generated Id, which the stats rows below need.
    _db.ItemMasters.AddRange(itemMasters);
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // The history timestamp is taken after the items are saved, so it is at or later than their
    // create time.
    now = DateTime.UtcNow;
    var itemIds = new List<int>();
    var itemMasterStats = new List<ItemMasterStats>();
    var historyLogs = new List<HistoryLog>();

    foreach (var item in itemMasters)
    {
      itemIds.Add(item.Id);
      itemMasterStats.Add(new ItemMasterStats
      {
        ItemId = item.Id,
      });

      historyLogs.Add(new HistoryLog
      {
        Type = HistoryLogRecordType.ItemCreated,
        ItemNumber = item.ItemNumber,
        ItemDescription = item.ItemDescription,
        RecordDateTime = now,
        CustomField1 = item.CustomField1,
        CustomField2 = item.CustomField2,
        CustomField3 = item.CustomField3,
        CustomField4 = item.CustomField4
      });
    }

    // Stats rows are saved before the link step so that each one has its own Id to copy back.
    _db.ItemMasterStats.AddRange(itemMasterStats);
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // History logs are saved on their own, separately from the stats rows.
    _db.HistoryLogs.AddRange(historyLogs);
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // Index() pairs each item with its position, and itemMasterStats was built in the same order,
    // so index i links item i to its own stats row.
    foreach (var (index, item) in itemMasters.Index())
    {
      item.StatsId = itemMasterStats[index].Id;
    }
    // This final save writes the StatsId updates to the items that are already saved.
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // The IDs come back in the same order as data.ItemNumbers after finalizing.
    return itemIds.ToArray();
  }

  /// <summary>
  /// Shared write path used by both the ID-based and named-data public surfaces.
  /// The caller supplies a <see cref="ParsedCreateBatch"/> already constructed
  /// from whichever model shape the data came in on; everything here runs against that.
  /// </summary>
  private async Task<ErrorOr<IReadOnlyList<int>>> ProcessCreateAsync(
    ParsedCreateBatch parsed, AddOrUpdateItemConfig options, string createdBy)
  {
    // An empty batch is rejected at once, so later steps never run with zero rows.
    if (parsed.Count == 0)
      return Error.Validation("General.Validation", "At least one item must be provided.");

    // The settings decide below whether clients are resolved at all.
    var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
    if (appSettings == null)
      return Error.Failure("General.Failure", "Failed to retrieve app settings.");

    var errors = new List<Error>();

    // Every row is checked and all errors are gathered before returning, so a caller sees each bad
    // row at once; row indexes start at 0. For example, a blank number in row 0 and a Bundle with
    // a policy other than BuyOnly in row 2 return two errors.
    for (var i = 0; i < parsed.Count; i++)
    {
      if (string.IsNullOrWhiteSpace(parsed.ItemNumber(i)))
        errors.Add(Error.Validation("General.Validation", $"Item number can't be blank (row {i})."));

      var item = parsed.Base(i);
      // Bundles are held to MakeBuyPolicy.BuyOnly, and the entity loop below sets the same value.
      if (item.FulfillmentType == FulfillmentType.Bundle && item.MakeBuyPolicy != MakeBuyPolicy.BuyOnly)
        errors.Add(Error.Validation("General.Validation", $"Bundles must have a Make/Buy policy of BuyOnly (row {i})."));
      // The parentheses make the or-pattern test the fulfillment type against both kit types.
      if (item.IsPhantom && item.FulfillmentType is not (FulfillmentType.Kit or FulfillmentType.KitConfigurable))
        errors.Add(Error.Validation("General.Validation", $"Phantom expansion is only valid for Kit or KitConfigurable items (row {i})."));
    }
    // Validation errors stop the call before any client or database lookup.
    if (errors.Count > 0) return errors;

    // Unless CustomerPortal is on, every slot stays null, so no item gets a ClientId and no
    // client-specific number is applied.
    var clients = new Client[parsed.Count];
    if (appSettings.CustomerPortal)
    {
      var clientsResult = await ResolveClientsAsync(parsed).ConfigureAwait(false);
      if (clientsResult.IsError) return clientsResult.Errors;
      clients = clientsResult.Value;
    }

    // Apply the per-client item-number prefix BEFORE the duplicate check. The client has
    // to be resolved first; the finalized number is what every downstream step validates and persists.
    var finalizedNumbers = new string[parsed.Count];
    // A row with no resolved client keeps its input number unchanged; a row with one takes the
    // number that _clientService builds from that client and the input.
    for (var i = 0; i < parsed.Count; i++)
    {
      var client = clients[i];
      finalizedNumbers[i] = client is null
        ? parsed.ItemNumber(i)
        : _clientService.GetClientItemNumber(client, parsed.ItemNumber(i));
    }

    // The duplicate check runs on the finalized numbers, so two rows with the same raw number
    // under different clients can both pass.
    var duplicatesCheck = await HasDuplicatesAsync(finalizedNumbers).ConfigureAwait(false);
    if (duplicatesCheck.IsError) return duplicatesCheck.Errors;
    if (duplicatesCheck.Value.HasDuplicates) return duplicatesCheck.Value.ToErrors();

    // Locations are resolved before zones, so a location error is returned even when zones would
    // also fail.
    var locationsResult = await ResolveLocationsAsync(parsed, options).ConfigureAwait(false);
    if (locationsResult.IsError) return locationsResult.Errors;
    var locations = locationsResult.Value;

    // Zone resolution sees only rows that have passed every earlier check.
    var zonesResult = await ResolveZonesAsync(parsed).ConfigureAwait(false);
    if (zonesResult.IsError) return zonesResult.Errors;
    var zones = zonesResult.Value;

    // All items in this batch share one timestamp across their create, created and updated fields.
    var now = DateTime.UtcNow;

    var itemMasters = new ItemMaster[parsed.Count];
    for (var i = 0; i < parsed.Count; i++)
    {
      var item = parsed.Base(i);
      var fulfillmentType = item.FulfillmentType;
      // Since the validation loop already rejected bundles with any other policy, this yields the
      // same value as the input; it keeps the rule in the entity itself.
      var makeBuyPolicy = fulfillmentType == FulfillmentType.Bundle
        ? MakeBuyPolicy.BuyOnly
        : item.MakeBuyPolicy;
      // The or-pattern binds tighter than &&, so this reads as IsPhantom and (Kit or
      // KitConfigurable). Rows that broke that rule were rejected above, so the result equals the
      // input flag.
      var effectiveIsPhantom = item.IsPhantom
        && fulfillmentType is FulfillmentType.Kit or FulfillmentType.KitConfigurable;

      // ItemNumber holds the finalized number and ClientItemNumber holds the number as supplied.
      // Client, zones and home location all come from the per-row lookups made above.
      var itemMaster = new ItemMaster
      {
        ItemNumber = finalizedNumbers[i],
        MasterItemNumber = string.Empty,
        ClientItemNumber = parsed.ItemNumber(i),
        ItemDescription = item.ItemDescription,
        CreatedSource = ItemCreatedSource.Web,
        Category = item.Category,
        SubCategory = item.SubCategory,
        ItemWeight = item.ItemWeight,
        ItemCube = item.ItemCube,
        Length = item.Length,
        Width = item.Width,
        Height = item.Height,
        UnitCost = item.UnitCost,
        ImageUrl = item.ImageUrl,
        Department = item.Department,
        ReorderPoint = item.ReorderPoint,
        PickfaceMaxQuantity = item.PickfaceMaxQuantity,
        PickfaceMinQuantity = item.PickfaceMinQuantity,
        CellMaxQuantity = item.CellMaxQuantity,
        AreaMaxQuantity = item.AreaMaxQuantity,
        AreaMinQuantity = item.AreaMinQuantity,
        CaseQuantity = item.CaseQuantity,
        HTSCode = item.HTSCode,
        CountryOfOrigin = item.CountryOfOrigin,
        Value = item.Value,
        IsHazardous = item.IsHazardous,
        IsActive = item.IsActive,
        RequireLotNumber = item.RequireLotNumber,
        RequireSerialNumber = item.RequireSerialNumber,
        EnableRestock = item.EnableRestock,
        RequireProductionDate = item.RequireProductionDate,
        NonInventoryItem = item.NonInventoryItem,
        FulfillmentType = fulfillmentType,
        MakeBuyPolicy = makeBuyPolicy,
        IsPhantom = effectiveIsPhantom,
        ProductionLeadTimeDays = item.ProductionLeadTimeDays,
        ExternalId = item.ExternalId,
        CreateDateTime = now,
        CreatedDateTime = now,
        UpdatedDateTime = now,
        UpdatedBy = createdBy,
        LastPickedDateTime = DateTime.MinValue,

        CustomField1 = item.CustomField1,
        CustomField2 = item.CustomField2,
        CustomField3 = item.CustomField3,
        CustomField4 = item.CustomField4,

        ClientId = clients[i]?.Id,
        PutawayZoneId = zones.PutawayZoneIdAt(i),
        ReplenishmentZoneId = zones.ReplenishmentZoneIdAt(i),
        HomeLocationId = locations.HomeLocationIdAt(i),
        DedicatedLocations = [],
      };

      // StandardYield is set only when the row supplies one; otherwise the entity's own default is
      // kept.
      if (item.StandardYield.HasValue)
        itemMaster.StandardYield = item.StandardYield.Value;

      // DedicatedLocations was set to an empty collection just above, so adding to it here is
      // safe. The Location instances come from the shared lookup map, so rows that name the same
      // location share one entity.
      foreach (var dedicatedLocation in locations.DedicatedLocationsAt(i))
        itemMaster.DedicatedLocations.Add(dedicatedLocation);

      // Resolve + attach tags.
      await _tagService.ResolveAndAttachAsync(
        itemMaster.Tags,
        item.Tags,
        createdBy).ConfigureAwait(false);

      // The tag call is awaited once per row, in order, before the row is stored.
      itemMasters[i] = itemMaster;
    }

    // ItemMaster needs its IDs before ItemMasterStats rows reference them.
    foreach (var chunk in itemMasters.ChunkWithRange(_chunkSize))
    {
      // Saving each chunk assigns the generated Ids to the items in it, and the stats loop below
      // reads those Ids.
      _db.ItemMasters.AddRange(chunk.Item1);
      await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    // Stats rows are built in item order, so itemMasterStats[i] belongs to itemMasters[i].
    var itemMasterStats = new ItemMasterStats[itemMasters.Length];
    for (var i = 0; i < itemMasters.Length; i++)
    {
      itemMasterStats[i] = new ItemMasterStats
      {
        ItemId = itemMasters[i].Id,
      };
    }

    foreach (var chunk in itemMasterStats.ChunkWithRange(_chunkSize))
    {
      _db.ItemMasterStats.AddRange(chunk.Item1);
      await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    // The history timestamp is taken after the items and stats rows are saved.
    now = DateTime.UtcNow;

    var historyLogs = new HistoryLog[itemMasters.Length];
    for (var i = 0; i < itemMasters.Length; i++)
    {
      historyLogs[i] = new HistoryLog
      {
        Type = HistoryLogRecordType.ItemCreated,
        ItemNumber = itemMasters[i].ItemNumber,
        ItemDescription = itemMasters[i].ItemDescription,
        RecordDateTime = now,
        CustomField1 = itemMasters[i].CustomField1,
        CustomField2 = itemMasters[i].CustomField2,
        CustomField3 = itemMasters[i].CustomField3,
        CustomField4 = itemMasters[i].CustomField4
      };
    }

    foreach (var chunk in historyLogs.ChunkWithRange(_chunkSize))
    {
      _db.HistoryLogs.AddRange(chunk.Item1);
      await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    // Each item is linked to the stats row built for it; the save that follows writes only these
    // updates.
    for (var i = 0; i < itemMasters.Length; i++)
    {
      itemMasters[i].StatsId = itemMasterStats[i].Id;
    }
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // The IDs are copied in row order, so result[i] is the new ID for input row i.
    var result = new int[itemMasters.Length];
    for (var i = 0; i < itemMasters.Length; i++)
    {
      result[i] = itemMasters[i].Id;
    }
    return result;
  }

  /// <summary>
  /// Returns one Client slot per row. A row with no client or an unmatched client gets null, and no
  /// error is raised for it.
  /// </summary>
  private async Task<ErrorOr<Client[]>> ResolveClientsAsync(ParsedCreateBatch parsed)
  {
    if (parsed.IsNamedData)
    {
      // Distinct ignores case, so for example "North", "north" and a blank give a single name to
      // look up.
      var distinctNames = parsed.WithNames
        .Select(r => r.Client)
        .Where(n => !string.IsNullOrWhiteSpace(n))
        .Select(n => n!)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();
      // A batch with no client names returns an all-null array without querying.
      if (distinctNames.Length == 0)
        return new Client[parsed.Count]; // all null

      // One query loads every named client; BulkLookupClients returns a dictionary keyed by the
      // chosen selector.
      var nameLookup = await BulkLookupClients(dbSet =>
        dbSet.Where(c => distinctNames.Contains(c.ClientName)),
        c => c.ClientName).ConfigureAwait(false);

      var result = new Client[parsed.Count];
      for (var i = 0; i < parsed.Count; i++)
      {
        // Each row looks up its own name in the shared dictionary, and a blank or unknown name
        // leaves its slot null.
        var nameKey = parsed.WithNames[i].Client;
        if (!string.IsNullOrWhiteSpace(nameKey) && nameLookup.TryGetValue(nameKey, out var c))
          result[i] = c;
      }
      return result;
    }
    else
    {
      // Rows with a null ClientId are skipped, and repeated IDs are queried once.
      var distinctIds = parsed.WithIds
        .Where(r => r.ClientId.HasValue)
        .Select(r => r.ClientId!.Value)
        .Distinct()
        .ToArray();
      if (distinctIds.Length == 0)
        return new Client[parsed.Count]; // all null

      var idLookup = await BulkLookupClients(dbSet =>
        dbSet.Where(c => distinctIds.Contains(c.Id)),
        c => c.Id).ConfigureAwait(false);

      var result = new Client[parsed.Count];
      for (var i = 0; i < parsed.Count; i++)
      {
        // An ID that matched no client leaves its slot null rather than failing the batch.
        if (parsed.WithIds[i].ClientId is { } cid && idLookup.TryGetValue(cid, out var c))
          result[i] = c;
      }
      return result;
    }
  }

  /// <summary>
  /// Rejects the unknown-location sentinel as a home or dedicated location and builds a
  /// ResolvedLocations for the batch. For named data it can create missing locations as stubs; for
  /// ID data it requires every given ID to exist.
  /// </summary>
  private async Task<ErrorOr<ResolvedLocations>> ResolveLocationsAsync(
    ParsedCreateBatch parsed, AddOrUpdateItemConfig options)
  {
    // The sentinel is compared by name for named rows and by ID for ID rows.
    var unknownName = _locationService.GetUnknownLocationName();
    var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

    var errors = new List<Error>();

    if (parsed.IsNamedData)
    {
      // Walk all rows collecting distinct names. Disallow sentinel "unknown location".
      var allNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      // When a row's home location is the sentinel, continue skips that row's dedicated locations,
      // so the row reports only the home error.
      for (var i = 0; i < parsed.Count; i++)
      {
        var withName = parsed.WithNames[i];
        if (!string.IsNullOrWhiteSpace(withName.HomeLocation))
        {
          // The comparison ignores case, so any casing of the sentinel name is rejected.
          if (withName.HomeLocation.Equals(unknownName, StringComparison.OrdinalIgnoreCase))
          {
            errors.Add(Error.Conflict("General.Conflict",
              $"Can't assign the {unknownName} location as a home location (row {i})."));
            // The rejected name is left out of allNames so it is never looked up.
            continue;
          }
          allNames.Add(withName.HomeLocation);
        }
        foreach (var dedicatedName in withName.DedicatedLocations ?? [])
        {
          if (string.IsNullOrWhiteSpace(dedicatedName)) continue;
          if (dedicatedName.Equals(unknownName, StringComparison.OrdinalIgnoreCase))
          {
            errors.Add(Error.Conflict("General.Conflict",
              $"Can't assign the {unknownName} location as a dedicated location (row {i})."));
            continue;
          }
          allNames.Add(dedicatedName);
        }
      }

      // All sentinel errors are returned together before any location query.
      if (errors.Count > 0) return errors;

      // One query loads every distinct name, and the result is written to further when stubs are
      // created.
      var locationMap = await LoadLocationsByNameAsync(allNames).ConfigureAwait(false);
      var unmatched = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (var name in allNames)
        if (!locationMap.ContainsKey(name))
          unmatched.Add(name);

      if (unmatched.Count > 0)
      {
        // With CreateMissingLocations on, the unmatched names become stub locations; with it off,
        // the whole batch fails and lists those names.
        if (options.CreateMissingLocations)
        {
          var stubsResult = await _locationService.CreateStubsAsync(new CreateStubLocations
          {
            LocationNames = unmatched
          }).ConfigureAwait(false);

          // The stub service returns the new location IDs, which are queried next.
          if (stubsResult.IsError) return stubsResult.Errors;

          // Load the newly created stub locations by id so they join the name map.
          var stubsById = await _db.Locations
            .Where(l => stubsResult.Value.Contains(l.Id))
            .ToDictionaryAsync(l => l.Name, StringComparer.OrdinalIgnoreCase)
            .ConfigureAwait(false);

          foreach (var (name, loc) in stubsById)
          {
            locationMap[name] = loc;
            unmatched.Remove(name);
          }
        }
        else
        {
          // The message ends with the unmatched names joined by commas.
          var sb = new StringBuilder("Item can't be created since the option to create missing locations isn't enabled, and ");
          sb.Append("the following locations don't exist in the system: ");
          sb.Append(string.Join(", ", unmatched));
          return Error.Validation("General.Validation", sb.ToString());
        }
      }

      // Re-check the unknown-location sentinel against the resolved locations.
      foreach (var located in locationMap)
      {
        // This also catches a loaded location whose Id equals the sentinel's even though its
        // supplied name differed from the sentinel name.
        if (located.Value.Id == unknownId)
          return Error.Conflict("General.Conflict", $"Can't assign the {unknownName} location.");
      }

      // Only the name map is passed, so ResolvedLocations reads rows by name.
      return new ResolvedLocations(parsed, locationMap, null);
    }
    else
    {
      // Every distinct home and dedicated ID goes into one set for a single query.
      var allIds = new HashSet<int>();
      for (var i = 0; i < parsed.Count; i++)
      {
        var withId = parsed.WithIds[i];
        if (withId.HomeLocationId is { } home)
        {
          // ID rows are checked against the sentinel ID in the same way the named rows are checked
          // against its name.
          if (home == unknownId)
          {
            errors.Add(Error.Conflict("General.Conflict",
              $"Can't assign the {unknownName} location as a home location (row {i})."));
            continue;
          }
          allIds.Add(home);
        }
        foreach (var dedicatedId in withId.DedicatedLocationIds ?? [])
        {
          if (dedicatedId == unknownId)
          {
            errors.Add(Error.Conflict("General.Conflict",
              $"Can't assign the {unknownName} location as a dedicated location (row {i})."));
            continue;
          }
          allIds.Add(dedicatedId);
        }
      }

      if (errors.Count > 0) return errors;

      // Single query + dictionary gives O(1) lookup by id and also gives us
      // enough info to detect missing locations.
      var locationMap = new Dictionary<int, Location>();
      // With no location IDs in the batch, no query runs and an empty map is passed on.
      if (allIds.Count > 0)
      {
        locationMap = await _db.Locations
          .Where(l => allIds.Contains(l.Id))
          .ToDictionaryAsync(l => l.Id)
          .ConfigureAwait(false);

        // If none of the IDs exist, a general NotFound is returned; if only some are missing, the
        // check below lists them.
        if (locationMap.Count == 0)
          return Error.NotFound("General.NotFound", "Could not find locations to associate with item.");

        // Check for missing locations
        var missingIds = allIds.Where(id => !locationMap.ContainsKey(id)).ToArray();
        // For example, with IDs {4, 9} where only 4 exists, the message reads "Could not find
        // locations with the following IDs: 9."
        if (missingIds.Length > 0)
          return Error.NotFound("General.NotFound", $"Could not find locations with the following IDs: {string.Join(", ", missingIds)}.");
      }

      // Only the ID map is passed, so ResolvedLocations reads the IDs straight from the rows.
      return new ResolvedLocations(parsed, null, locationMap);
    }
  }

  /// <summary>
  /// Bulk lookup for named-data Locations. Case-insensitive map of name → Location entity.
  /// </summary>
  private async Task<Dictionary<string, Location>> LoadLocationsByNameAsync(
    IReadOnlyCollection<string> names)
  {
    // The Where filter runs in the database under its own collation, while the dictionary keys
    // ignore case. Two stored names that differ only by case would become one key, and
    // ToDictionaryAsync throws on a duplicate key.
    return await _db.Locations
      .Where(l => names.Contains(l.Name))
      .ToDictionaryAsync(l => l.Name, StringComparer.OrdinalIgnoreCase)
      .ConfigureAwait(false);
  }

  private async Task<ErrorOr<ResolvedZones>> ResolveZonesAsync(ParsedCreateBatch parsed)
  {
    // Named rows never fail here; an unknown zone name leaves that row's slot null.
    if (parsed.IsNamedData)
    {
      // Collect distinct non-empty zone names; skip rows that didn't supply one.
      // No error when the name is unknown — just leave the resolved ID null on that row.
      var distinctPutaway = parsed.WithNames
        .Select(r => r.PutawayZone)
        .Where(n => !string.IsNullOrWhiteSpace(n))
        .Select(n => n!)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();
      // Replenishment names are collected separately, so a name counts for only the kind of zone
      // it was given as.
      var distinctReplenishment = parsed.WithNames
        .Select(r => r.ReplenishmentZone)
        .Where(n => !string.IsNullOrWhiteSpace(n))
        .Select(n => n!)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();

      // One query per kind; pull (Id, Name) only — both fields the lookup needs.
      var putawayById = distinctPutaway.Length == 0
        ? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        : await _db.Zones
            .AsNoTracking()
            .Where(z => distinctPutaway.Contains(z.Name))
            .Select(z => new { z.Id, z.Name })
            .ToDictionaryAsync(
              z => z.Name,
              z => z.Id,
              StringComparer.OrdinalIgnoreCase)
            .ConfigureAwait(false);

      // An empty name list skips the query and uses an empty map with the same case-insensitive
      // comparer.
      var replenishmentById = distinctReplenishment.Length == 0
        ? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        : await _db.Zones
            .AsNoTracking()
            .Where(z => distinctReplenishment.Contains(z.Name))
            .Select(z => new { z.Id, z.Name })
            .ToDictionaryAsync(
              z => z.Name,
              z => z.Id,
              StringComparer.OrdinalIgnoreCase)
            .ConfigureAwait(false);

      // Each row looks up its own names, so rows that share a zone name get the same ID.
      var resolved = new ResolvedZones(parsed.Count);
      for (var i = 0; i < parsed.Count; i++)
      {
        var row = parsed.WithNames[i];
        // Blank names are skipped before the lookup, so their slots stay null.
        if (!string.IsNullOrWhiteSpace(row.PutawayZone) &&
            putawayById.TryGetValue(row.PutawayZone, out var pid))
          resolved.Putaway[i] = pid;
        if (!string.IsNullOrWhiteSpace(row.ReplenishmentZone) &&
            replenishmentById.TryGetValue(row.ReplenishmentZone, out var rid))
          resolved.Replenishment[i] = rid;
      }
      // Rows left unset keep null, and the built item then gets no zone of that kind.
      return resolved;
    }
    else
    {
      // ID data passes through. Validate that any non-null IDs actually exist so we surface
      // a clean NotFound rather than a foreign-key violation in the bulk insert.
      var distinctPutawayIds = parsed.WithIds
        .Select(r => r.PutawayZoneId)
        .Where(id => id.HasValue)
        .Select(id => id!.Value)
        .Distinct()
        .ToArray();
      // Null zone IDs are dropped, and repeated IDs are checked once.
      var distinctReplenIds = parsed.WithIds
        .Select(r => r.ReplenishmentZoneId)
        .Where(id => id.HasValue)
        .Select(id => id!.Value)
        .Distinct()
        .ToArray();

      // For example, if rows give putaway zone IDs {2, 7} and only 2 exists, the result is
      // NotFound listing 7; putaway is checked before replenishment.
      if (distinctPutawayIds.Length > 0)
      {
        var foundIds = await _db.Zones
          .AsNoTracking()
          .Where(z => distinctPutawayIds.Contains(z.Id))
          .Select(z => z.Id)
          .ToHashSetAsync()
          .ConfigureAwait(false);

        // Except returns the requested IDs that the query did not find.
        var missing = distinctPutawayIds.Except(foundIds).ToArray();
        if (missing.Length > 0)
          return Error.NotFound("General.NotFound",
            $"Could not find putaway zones with the following IDs: {string.Join(", ", missing)}.");
      }
      if (distinctReplenIds.Length > 0)
      {
        var foundIds = await _db.Zones
          .AsNoTracking()
          .Where(z => distinctReplenIds.Contains(z.Id))
          .Select(z => z.Id)
          .ToHashSetAsync()
          .ConfigureAwait(false);

        var missing = distinctReplenIds.Except(foundIds).ToArray();
        if (missing.Length > 0)
          return Error.NotFound("General.NotFound",
            $"Could not find replenishment zones with the following IDs: {string.Join(", ", missing)}.");
      }

      // Once all IDs are known to exist, each row's values are copied into the slots unchanged,
      // nulls included.
      var resolved = new ResolvedZones(parsed.Count);
      for (var i = 0; i < parsed.Count; i++)
      {
        resolved.Putaway[i] = parsed.WithIds[i].PutawayZoneId;
        resolved.Replenishment[i] = parsed.WithIds[i].ReplenishmentZoneId;
      }
      return resolved;
    }
  }
}
