/*
 * Exposes only a task's external id, which starts as an empty string.
 */
namespace CYNOTIA.Mgr.Services.Amr.Models;

public class GetAmrTask
{
    public GetAmrTask()
    {
        ExternalId = string.Empty;
    }

    public string ExternalId { get; set; }
}
