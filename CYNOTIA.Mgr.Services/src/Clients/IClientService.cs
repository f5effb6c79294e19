/*
 * Contract to look up a client by id or name and to derive client-specific order and item numbers
 * from raw numbers.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Clients
{
    public interface IClientService
    {
        string GetClientOrderNumber(Client client, string orderNumber);
        string GetClientItemNumber(Client client, string itemNumber);
        Task<ErrorOr<Client>> GetClientAsync(int id);
        Task<ErrorOr<Client>> GetClientAsync(string name);
    }
}
