/*
 * Manages print agents through ManagerContext. CreateAgentAsync adds a named agent,
 * RegisterAgentAsync fills in machine and version details on that agent, and SyncPrintersAsync
 * makes the agent's stored printers match the names it reports. Registration and sync both look
 * the agent up by Id, so the agent row must already exist or they return NotFound. Bad input and
 * failed lookups come back as ErrorOr validation, conflict or not-found errors. New printers get
 * the Unused purpose from IPrinterPurposeService, which creates that purpose on first use.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PrinterPurposes;
using CYNOTIA.Mgr.Services.PrintAgents.Models;

namespace CYNOTIA.Mgr.Services.PrintAgents;

public class PrintAgentService : IPrintAgentService
{
	readonly ManagerContext _db;
	readonly IPrinterPurposeService _printerPurposeService;

	public PrintAgentService(ManagerContext db, IPrinterPurposeService printerPurposeService)
	{
		_db = db;
		_printerPurposeService = printerPurposeService;
	}

	/// <summary>
	/// Trims the name, rejects a blank name or one already used by another agent, then saves and
	/// returns the Id held by the entity after saving; e.g. "  Lab " is stored as "Lab", and a
	/// later "Lab" gets Conflict.
	/// </summary>
	public async Task<ErrorOr<CreateAgentResult>> CreateAgentAsync(CreateAgentModel data, string createdBy)
	{
		if (string.IsNullOrWhiteSpace(data.Name))
		{
			return Error.Validation("General.Validation", "Print agent name can't be blank.");
		}

		string nameTrimmed = data.Name.Trim();

		// validate we don't have the same agent already in our db
		if (await _db.PrintAgents.AnyAsync(p => p.Name == nameTrimmed).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", "A print agent with this name already exists.");
		}

		PrintAgent agent = new PrintAgent
		{
			Name = nameTrimmed,
			UpdatedBy = createdBy
		};
		_db.PrintAgents.Add(agent);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return new CreateAgentResult
		{
			Id = agent.Id,
			Name = agent.Name
		};
	}

	/// <summary>
	/// Checks every machine field and the version parts before any database call, then updates the
	/// agent found by Id. Only OperatingSystem is trimmed; MachineId and MachineName are stored as
	/// sent.
	/// </summary>
	public async Task<ErrorOr<Success>> RegisterAgentAsync(RegisterAgentModel data, string createdBy)
	{
		if (string.IsNullOrWhiteSpace(data.MachineId))
		{
			return Error.Validation("General.Validation", "Print agent's machine ID can't be blank.");
		}

		if (string.IsNullOrWhiteSpace(data.MachineName))
		{
			return Error.Validation("General.Validation", "Print agent's machine name can't be blank.");
		}

		if (string.IsNullOrWhiteSpace(data.OperatingSystem))
		{
			return Error.Validation("General.Validation", "Print agent's machine OS can't be blank.");
		}

		// Zero is allowed for each part, so version 0.0.0 passes.
		if (data.VersionMajor < 0 || data.VersionMinor < 0 || data.VersionPatch < 0)
		{
			return Error.Validation("General.Validation", "Print agent's versioining can't be negative.");
		}

		// validate agent exists
		PrintAgent? agent = await _db
			.PrintAgents
			.FirstOrDefaultAsync(p => p.Id == data.Id);

		if (agent == null)
		{
			return Error.NotFound("General.NotFound", "Could not find agent association with CYNOTIA Manager.");
		}

		// validate we don't have the same machine already in our db
		if (await _db.PrintAgents.AnyAsync(p => p.MachineId == data.MachineId).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", "A print agent is already registered with the same machine.");
		}

		// The duplicate check above matches any agent with this MachineId, this one included, so
		// registering the same agent again with the same machine returns Conflict.
		agent.MachineId = data.MachineId;
		agent.MachineName = data.MachineName;
		agent.OperatingSystem = data.OperatingSystem.Trim();
		agent.VersionMajor = data.VersionMajor;
		agent.VersionMinor = data.VersionMinor;
		agent.VersionPatch = data.VersionPatch;
		// Last-seen time is stamped in UTC at registration.
		agent.LastSeenDateTime = DateTime.UtcNow;
		agent.UpdatedBy = createdBy;

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return new Success();
	}

	/// <summary>
	/// Loads the agent with its printers and every station's assignments, then reconciles by
	/// printer name. Reported names not yet stored are added, stored names no longer reported are
	/// removed along with their station assignments, and names in both are left untouched.
	/// </summary>
	public async Task<ErrorOr<Success>> SyncPrintersAsync(SyncPrintersModel data, string updatedBy)
	{
		PrintAgent? agent = await _db
			.PrintAgents
			.Include(pa => pa.Printers)
			.Include(pa => pa.PrintStations)
			.ThenInclude(pa => pa.AssignedPrinters)
			.FirstOrDefaultAsync(p => p.Id == data.Id)
			.ConfigureAwait(false);

		if (agent == null)
		{
			return Error.NotFound("General.NotFound", "Could not find print agent.");
		}

		// An empty set means the machine reports no printers, so the else branch clears all
		// assignments and printers.
		if (data.PrinterNames.Any())
		{
			/*
				* for any printers other than ones associated with this agent previously, we need to remove
				* them which mostly involves removing any association with a station and the printer itself.
				* afterwards, we can create the printer in the database.
				*/

			HashSet<string> unmatchedPrinterNames = new HashSet<string>();
			// unmatchedPrinterNames starts as every stored name and loses each name still
			// reported, leaving the ones to delete; e.g. stored {A, B} and reported {B, C} makes C
			// fresh, A unmatched, and leaves B alone.
			Dictionary<string, PrinterNew> existingPrinterMap = new Dictionary<string, PrinterNew>();
			foreach (PrinterNew printer in agent.Printers)
			{
				unmatchedPrinterNames.Add(printer.Name);
				// The indexer overwrites, so if two stored printers share a name the map keeps the
				// last one.
				existingPrinterMap[printer.Name] = printer;
			}

			HashSet<string> freshPrinters = new HashSet<string>();

			foreach (string printerName in data.PrinterNames)
			{
				if (existingPrinterMap.ContainsKey(printerName))
				{
					unmatchedPrinterNames.Remove(printerName);
				}
				else
				{
					freshPrinters.Add(printerName);
				}
			}

			if (freshPrinters.Any())
			{
				// Fetched only when there is something to add; every new printer gets this purpose
				// and the agent's current MachineName.
				PrinterPurpose unusedPurpose = await _printerPurposeService.GetUnusedPurposeAsync().ConfigureAwait(false);

				foreach (string printerName in freshPrinters)
				{
					PrinterNew printer = new PrinterNew
					{
						Name = printerName,
						MachineName = agent.MachineName,
						PrinterPurposeId = unusedPurpose.Id,
						PrintAgentId = agent.Id,
						UpdatedBy = updatedBy,
					};
					_db.PrintersNew.Add(printer);
				}
				// Additions are saved before removals, in a separate SaveChanges call, so a
				// failure while removing leaves the additions in place.
				await _db.SaveChangesAsync().ConfigureAwait(false);
			}

			if (unmatchedPrinterNames.Any())
			{
				/*
					* remove any printer mappings and the printer itself if we found that printer
					* no longer exists on the print agent's machine.
					*/

				foreach (string printerName in unmatchedPrinterNames)
				{
					// Cannot miss, because every unmatched name was taken from this map.
					PrinterNew printer = existingPrinterMap[printerName];

					// find if we have previously assigned this printer to a station
					foreach (PrintStationNew station in agent.PrintStations)
					{
						// Only stations loaded with this agent are searched, and at most the first
						// assignment pointing at the printer is dropped from each station.
						PrinterToStationAssignment? printerToStationAssignment = null;
						foreach (PrinterToStationAssignment psAssignment in station.AssignedPrinters)
						{
							if (psAssignment.PrinterId == printer.Id)
							{
								printerToStationAssignment = psAssignment;
								break;
							}
						}

						// remove the station -> printer mapping
						if (printerToStationAssignment != null)
						{
							PrinterToStationAssignment psa = printerToStationAssignment;
							station.AssignedPrinters.Remove(psa);
						}
					}

					// remove the printer
					_db.PrintersNew.Remove(printer);
				}

				await _db.SaveChangesAsync().ConfigureAwait(false);
			}
		}
		else
		{
			// remove any printer to station mappings as well as printers themselves

			if (agent.PrintStations.Any())
			{
				foreach (PrintStationNew station in agent.PrintStations)
				{
					// Assignments are cleared and saved before the printers are deleted, so no
					// station still links to a printer when it goes.
					station.AssignedPrinters.Clear();
				}
				await _db.SaveChangesAsync().ConfigureAwait(false);
			}
			if (agent.Printers.Any())
			{
				_db.PrintersNew.RemoveRange(agent.Printers);
				await _db.SaveChangesAsync().ConfigureAwait(false);
			}
		}

		return new Success();
	}
}
