/*
 * Contract to list all external links and to create, update or delete one, with create returning
 * the new integer id.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ExternalLinks.Models;

namespace CYNOTIA.Mgr.Services.ExternalLinks;

public interface IExternalLinkService
{
    Task<IEnumerable<ExternalLink>> GetAllExternalLinksAsync();
    Task<ErrorOr<int>> CreateAsync(AddOrUpdateExternalLink data);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateExternalLink data);
    Task<ErrorOr<Success>> DeleteAsync(int externalLinkId);
}
