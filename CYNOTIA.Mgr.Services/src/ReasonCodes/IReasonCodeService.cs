/*
 * Reason code CRUD: create returns the new int id.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.ReasonCodes;
public interface IReasonCodeService
{
    Task<ErrorOr<int>> CreateAsync(ReasonCode reasonCode);
    Task<ErrorOr<Success>> UpdateAsync(ReasonCode reasonCode);
    Task<ErrorOr<Success>> DeleteAsync(int reasonCodeId);
}
