/*
 * Maps lot numbers and serial numbers to database ids, creating rows for numbers not yet stored.
 * Both methods follow the same path. One query loads the stored id and number pairs, and each
 * unmatched number gets a new entity added to the shared dataContext. A single save then writes
 * those entities before their generated ids are copied into the result. That save also commits any
 * other changes already pending on the context.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Gets or creates Lot records for the given lot numbers.
    /// Returns a dictionary of LotNumber → Lot.Id.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, int>> GetOrCreateLotsAsync(
        List<string> lotNumbers,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // An empty list returns an empty map without querying or saving.
        if (lotNumbers.Count == 0)
            return result;

        // Projecting only Id and number, untracked, keeps existing rows out of the change tracker,
        // so the later save inserts only the new lots.
        var existingLots = await dataContext.Lots
            .AsNoTracking()
            .Where(l => lotNumbers.Contains(l.LotNumber))
            .Select(l => new { l.Id, l.LotNumber })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (var lot in existingLots)
            result[lot.LotNumber] = lot.Id;

        var missing = new List<Lot>();
        foreach (var lotNumber in lotNumbers)
        {
            // For example, input A, B with only A stored yields one new Lot, for B.
            if (!result.ContainsKey(lotNumber))
            {
                var newLot = new Lot { LotNumber = lotNumber, UpdatedBy = updatedBy };
                dataContext.Lots.Add(newLot);
                missing.Add(newLot);
            }
        }

        if (missing.Count > 0)
        {
            // Ids are read only after this call because the database assigns them on save. The
            // cast throws if dataContext is not a DbContext.
            await ((DbContext)dataContext).SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            foreach (var lot in missing)
                result[lot.LotNumber] = lot.Id;
        }

        return result;
    }

    /// <summary>
    /// Gets or creates Serial records for the given serial numbers.
    /// Returns a dictionary of SerialNumber → Serial.Id.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, int>> GetOrCreateSerialsAsync(
        List<string> serialNumbers,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        if (serialNumbers.Count == 0)
            return result;

        var existingSerials = await dataContext.Serials
            .AsNoTracking()
            .Where(s => serialNumbers.Contains(s.SerialNumber))
            .Select(s => new { s.Id, s.SerialNumber })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (var serial in existingSerials)
            result[serial.SerialNumber] = serial.Id;

        var missing = new List<Serial>();
        foreach (var serialNumber in serialNumbers)
        {
            if (!result.ContainsKey(serialNumber))
            {
                var newSerial = new Serial { SerialNumber = serialNumber, UpdatedBy = updatedBy };
                dataContext.Serials.Add(newSerial);
                missing.Add(newSerial);
            }
        }

        // When every serial already exists, the save and its round trip are skipped.
        if (missing.Count > 0)
        {
            await ((DbContext)dataContext).SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            foreach (var serial in missing)
                result[serial.SerialNumber] = serial.Id;
        }

        return result;
    }
}
