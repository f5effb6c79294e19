/*
 * Host trigger management: list all, filter by type, fetch by int id, then create, update and
 * delete. Reads return values without ErrorOr, and a fetch by id may return null; writes report
 * failures through ErrorOr, and create returns an int id.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.SystemTriggers;

public interface ISystemTriggerService
{
    Task<IEnumerable<HostTrigger>> GetAllTriggersAsync();
    Task<IEnumerable<HostTrigger>> GetTriggersByTypeAsync(HostTriggerType triggerType);
    Task<HostTrigger?> GetTriggerByIdAsync(int id);
    Task<ErrorOr<int>> CreateAsync(HostTrigger trigger);
    Task<ErrorOr<Success>> UpdateAsync(HostTrigger trigger);
    Task<ErrorOr<Success>> DeleteAsync(int triggerId);
}
