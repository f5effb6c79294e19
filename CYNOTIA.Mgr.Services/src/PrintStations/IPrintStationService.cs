/*
 * Print station contract: lookup by name, grid rows per print agent, and create, update and
 * delete. The two lookups return plain results (a nullable Guid or a sequence), while the writes
 * return ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.PrintStations.Models;

namespace CYNOTIA.Mgr.Services.PrintStations;
public interface IPrintStationService
{
    Task<Guid?> GetIdAsync(string name);
    Task<IEnumerable<PrintStationGridItem>> GetPrintStationGridDataAsync(Guid printAgentId);
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrintStation data, string createdBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrintStation data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid printStationId);
}
