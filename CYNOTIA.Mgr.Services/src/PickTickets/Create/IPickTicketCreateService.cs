using ErrorOr;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Create;

/// <summary>
/// Creation service for pick ticket entities and related records.
/// </summary>
public interface IPickTicketCreateService
{
    /// <summary>
    /// Creates a new pick ticket.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(
        CreatePickTicketWithIds data,
        CreatePickTicketConfig config,
        string createdBy);

    /// <summary>
    /// Creates a new pick ticket using named references.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(
        CreatePickTicketWithNames data,
        CreatePickTicketConfig config,
        string createdBy);

    /// <summary>
    /// Creates a shortage shadow pick ticket.
    /// </summary>
    /// <param name="orderId">The order ID to create the stub against.</param>
    /// <param name="createdBy">The user creating the stub.</param>
    /// <param name="isShortageResidue">True when the stub represents a shortage residue remainder.</param>
    /// <returns>The created shortage shadow pick ticket ID.</returns>
    Task<ErrorOr<Guid>> CreateStubAsync(
        Guid orderId,
        string createdBy,
        bool isShortageResidue = false);
}
