/*
 * Looks up clients in the manager database and builds client-scoped order and item numbers. The
 * lookups read without change tracking and return the client or an ErrorOr error: NotFound when no
 * row matches, and Validation for a blank name before any query runs. The number builders only
 * read the client's Prefix and never touch the database.
 */
using Microsoft.EntityFrameworkCore;
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Clients
{
    public class ClientService(ManagerContext db) : IClientService
    {
        /// <summary>
        /// Both patterns put the prefix, a hyphen, then the number; prefix "AB" with order "1001"
        /// gives "AB-1001".
        /// </summary>
        private const string _formattedOrderNumber = "{0}-{1}";
        private const string _formattedItemNumber = "{0}-{1}";

        #region Common Methods

        public string GetClientOrderNumber(Client client, string orderNumber)
        {
            return string.Format(_formattedOrderNumber, client.Prefix, orderNumber);
        }

        public string GetClientItemNumber(Client client, string itemNumber)
        {
            return string.Format(_formattedItemNumber, client.Prefix, itemNumber);
        }

        #endregion

        #region Get Methods

        public async Task<ErrorOr<Client>> GetClientAsync(int id)
        {
            // AsNoTracking returns a detached entity, so edits to it are not saved through this
            // context.
            var item = await db.Clients.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id).ConfigureAwait(false);

            if (item == null)
                return Error.NotFound("General.NotFound", "Could not find client.");

            return item;
        }

        public async Task<ErrorOr<Client>> GetClientAsync(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return Error.Validation("General.Validation", "Client name can't be blank.");

            var item = await db.Clients.AsNoTracking().FirstOrDefaultAsync(c => c.ClientName == name).ConfigureAwait(false);

            if (item == null)
                return Error.NotFound("General.NotFound", $"Could not find client, '{name}'.");

            return item;
        }

        #endregion
    }
}
