using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

/// <summary>
/// Operations on individual pick ticket lines. Calls that change state return ErrorOr, while the
/// aggregate quantity queries return plain values.
/// </summary>
public interface IPickTicketLineService
{
    /// <summary>
    /// Creates the line under the given pick ticket and returns the id of the new line.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(
        Guid pickTicketId,
        CreatePickTicketLine dataLine);
    Task<ErrorOr<Success>> UpdateAsync(UpdatePickTicketLine data);
    /// <summary>
    /// Takes a pick id, not a pick ticket line id, as its first argument.
    /// </summary>
    Task<ErrorOr<Success>> UpdatePickedQuantityAsync(Guid pickId, int quantity);
    Task<ErrorOr<Success>> ResetPicksAsync(Guid pickTicketLineId, string updatedBy);
    /// <summary>
    /// Returns picked units to locationId. When allocateOrder is set, the units are allocated back
    /// to the order rather than left free.
    /// </summary>
    Task<ErrorOr<Success>> UnpickToLocationAsync(
        Guid pickTicketLineId,
        int locationId,
        bool allocateOrder,
        string updatedBy);
    /// <summary>
    /// Takes only the line id and records no user.
    /// </summary>
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid pickTicketLineId);

    /// <summary>
    /// Merges one pick ticket line into another.
    /// Optionally merges Picks onto the destination line.
    /// Updates PickLinePickItems (and all FK references), transfers Notes, removes Picks when requested,
    /// and deletes the pick ticket line.
    /// </summary>
    Task<ErrorOr<Success>> MergePickTicketLinesAsync(
        Guid sourceLineId,
        Guid destinationLineId,
        List<string> overrideFields,
        CYNOTIA.Cmn.Services.Merging.Builders.MergeConfiguration<PickTicketLine> mergeConfig,
        MergePickTicketLineConfig config);

    /// <summary>
    /// Gets the total open pick ticket line quantity for a specific item.
    /// Only considers pick tickets that are assigned to a facility, not deleted, not complete, and not closed.
    /// </summary>
    Task<int> GetTotalOpenPickTicketLineQtyForItemAsync(
        int itemId,
        bool excludeHeldPickTickets);

    /// <summary>
    /// Gets the total open pick ticket line quantity for a specific item scoped to one or more zones.
    /// </summary>
    Task<int> GetTotalOpenPickTicketLineQtyForItemByZonesAsync(
        int itemId,
        IEnumerable<int> zoneIds,
        bool excludeHeldPickTickets);

    /// <summary>
    /// Gets the total open pick ticket line quantity for each item in a collection.
    /// Only considers pick tickets that are assigned to a facility, not deleted, not complete, and not closed.
    /// </summary>
    Task<Dictionary<int, int>> GetTotalOpenPickTicketLineQtyForItemsAsync(
        IEnumerable<int> itemIds,
        bool excludeHeldPickTickets);

    /// <summary>
    /// Gets the total open pick ticket line quantity for each item in a collection scoped to one or more zones.
    /// </summary>
    Task<Dictionary<int, int>> GetTotalOpenPickTicketLineQtyForItemsByZonesAsync(
        IEnumerable<int> itemIds,
        IEnumerable<int> zoneIds,
        bool excludeHeldPickTickets);

    /// <summary>
    /// Gets the total open pick ticket line quantity for each item, including breakdown by facility/warehouse.
    /// Only considers pick tickets that are assigned to a facility, not deleted, not complete, and not closed.
    /// </summary>
    Task<ErrorOr<Dictionary<int, List<OpenPickTicketLineQuantityFiltered>>>> GetTotalOpenPickTicketLineQtyForItemsByBreakdownAsync(
        IEnumerable<int> itemIds,
        bool byFacility,
        bool excludeHeldPickTickets);

    /// <summary>
    /// Deletes the line and records no user. IPickTicketService.DeleteLineAsync is the overload
    /// that accepts deletedBy.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid pickTicketLineId);
}
