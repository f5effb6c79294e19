using ErrorOr;
using CYNOTIA.Mgr.Services.PickTickets.Update.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Update;

/// <summary>
/// Update service for pick ticket entities and related records.
/// </summary>
public interface IPickTicketUpdateService
{
    /// <summary>
    /// The pickingProcessId is nullable, and a null value is passed through together with the
    /// metadata update.
    /// </summary>
    Task<ErrorOr<Success>> UpdateMetadataAsync(UpdatePickTicketMetadata data, string updatedBy, Guid? pickingProcessId);

    /// <summary>
    /// Fully updates a pick ticket by name.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(
        string pickTicketNumber,
        UpdatePickTicketWithNames data,
        UpdatePickTicketConfig config,
        string updatedBy);

    /// <summary>
    /// Fully updates a pick ticket by unique ID.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(
        Guid pickTicketId,
        UpdatePickTicketWithIds data,
        UpdatePickTicketConfig config,
        string updatedBy);

    /// <summary>
    /// Updates the picking process on a pick ticket and all its order shipments.
    /// </summary>
    Task<ErrorOr<Success>> UpdatePickingProcessAsync(
        Guid pickTicketId, Guid pickingProcessId, string updatedBy);
        
    /// <summary>
    /// Patches only the provided fields on a pick ticket.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(
        string pickTicketNumber,
        PatchPickTicket data,
        HashSet<string> providedFields);
}
