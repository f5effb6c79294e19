/*
 * Resolves which allocation process applies to each requested pick ticket line and groups the line
 * ids by that process. One query reads each line's facility, its process id and its order type,
 * and writes the facility into the caller's LineInfo entries. It uses the pick ticket's process
 * id, else the order process's id. Lines with neither are grouped by order type and given that
 * type's default process. Each resolved process is also stored on the line's LineInfo, so the
 * caller's map is changed in place as well as returned.
 */
using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.Allocation;

public partial class AllocationService : IAllocationService
{
  public async Task<ErrorOr<Dictionary<AllocationProcess, HashSet<Guid>>>>
    ApplyLineStatusFilterAndAssignAllocationProcessAsync (Dictionary<Guid, LineInfo> lineInfoMap)
  {
    // Create a temporary dictionary
    Dictionary<AllocationProcess, HashSet<Guid>> _allocProcessToLineIdsMap = new ();

    // Check if there is nothing to process
    if (!lineInfoMap.Keys.Any ())
    {
      // With no ids there is nothing to query, so an empty map is returned and no database call is
      // made.
      return _allocProcessToLineIdsMap;
    }

    // Query FacilityId, AllocationProcessId and OrderType for the lines
    var lineData = await
      _db
       .PickTicketLines
       .Where (ptl => lineInfoMap.Keys.Contains (ptl.Id))
       .Select (ptl => new
         {
           LineId = ptl.Id,
           // Extract AllocationProcessId (PT override takes precedence over OP default)
           AllocationProcessId = ptl.PickTicket.AllocationProcessId
                                 ?? ptl.PickTicket.Order.OrderProcess.AllocationProcessId,
           FacilityId = ptl.PickTicket.FacilityId,
           // Extract OrderType for fallback grouping if no AllocationProcessId
           OrderType = ptl.PickTicket.Order.Type
         })
       .ToArrayAsync ()
       .ConfigureAwait (false);

    // Populate LineInfo with FacilityId and build allocation process grouping
    var allocProcessToLineIdsMap = new Dictionary<Guid, HashSet<Guid>> ();
    var orderTypeToLineIdsMap = new Dictionary<OrderType, HashSet<Guid>> ();

    foreach (var line in lineData)
    {
      // The indexer cannot miss, because the query was filtered to the map's keys. Ids with no
      // matching row are absent from lineData, so their LineInfo keeps its old values and they
      // appear in no group.
      lineInfoMap[line.LineId].FacilityId = line.FacilityId;

      // Primary grouping key: AllocationProcessId
      if (line.AllocationProcessId is { } aid)
      {
        // For example, lines A and B whose tickets point to process P1 end up as P1 → {A, B}.
        if (!allocProcessToLineIdsMap.TryGetValue (aid, out var lineIds))
        {
          lineIds = new HashSet<Guid> ();
          allocProcessToLineIdsMap[aid] = lineIds;
        }
        lineIds.Add (line.LineId);
      }
      else
      {
        // Fallback grouping key: OrderType (for lines without AllocationProcessId)
        if (!orderTypeToLineIdsMap.TryGetValue (line.OrderType, out var lineIds))
        {
          // For example, line C with no process id and order type T lands in T → {C}, to be
          // resolved against T's default.
          lineIds = new HashSet<Guid> ();
          orderTypeToLineIdsMap[line.OrderType] = lineIds;
        }
        lineIds.Add (line.LineId);
      }
    }

    // Load AllocationProcess entities for AllocationProcessId groups
    if (allocProcessToLineIdsMap.Any ())
    {
      // Zone preferences, their categories and zones are loaded eagerly and untracked. Process ids
      // with no matching row are missing here, so their lines get no process and no group.
      var processById = await
        _db
         .AllocationProcesses
         .AsNoTracking ()
         .Include (ap => ap.ZonePreferences)
         .ThenInclude (zp => zp.ZoneCategory)
         .ThenInclude (zc => zc.Zones)
         .Where (ap => allocProcessToLineIdsMap.Keys.Contains (ap.Id))
         .ToDictionaryAsync (ap => ap.Id)
         .ConfigureAwait (false);

      foreach (var (processId, process) in processById)
      {
        // The result is keyed by the loaded entity, not by its id.
        if (!_allocProcessToLineIdsMap.TryGetValue (process, out var hs0))
        {
          hs0 = new HashSet<Guid> ();
          _allocProcessToLineIdsMap[process] = hs0;
        }
        foreach (var lid in allocProcessToLineIdsMap[processId])
        {
          hs0.Add (lid);
          lineInfoMap[lid].AllocationProcess = process;
        }
      }
    }

    // Load default AllocationProcesses for OrderType-based groups
    if (orderTypeToLineIdsMap.Any ())
    {
      var defaultProcessesByType = await
        LoadDefaultAllocationProcessesAsync (orderTypeToLineIdsMap.Keys)
           .ConfigureAwait (false);

      foreach (var (orderType, lineIds) in orderTypeToLineIdsMap)
      {
        // If an order type has no default, or its default is null, its lines are left out of the
        // result and get no AllocationProcess here.
        if (defaultProcessesByType.TryGetValue (orderType, out var defaultProcess) && defaultProcess is not null)
        {
          if (!_allocProcessToLineIdsMap.TryGetValue (defaultProcess, out var lineIdsSet))
          {
            lineIdsSet = new HashSet<Guid> ();
            _allocProcessToLineIdsMap[defaultProcess] = lineIdsSet;
          }
          foreach (var lineId in lineIds)
          {
            lineIdsSet.Add (lineId);
            lineInfoMap[lineId].AllocationProcess = defaultProcess;
          }
        }
      }
    }

    return _allocProcessToLineIdsMap;
  }
}
