/*
 * Creates, updates and deletes reason code rows through the injected ManagerContext, returning
 * ErrorOr results so that expected failures reach callers as validation, not-found or conflict
 * errors rather than exceptions. Uniqueness of the Code and CodeType pair is checked by a query
 * before each write.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.ReasonCodes;

public class ReasonCodeService : IReasonCodeService
{
    private readonly ManagerContext _db;

    public ReasonCodeService(ManagerContext db) => _db = db;

    public async Task<ErrorOr<int>> CreateAsync(ReasonCode reasonCode)
    {
        if (string.IsNullOrWhiteSpace(reasonCode.Code))
            return Error.Validation("General.Validation", "Code can't be blank.");

        // A code may repeat across different CodeType values, since only the same Code with the
        // same CodeType counts as a duplicate; for example, "DMG" under two types is accepted.
        if (await _db.ReasonCodes.AnyAsync(r => r.Code == reasonCode.Code && r.CodeType == reasonCode.CodeType).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", "The same reason code already exists with the same type.");

        _db.ReasonCodes.Add(reasonCode);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return reasonCode.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(ReasonCode reasonCode)
    {
        if (string.IsNullOrWhiteSpace(reasonCode.Code))
            return Error.Validation("General.Validation", "Code can't be blank.");

        ReasonCode? originalReasonCode = await _db.ReasonCodes.FirstOrDefaultAsync(rc => rc.Id == reasonCode.Id).ConfigureAwait(false);
        if (originalReasonCode is null)
            return Error.NotFound("General.NotFound", "Could not find reason code.");

        // The r.Id != reasonCode.Id term leaves out the row being edited, so saving it with its
        // own unchanged Code and CodeType is not reported as a conflict.
        if (await _db.ReasonCodes.AnyAsync(r => r.Code == reasonCode.Code && r.CodeType == reasonCode.CodeType && r.Id != reasonCode.Id).ConfigureAwait(false))
            return Error.Conflict("General.Conflict", "The same reason code already exists with the same type.");

        // Only these fields are copied onto the tracked entity, and any other properties of the
        // incoming object are ignored.
        originalReasonCode.CodeType = reasonCode.CodeType;
        originalReasonCode.Code = reasonCode.Code;
        originalReasonCode.Description = reasonCode.Description;
        originalReasonCode.Active = reasonCode.Active;
        originalReasonCode.UpdatedDateTime = DateTime.UtcNow;
        originalReasonCode.UpdatedBy = "SYSTEM";

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int reasonCodeId)
    {
        ReasonCode? reasonCode = await _db.ReasonCodes.FirstOrDefaultAsync(rc => rc.Id == reasonCodeId).ConfigureAwait(false);
        if (reasonCode is null)
            return Error.NotFound("General.NotFound", "Could not find reason code.");

        _db.ReasonCodes.Remove(reasonCode);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
