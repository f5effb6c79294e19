namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

/// <summary>
/// Who and what an update runs for, handed on to the services it calls; its callers read none of
/// its members.
/// </summary>
public class UpdateOperationContext
{
}
