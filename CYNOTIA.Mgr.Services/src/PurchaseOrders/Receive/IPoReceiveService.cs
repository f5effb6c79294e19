/*
 * Single receiving entry point that takes the receipt data, a config, the receiver's name and host
 * triggers.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive;

public interface IPoReceiveService
{
    Task<ErrorOr<AddReceivedPoResult>> ReceiveAsync(AddReceivedPo data, AddReceivedPoConfig config, string receivedBy, PoReceiveHostTriggers hostTriggers, CancellationToken cancellationToken = default);
}
