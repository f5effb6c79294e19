/*
 * Assigns picking work to a user and returns it as one batch response. It loads the user, checks
 * access to the facility and collects the user's zones. It then resolves the tickets assigned to
 * the device and parses them either as a single ticket or as a whole batch. Each failed step
 * returns an error value instead of throwing. Cart id and label come first from the parsed lines
 * and otherwise from a cart already set on the raw ticket lines.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// Resolves pick ticket results and assigns ownership.
/// </summary>
public partial class PickingService : IPickingService {
  /// <summary>
  /// Assigns user ownership by User ID.
  /// </summary>
  public async Task<ErrorOr<PickTicketBatchResponse>> AssignToUserByUserIdAsync( int userId, Guid facilityId, Guid? batchId, int deviceId,
      Guid? pickTicketId, PickSessionMode sessionMode ) {

    // get user
    User? user = await _userService.GetUserByIdAsync( userId ).ConfigureAwait(false);
    if ( user == null )
      return Error.NotFound( "General.NotFound", "User not found." );

    // Validate user has access to the requested facility
    List<Guid> userFacilityIds = [.. user.UserFacilities.Select(uf => uf.FacilityId)];
    // A user with no facilities gets a validation error, while a user whose facilities exclude
    // this one gets a forbidden error, so callers can tell the two cases apart.
    if ( userFacilityIds.Count == 0 )
      return Error.Validation( "General.Validation", "User is not assigned a facility." );

    if ( !userFacilityIds.Contains( facilityId ) )
      return Error.Forbidden( "General.Forbidden", "User does not have access to the requested facility." );

    // Set allowed zones from user
    List<int> zoneIds = [];
    // A user without zones sends an empty list to the resolver and to the single-ticket parser.
    if ( user.UserZones.Count != 0 ) {
      ICollection<UserZone> uz = user.UserZones;
      zoneIds = [.. uz.Select(u => u.ZoneId)];
    }


    // Get a list of pick tickets
    // assigned to user, device and within zone(s)
    ErrorOr<IEnumerable<PickTicket>> pickTickets = await ResolvePickTicketForPickTicketsAsync( new ResolvePickingOrder {
      LockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false,
      DeviceId = deviceId,
      GetAssignedOrders = true,
      BatchId = batchId,
      PickTicketId = pickTicketId,
      FacilityId = facilityId,
      UserGroupId = user.UserGroupId,
      EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
      ZoneIds = zoneIds,
      SessionMode = sessionMode
    } ).ConfigureAwait(false);

    if ( pickTickets.IsError ) return pickTickets.Errors;
    IEnumerable<PickTicket> pickTicketList = pickTickets.Value;
    if ( !pickTicketList.Any() )
      return Error.NotFound( "General.NotFound", "No pick tickets assigned to device." );

    // The first ticket alone decides between the single and the batch path. It also supplies the
    // batch, sequence and cart type for the whole response.
    PickTicket firstPickTicket = pickTicketList.First();

    // Load the parsed pick ticket(s)
    List<PickTicketResponse> tickets = [];
    int? batchCartId = null;
    string batchCartLabel = string.Empty;

    AppSettings? appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
    if ( appSettings is null )
      return Error.NotFound( "General.NotFound", "Could not resolve app settings." );

    // Only the single-ticket parse receives the zone ids; the batch parse gets the full ticket
    // list without them.
    if ( firstPickTicket.BatchId is null ) {

      // Single Pick Ticket (no batch)
      PickTicketResponse response = await ParsePickTicketAsync(
        firstPickTicket, deviceId,
        lockLines: false,
        lockCart: true,
        appSettings.TrackLotInventory,
        zoneIds ).ConfigureAwait(false);

      // Extract cart info from lines (consistent with batch path)
      PickTicketLineResponse? lineWithCart = response.Lines.FirstOrDefault(line => line.CartId.HasValue);
      // If no parsed line has a cart, the id stays null and the label stays empty, which makes the
      // return statement use the pre-assigned fallback.
      if ( lineWithCart is not null ) {
        batchCartId = lineWithCart.CartId;
        batchCartLabel = lineWithCart.CartLabel;
      }

      tickets.Add( response );
    } else {

      // Batch Pick: load all tickets in batch
      IEnumerable<PickTicketResponse> batchResponses = await ParsePickTicketBatchAsync(
        pickTicketList, deviceId,
        lockLines: false,
        lockCart: true,
        appSettings.TrackLotInventory ).ConfigureAwait(false);
      tickets.AddRange( batchResponses );

      // Extract cart info from lines (consistent with single path)
      PickTicketLineResponse? batchLineWithCart = tickets
        .SelectMany( t => t.Lines )
        .FirstOrDefault( line => line.CartId.HasValue );
      if ( batchLineWithCart is not null ) {
        batchCartId = batchLineWithCart.CartId;
        batchCartLabel = batchLineWithCart.CartLabel;
      }
    }

    // Use Batch if batch exists, otherwise Pick Ticket
    PickTicketBatch? batch = firstPickTicket.Batch;
    Guid? batchId2 = firstPickTicket.BatchId;
    // The fallback is looked up only for batches. A single ticket gets null here, so its cart
    // fields come only from its parsed lines.
    PickTicketLine? preAssignedLine = batchId2.HasValue
      ? pickTicketList
          .SelectMany( pt => pt.PickTicketLines )
          .FirstOrDefault( l => l.CurrentCartId.HasValue )
      : null;

    // For example, a batch whose parsed lines carry no cart but whose raw line has CurrentCartId 7
    // returns CartId 7 and that cart's label. Rows and Cols are the largest compartment indices,
    // or 0 when the ticket has no cart type.
    return new PickTicketBatchResponse {
      Id = firstPickTicket.BatchId,
      BatchNumber = batch?.Name ?? string.Empty,
      PickMethod = ResolveBatchPickMethod( pickTicketList ),
      Sequence = batch?.Sequence ?? firstPickTicket.Sequence,
      CartType = firstPickTicket.CartType?.Name ?? string.Empty,
      CartId = batchCartId ?? preAssignedLine?.CurrentCartId,
      CartLabel = !string.IsNullOrEmpty( batchCartLabel )
        ? batchCartLabel
        : preAssignedLine?.CurrentCart?.Label ?? string.Empty,
      Rows = firstPickTicket.CartType?.CartCompartments.Max( c => c.RowIdx ) ?? 0,
      Cols = firstPickTicket.CartType?.CartCompartments.Max( c => c.ColIdx ) ?? 0,
      PickTickets = tickets
    };
  }
}
