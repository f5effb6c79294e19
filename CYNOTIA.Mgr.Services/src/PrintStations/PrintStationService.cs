/*
 * Manages print stations in the database through one ManagerContext: lookups by name or by print
 * agent, plus create, update and delete. CreateAsync and UpdateAsync both call CheckAsync first.
 * It returns either errors or the trimmed name, and nothing is changed or saved when it fails.
 * Printer links are PrinterToStationAssignment rows in the station's AssignedPrinters collection:
 * create adds one row per distinct id, and update reconciles the existing rows against the
 * requested set.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PrintStations.Models;

namespace CYNOTIA.Mgr.Services.PrintStations;

/// <summary>
/// Default implementation of IPrintStationService. A station belongs to one print agent and is
/// assigned printers of that agent; like the printer and purpose services it publishes no events.
/// </summary>
public class PrintStationService : IPrintStationService
{
	readonly ManagerContext _db;

	public PrintStationService(ManagerContext db)
	{
		_db = db;
	}

	/// <summary>
	/// The name is trimmed before an exact match; null comes back for blank input.
	/// </summary>
	public async Task<Guid?> GetIdAsync(string name)
	{
		// Blank or whitespace-only input returns null without a query, the same result as a name
		// that matches no station.
		if (string.IsNullOrWhiteSpace(name))
		{
			return null;
		}

		string trimmed = name.Trim();

		// Casting the Id to Guid? lets FirstOrDefaultAsync return null when nothing matches,
		// instead of Guid.Empty.
		return await _db
			.PrintStationsNew
			.Where(s => s.Name == trimmed)
			.Select(s => (Guid?)s.Id)
			.FirstOrDefaultAsync()
			.ConfigureAwait(false);
	}

	public async Task<IEnumerable<PrintStationGridItem>> GetPrintStationGridDataAsync(Guid printAgentId)
	{
		// This is a read-only projection, so tracking is off. Rows come back ordered by name, and
		// an agent with no stations yields an empty list. Assignments whose Printer is null are
		// left out of PrinterNames.
		return await _db
			.PrintStationsNew
			.AsNoTracking()
			.Where(s => s.PrintAgentId == printAgentId)
			.OrderBy(s => s.Name)
			.Select(s => new PrintStationGridItem
			{
				Id = s.Id,
				Name = s.Name,
				JobsPrinted = s.JobsPrinted,
				FacilityId = s.FacilityId,
				PrinterNames = s.AssignedPrinters
					.Where(a => a.Printer != null)
					.Select(a => a.Printer!.Name)
					.ToList(),
			})
			.ToListAsync()
			.ConfigureAwait(false);
	}

	public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrintStation data, string createdBy)
	{
		// A null stationId excludes no existing station from the duplicate-name check.
		ErrorOr<string> checkedName = await CheckAsync(data, null).ConfigureAwait(false);

		if (checkedName.IsError)
		{
			return checkedName.Errors;
		}

		PrintStationNew station = new PrintStationNew
		{
			Name = checkedName.Value,
			PrintAgentId = data.PrintAgentId,
			FacilityId = data.FacilityId,
			UpdatedBy = createdBy,
		};

		// Distinct stops a repeated id from adding two assignment rows for one printer; for
		// example, [A, A, B] adds two rows.
		foreach (Guid printerId in data.PrinterIds.Distinct())
		{
			station.AssignedPrinters.Add(new PrinterToStationAssignment { PrinterId = printerId, UpdatedBy = createdBy });
		}

		_db.PrintStationsNew.Add(station);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return station.Id;
	}

	/// <summary>
	/// Every field is overwritten; the station's printer assignments become exactly data.PrinterIds.
	/// </summary>
	public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrintStation data, string updatedBy)
	{
		if (data == null)
		{
			return Error.Validation("General.Validation", "Print station data can't be null.");
		}

		// AssignedPrinters is loaded so the reconciliation below works against the station's
		// current links.
		PrintStationNew? station = await _db
			.PrintStationsNew
			.Include(s => s.AssignedPrinters)
			.FirstOrDefaultAsync(s => s.Id == data.Id)
			.ConfigureAwait(false);

		if (station == null)
		{
			return Error.NotFound("General.NotFound", "Could not find print station.");
		}

		// Passing the station's own Id lets it keep its current name without being counted as a
		// duplicate of itself.
		ErrorOr<string> checkedName = await CheckAsync(data, station.Id).ConfigureAwait(false);

		if (checkedName.IsError)
		{
			return checkedName.Errors;
		}

		HashSet<Guid> printerIds = data.PrinterIds.ToHashSet();

		// Reconciles in two passes: links not in the request (or with no printer) are removed,
		// then missing ones are added. For existing {A, B} and requested {B, C}, A is dropped, B
		// stays untouched and C is added.
		station.AssignedPrinters.RemoveAll(a => a.PrinterId == null || !printerIds.Contains(a.PrinterId.Value));

		foreach (Guid printerId in printerIds)
		{
			if (!station.AssignedPrinters.Any(a => a.PrinterId == printerId))
			{
				station.AssignedPrinters.Add(new PrinterToStationAssignment { PrinterId = printerId, UpdatedBy = updatedBy });
			}
		}

		station.Name = checkedName.Value;
		station.PrintAgentId = data.PrintAgentId;
		station.FacilityId = data.FacilityId;
		station.UpdatedDateTime = DateTime.UtcNow;
		station.UpdatedBy = updatedBy;

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}

	/// <summary>
	/// The station's printer assignments go with it; its queued jobs and devices are kept and lose
	/// their station.
	/// </summary>
	public async Task<ErrorOr<Success>> DeleteAsync(Guid printStationId)
	{
		// Assignments, jobs and devices are loaded so the context tracks them when the station is
		// removed, and SaveChangesAsync handles them along with it.
		PrintStationNew? station = await _db
			.PrintStationsNew
			.Include(s => s.AssignedPrinters)
			.Include(s => s.AssignedPrintJobs)
			.Include(s => s.Devices)
			.FirstOrDefaultAsync(s => s.Id == printStationId)
			.ConfigureAwait(false);

		if (station == null)
		{
			return Error.NotFound("General.NotFound", "Could not find print station.");
		}

		_db.PrintStationsNew.Remove(station);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}

	/// <summary>
	/// Checks shared by create and update; returns the trimmed name. Names are unique per print
	/// agent, and every assigned printer must belong to that agent.
	/// </summary>
	async Task<ErrorOr<string>> CheckAsync(AddOrUpdatePrintStation data, Guid? stationId)
	{
		// Checks run in this order, and the first failure is returned: null data, blank name,
		// unknown agent, unknown facility (only when one is given), duplicate name, then printers.
		if (data == null)
		{
			return Error.Validation("General.Validation", "Print station data can't be null.");
		}

		if (string.IsNullOrWhiteSpace(data.Name))
		{
			return Error.Validation("General.Validation", "Print station name can't be blank.");
		}

		string trimmed = data.Name.Trim();

		if (!await _db.PrintAgents.AnyAsync(p => p.Id == data.PrintAgentId).ConfigureAwait(false))
		{
			return Error.NotFound("General.NotFound", "Could not find print agent.");
		}

		if (data.FacilityId.HasValue && !await _db.Facilities.AnyAsync(f => f.Id == data.FacilityId.Value).ConfigureAwait(false))
		{
			return Error.NotFound("General.NotFound", "Could not find facility.");
		}

		if (await _db.PrintStationsNew.AnyAsync(s => s.Name == trimmed && s.PrintAgentId == data.PrintAgentId && s.Id != stationId).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", $"A print station belonging to the same print agent already exists with the name {trimmed}.");
		}

		// Duplicates are removed so the count compares like with like. For ids [A, A, B] where B
		// belongs to another agent, the query counts 1 against an expected 2 and the check fails.
		// An empty list counts 0 against 0 and passes.
		List<Guid> printerIds = data.PrinterIds.Distinct().ToList();

		int agentPrinters = await _db
			.PrintersNew
			.CountAsync(p => printerIds.Contains(p.Id) && p.PrintAgentId == data.PrintAgentId)
			.ConfigureAwait(false);

		if (agentPrinters != printerIds.Count)
		{
			return Error.NotFound("General.NotFound", "Could not find printer for this print agent.");
		}

		return trimmed;
	}
}
