using ErrorOr;
using CYNOTIA.Mgr.Services.PrintAgents.Models;

namespace CYNOTIA.Mgr.Services.PrintAgents;
/// <summary>
/// Business logic for managing print agents, their printers, and print stations.
/// </summary>
public interface IPrintAgentService
{
    /// <summary>
    /// Creation returns a result model; registration and printer sync return only success or
    /// errors.
    /// </summary>
    Task<ErrorOr<CreateAgentResult>> CreateAgentAsync(CreateAgentModel data, string createdBy);
    Task<ErrorOr<Success>> RegisterAgentAsync(RegisterAgentModel data, string createdBy);
    /// <summary>
    /// Replaces the agent's known printers with the list it reports.
    /// </summary>
    Task<ErrorOr<Success>> SyncPrintersAsync(SyncPrintersModel data, string updatedBy);    
}
