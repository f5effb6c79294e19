using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Kits;

/// <summary>
/// Returns one pick ticket line per component and takes the pick ticket that receives those lines.
/// </summary>
public interface IKitExpansionService
{
    /// <summary>
    /// Expands a kit line on an order into component pick ticket lines.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<PickTicketLine>>> ExpandKitLineAsync(
        ItemOrderLine itemLine,
        PickTicket pickTicket,
        CancellationToken cancellationToken = default);
}
