/*
 * Reads and maintains printer purposes, which are looked up by name and kept unique by their
 * trimmed name. GetUnusedPurposeAsync returns the purpose named Unused, creating and saving it
 * with SYSTEM as updater when none exists; PrintAgentService uses it for newly found printers.
 * Creating and renaming reject blank or already-taken names, and the single-argument UpdateAsync
 * deletes the named purpose.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PrinterPurposes;

public class PrinterPurposeService : IPrinterPurposeService
{
	readonly ManagerContext _db;

	public PrinterPurposeService(ManagerContext db)
	{
		_db = db;
	}

	/// <summary>
	/// Returns null for a blank name or when no purpose has the trimmed name; the Guid? projection
	/// makes a miss come back as null instead of Guid.Empty.
	/// </summary>
	public async Task<Guid?> GetIdAsync(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return null;
		}

		string trimmed = name.Trim();

		return await _db
			.PrinterPurposes
			.Where(p => p.Name == trimmed)
			.Select(p => (Guid?)p.Id)
			.FirstOrDefaultAsync()
			.ConfigureAwait(false);
	}

	public async Task<PrinterPurpose> GetUnusedPurposeAsync()
	{
		// Read untracked, so a found purpose is not followed by this context, while one created
		// below is tracked.
		PrinterPurpose? unusedPurpose = await _db
			.PrinterPurposes
			.AsNoTracking()
			.FirstOrDefaultAsync(p => p.Name == "Unused")
			.ConfigureAwait(false);

		if (unusedPurpose == null)
		{
			unusedPurpose = await CreateUnusedPurposeAsync().ConfigureAwait(false);
		}

		return unusedPurpose;
	}

	/// <summary>
	/// Returns the new purpose's Id or a Validation or Conflict error; e.g. " Label " is stored as
	/// "Label", and a later "Label" conflicts.
	/// </summary>
	public async Task<ErrorOr<Guid>> CreateAsync(string name, string createdBy)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return Error.Validation("General.Validation", "Printer purpose can't be blank.");
		}

		string trimmed = name.Trim();

		// validate we don't have the same printer purpose already in our db
		if (await _db.PrinterPurposes.AnyAsync(p => p.Name == trimmed).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", "This purpose already exists.");
		}

		PrinterPurpose purpose = new PrinterPurpose()
		{
			Name = trimmed,
			UpdatedBy = createdBy
		};
		_db.PrinterPurposes.Add(purpose);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return purpose.Id;
	}

	public async Task<ErrorOr<Success>> UpdateAsync(string currentName, string nextName, string updatedBy)
	{
		if (string.IsNullOrWhiteSpace(currentName))
		{
			return Error.Validation("General.Validation", "Printer purpose can't be blank.");
		}

		if (string.IsNullOrWhiteSpace(nextName))
		{
			return Error.Validation("General.Validation", "New printer purpose can't be blank.");
		}

		// currentName is matched exactly as given, untrimmed, while nextName is trimmed before the
		// uniqueness check.
		PrinterPurpose? purpose = await _db
			.PrinterPurposes
			.FirstOrDefaultAsync(p => p.Name == currentName)
			.ConfigureAwait(false);

		if (purpose == null)
		{
			return Error.NotFound("General.NotFound", "Could not find printer purpose.");
		}

		string trimmed = nextName.Trim();

		// validate we don't have the same printer purpose already in our db
		if (await _db.PrinterPurposes.AnyAsync(p => p.Name == trimmed).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", "This purpose already exists.");
		}

		// Renaming a purpose to its own current name hits the Conflict above, since the purpose
		// itself matches.
		purpose.Name = trimmed;
		purpose.UpdatedBy = updatedBy;
		purpose.UpdatedDateTime = DateTime.UtcNow;

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return new Success();
	}

	/// <summary>
	/// Deletes the purpose whose name matches exactly, untrimmed, or returns NotFound.
	/// </summary>
	public async Task<ErrorOr<Success>> UpdateAsync(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return Error.Validation("General.Validation", "Printer purpose can't be blank.");
		}

		PrinterPurpose? purpose = await _db
			.PrinterPurposes
			.FirstOrDefaultAsync(p => p.Name == name)
			.ConfigureAwait(false);

		if (purpose == null)
		{
			return Error.NotFound("General.NotFound", "Could not find printer purpose.");
		}

		_db.PrinterPurposes.Remove(purpose);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return new Success();
	}

	/// <summary>
	/// Adds and saves the Unused purpose, then returns it with the Id held by the entity after
	/// saving.
	/// </summary>
	async Task<PrinterPurpose> CreateUnusedPurposeAsync()
	{
		PrinterPurpose unused = new PrinterPurpose()
		{
			Name = "Unused",
			UpdatedBy = "SYSTEM"
		};
		_db.PrinterPurposes.Add(unused);

		await _db.SaveChangesAsync().ConfigureAwait(false);

		return unused;
	}
}
