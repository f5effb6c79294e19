/*
 * Applies recorded cycle counts to inventory and creates cycle count tasks for randomly chosen
 * inventory locations, returning errors through ErrorOr rather than exceptions. ApplyCountsAsync
 * loads the counts at one location and checks each against current stock. Matching counts are
 * adjusted, stamped on the location and finalized; mismatches are returned as conflicts.
 * CreateCycleCountAsync and CreatePreCycleCountAsync both refuse to run before the request's
 * active start time and pick candidates through CycleCountLocationSelector and the inventory
 * service. They then either create tasks directly on the requested work queue or spread them
 * across work queues and tablet devices.
 */
using System.Linq.Expressions;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities.Filtering;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.DTOs.ItemMasters;
using CYNOTIA.Mgr.Dom.Entities.DTOs.Search;
using CYNOTIA.Mgr.Dom.Entities.DTOs.Tasks;
using CYNOTIA.Mgr.Dom.Entities.DTOs.WorkQueues;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.Extensions.Enums;
using CYNOTIA.Mgr.Dom.Entities.Extensions.Globalization;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.ItemMasters;
using CYNOTIA.Mgr.Services.Tasks.Sorting;
using CYNOTIA.Mgr.Services.WorkQueues.Models;
using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    /// <summary>
    /// Applies every count performed at one location, in the order the query returns them. An error
    /// from chain resolution, adjustment or finalization stops the loop and returns that error.
    /// Counts whose expected quantity no longer matches stock are collected as conflicts instead of
    /// failing the call.
    /// </summary>
    public async Task<ErrorOr<CYNOTIA.Mgr.Services.CycleCounts.Models.CycleCountApplyResult>> ApplyCountsAsync(int locationId, string updatedBy
        , Action<CycleCountComplete>? legacyHostTrigger = null, Action<InventoryCycleCountComplete>? newHostTrigger = null)
    {
        // A blank or whitespace user name is rejected as NotFound before any database work.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // The location the location service reports as unknown is excluded from counting
        // altogether.
        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        if (locationId == unknownLocationId)
        {
            return Error.Validation("General.Validation", $"Can't perform inventory operations on the {_locationService.GetUnknownLocationName()} location. No counts applied.");
        }

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        // This is true only when settings were returned and PerformOrderOperationsFrom is System;
        // missing settings yield false.
        var performOrderOperationsFromTablet = appSettings?.PerformOrderOperationsFrom == TabletAppType.System;

        // The context carries the user and both optional host triggers into
        // FinalizeAppliedCountAsync for every count in the loop.
        var ctx = new CycleCountApplyContext(performOrderOperationsFromTablet, updatedBy, legacyHostTrigger, newHostTrigger);

        // The counts are loaded untracked, with their location hierarchy, item master and client,
        // lot, related counts and open tasks, so later steps can read them without extra queries.
        var counts = await _db.CycleCountsPerformed
            .AsNoTracking()
            .Include(ccp => ccp.Location)
            .Include(ccp => ccp.Location)
                .ThenInclude(l => l!.Area)
            .Include(ccp => ccp.Location)
                .ThenInclude(l => l!.Zone)
            .Include(ccp => ccp.Location)
                .ThenInclude(l => l!.Facility)
            .Include(ccp => ccp.ItemMaster)
            .Include(ccp => ccp.ItemMaster)
                .ThenInclude(im => im!.Client)
            .Include(ccp => ccp.Lot)
            .Include(ccp => ccp.RelatedCounts)
            .Include(ccp => ccp.OpenTasks)
            .Where(c => c.LocationId == locationId)
            .ToListAsync()
            .ConfigureAwait(false);

        if (counts.Count == 0)
        {
            return Error.NotFound("General.NotFound", "No counts found.");
        }

        // This location is loaded with tracking, unlike the counts, so the timestamp changes below
        // are written by SaveChangesAsync.
        var location = await _db.Locations.FirstOrDefaultAsync(l => l.Id == locationId).ConfigureAwait(false);
        var conflicts = new List<CycleCountConflict>();

        foreach (var cc in counts)
        {
            var chain = await ResolveCountChainAsync(cc).ConfigureAwait(false);
            if (chain.IsError)
            {
                return chain.Errors;
            }

            // Current on-hand stock for the same location, item and lot is compared with the
            // quantity that was on hand when the count was taken. For example, an OriginalQuantity
            // of 10 against stock now at 8 records a conflict and leaves that count unapplied.
            var siblingQty = await _inventoryService.GetInventoryQuantityAsync(cc.LocationId, cc.ItemMasterId, cc.LotId);
            if (siblingQty != cc.OriginalQuantity)
            {
                conflicts.Add(BuildConflict(cc, siblingQty));
                continue;
            }

            // Stock is moved from the verified current quantity to the counted quantity; the
            // count's own UpdatedBy is passed here, not the caller's updatedBy.
            var adjusted = await AdjustToCountedQuantityAsync(cc, siblingQty, cc.Quantity, cc.UpdatedBy).ConfigureAwait(false);
            if (adjusted.IsError)
            {
                return adjusted.Errors;
            }

            if (location != null)
            {
                // The location stamp is rewritten and saved once per applied count, so after the
                // loop it holds the user of the last count applied.
                location.LastCycleCountDateTime = DateTime.UtcNow;
                location.LastCycleCountUserId = cc.UserId;
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            // Finalization receives the parent count found by ResolveCountChainAsync together with
            // the before and after quantities.
            var finalized = await FinalizeAppliedCountAsync(cc, chain.Value.ParentCount, siblingQty, cc.Quantity, ctx).ConfigureAwait(false);
            if (finalized.IsError)
            {
                return finalized.Errors;
            }
        }

        // A successful result carries only the conflicts; applied counts are not listed.
        return new CYNOTIA.Mgr.Services.CycleCounts.Models.CycleCountApplyResult
        {
            Conflicts = conflicts
        };
    }

    /// <summary>
    /// Creates tasks for up to MaxCountTasksToCreate random candidate locations. It first fills
    /// work queues by priority, then hands any leftovers to the sorting service and AddTasksAsync.
    /// </summary>
    public async Task<ErrorOr<int>> CreateCycleCountAsync(CycleCountCandidateRequest req, UpdateOperationContext updateCtx)
    {
        if (DateTime.UtcNow < req.ActiveDateTimeStart)
        {
            return Error.Validation("CycleCount.Validation", "Can’t create cycle count order if the current time is before the service start time. Try again after the active start time");
        }

        var chkWorkQueueRes = await _workQueueService.CheckCycleCountWorkQueueExists(req.WorkQueueId).ConfigureAwait(false);
        if (chkWorkQueueRes.IsError)
        {
            return chkWorkQueueRes.Errors;
        }

        var candidatesCriteria = CycleCountLocationSelector.CreateSelectionCriteria(req);
        var locationCandidateRes = await _inventoryService.GetInventoryForCycleCountAsync(candidatesCriteria).ConfigureAwait(false);
        if(locationCandidateRes.IsError)
        {
            return locationCandidateRes.Errors;
        }

        var locationCandidates = locationCandidateRes.Value;
        // The target is clamped to the number of candidates, so a request for 10 against 4
        // candidates yields 4 and the loop below always terminates.
        var maxNumberOfTasks = req.MaxCountTasksToCreate > locationCandidates.Count ?
            locationCandidates.Count
            : req.MaxCountTasksToCreate;

        var locationsForTasks = new List<InventoryByLocationDto>();
        var rnd = new Random();

        // get a batch of random locations that need to have counts performed
        while (locationsForTasks.Count < maxNumberOfTasks )
        {            
           // Each pick is removed from the candidate list, so no location is chosen twice.
           var rndLocation = locationCandidates[rnd.Next(0, locationCandidates.Count)];
           locationsForTasks.Add(rndLocation);
           locationCandidates.Remove(rndLocation);
        }

        // When tasks should not go into work queues, or the requested queue id is -1 or 0, one
        // task is created per chosen location on the requested queue, with no device balancing.
        var notAvailableWorkQueues = new List<int>{ -1, 0 };
        if (req.WorkQueueTasksShouldBeAdded == false || notAvailableWorkQueues.Contains(req.WorkQueueId))
        {
            foreach (var dto in locationsForTasks)
            {
                // Only lot ids above 1 cause the lot and its item master to be loaded onto the DTO
                // before task creation.
                var lotId = dto.LotId ?? 0;
                if (lotId > 1)
                {
                    dto.Lot = await _lotService.GetByIdAsync(lotId).ConfigureAwait(false);
                    dto.Lot?.ItemMaster = await _itemMasterService.GetByIdAsync(dto.ItemMasterId).ConfigureAwait(false);
                }

                await _cycleCountTaskService.CreateAsync(req.WorkQueueId, dto, req.CycleCountRequestId, updateCtx, logger: null).ConfigureAwait(false);
            }

            return locationsForTasks.Count;
        }

        // Queues are visited in ascending Priority. Devices accumulate across iterations, so each
        // device task count includes the devices of earlier queues.
        var workQueues = _tabletDeviceService.GetActiveCycleCountWorkQueuesQuery().OrderBy(q => q.Priority);
        var devices = new List<Device>();
        var workQueueTaskStatus = WorkQueueTaskStatus.NotUsed;

        foreach (var workQueue in workQueues)
        {
            var deviceRes = await _tabletDeviceService.GetForWorkQueueAsync(workQueue.Id).ConfigureAwait(false);
            if (deviceRes.IsError)
            {
                return deviceRes.Errors;
            }

            devices.AddRange(deviceRes.Value);

            var taskCountRes = await _workQueueTaskService.GetOpenCycleCountWorkQueueTaskCountAsync(workQueue.Id).ConfigureAwait(false);
            if (taskCountRes.IsError)
            {
                return taskCountRes.Errors;
            }

            var taskCount = taskCountRes.Value;
            // A queue is skipped while its open tasks plus the requested maximum stay below its
            // warning level. For example, 3 open plus 5 requested against a level of 10 gives 8,
            // so that queue is skipped.
            if ((taskCount + req.MaxCountTasksToCreate) < workQueue.TabletDeviceWarningLevel)
            {
                workQueueTaskStatus = WorkQueueTaskStatus.NotUsed;
                continue;
            }

            var currentDeviceTaskCountRes = await _workQueueTaskService.GetOpenDeviceTaskCountAsync(devices).ConfigureAwait(false);
            if (currentDeviceTaskCountRes.IsError)
            {
                return currentDeviceTaskCountRes.Errors;
            }

            var currentDeviceTaskCount = currentDeviceTaskCountRes.Value;
            if (currentDeviceTaskCount >= req.MaxCountTasksToCreate)
            {
                // With device load at or above the requested maximum, the sorting service decides
                // how many extra tasks to create. They are taken after the first
                // currentDeviceTaskCount locations.
                var moreTasksCountRes = _cycleCountTaskSortingService.GetCycleTasksToCreateTotalCount(currentDeviceTaskCount, req.MaxCountTasksToCreate);
                if (moreTasksCountRes.IsError)
                {
                    return moreTasksCountRes.Errors;
                }
                
                var moreTasksCount = moreTasksCountRes.Value;
                var locations = locationsForTasks.Skip(currentDeviceTaskCount).Take(moreTasksCount).ToList();
                // Math.Min keeps the start index inside the list. With 6 locations and a device
                // count of 8, Skip yields nothing and RemoveRange(6, 0) removes nothing.
                locationsForTasks.RemoveRange(Math.Min(currentDeviceTaskCount, locationsForTasks.Count), locations.Count);
                foreach (var location in locations)
                {
                    await _cycleCountTaskService.CreateAsync(workQueue.Id, location, req.CycleCountRequestId, updateCtx, logger: null).ConfigureAwait(false);
                }
            }
            else
            {
                var locationsToProcessRes = _cycleCountTaskSortingService.GetCycleTasksToCreateCount(currentDeviceTaskCount, req.MaxCountTasksToCreate);
                if (locationsToProcessRes.IsError)
                {
                    return locationsToProcessRes.Errors;
                }

                var locationsToProcess = locationsToProcessRes.Value;
                // Below the maximum, locations are taken from the front of the list and removed,
                // so later queues only see what is left.
                var locations = locationsForTasks.Take(locationsToProcess).ToList();
                locationsForTasks.RemoveRange(0, locations.Count);
                foreach (var location in locations)
                {
                    await _cycleCountTaskService.CreateAsync(workQueue.Id, location, req.CycleCountRequestId, updateCtx, logger: null).ConfigureAwait(false);
                }
            }
        }

        // If the per-queue pass used up every location, the method returns 0 and skips the
        // device-based distribution.
        if (locationsForTasks.Count == 0)
        {
            return 0;
        }


        var createdTaskCount = 0;
        // Devices with a work queue id of zero or below are added to those gathered from the
        // prioritized queues.
        devices.AddRange(_db.Devices.Where(d => d.WorkQueueId != null && d.WorkQueueId <= 0));
        // The total available quantity of the remaining locations is passed to the sorting service
        // along with the tablets and devices.
        var unitsToMove = locationsForTasks.Sum(t => t.AvailableQty);
        var devicesRes = GetActiveCycleCountTablets();
        if (devicesRes.IsError)
        {
            return devicesRes.Errors;
        }

        var tablets = devicesRes.Value;
        var sortDeviceTaskCountRes = await _cycleCountTaskSortingService.SortDeviceTaskCountAsync(tablets, devices, unitsToMove).ConfigureAwait(false);
        if (sortDeviceTaskCountRes.IsError)
        {
            return sortDeviceTaskCountRes.Errors;
        }

        var sortDeviceTaskCount = sortDeviceTaskCountRes.Value;
        foreach (var workQueueId in sortDeviceTaskCount.Keys)
        {
            // Keys -1 and 0 are not real queues here. The presence of -1 only changes the status
            // used by the final call.
            if (workQueueId == -1 || workQueueId == 0)
            {
                continue;
            }

            // Every sorted queue receives the same remaining location list and the same maximum,
            // and the counts created are summed.
            var createdTaskCountRes = await _cycleCountTaskService.AddTasksAsync(workQueueId, req.CycleCountRequestId, updateCtx, locationsForTasks, maxCountTasksToCreate: req.MaxCountTasksToCreate).ConfigureAwait(false);
            if (createdTaskCountRes.IsError)
            {
               return createdTaskCountRes.Errors;
            }
            
            createdTaskCount += createdTaskCountRes.Value;
        }

        if (sortDeviceTaskCount.ContainsKey(-1))
        {
            workQueueTaskStatus = WorkQueueTaskStatus.NotComplete;
        }

        // The final pass uses queue 0 and excludes these four queue ids, passing along the status
        // set above.
        var standardWorkQueueIds = new List<int> { -1, 0, 8888, 9999 };
        var createTaskCountRes = await _cycleCountTaskService.AddTasksAsync(0, req.CycleCountRequestId, updateCtx, locationsForTasks, exclWorkQueueIds: standardWorkQueueIds, maxCountTasksToCreate: req.MaxCountTasksToCreate, workQueueTaskStatus: workQueueTaskStatus).ConfigureAwait(false);
        if (createTaskCountRes.IsError)
        {
            return createTaskCountRes.Errors;
        }

        createdTaskCount += createTaskCountRes.Value;
        return createdTaskCount;
    }

    /// <summary>
    /// Creates tasks for up to MaxCountTasksToCreate random candidates. Each task goes either to
    /// the requested queue, or to the first device whose queue still has room for this request.
    /// </summary>
    public async Task<ErrorOr<int>> CreatePreCycleCountAsync(CycleCountCandidateRequest req, UpdateOperationContext updateCtx)
    {
        // always ensure that the From start time is not a future time
        if (DateTime.UtcNow < req.ActiveDateTimeStart)
        {
            return Error.Validation("CycleCount.Validation", "Can’t create cycle count order if the current time is before the service start time. Try again after the active start time");
        }

        var criteria = CycleCountLocationSelector.CreateSelectionCriteria(req);
        var locationsForTasksRes = await _inventoryService.GetInventoryForCycleCountAsync(criteria).ConfigureAwait(false);
        if (locationsForTasksRes.IsError)
        {
            return locationsForTasksRes.Errors;
        }

        var locationsForTasks = locationsForTasksRes.Value;
        var rnd = new Random();
        var locations = new List<InventoryByLocationDto>();
        var handledLocations = new List<int> { -1, 0 };
        // Both conditions guard the loop, so a maximum larger than the candidate count simply
        // takes every candidate.
        while (locations.Count < req.MaxCountTasksToCreate && locationsForTasks.Count > 0)
        {
            var rndLocation = locationsForTasks[rnd.Next(0, locationsForTasks.Count)];
            locations.Add(rndLocation);
            locationsForTasks.Remove(rndLocation);
        }

        // For the -1 and 0 queue ids, or when queue tasks are disabled, tasks go straight to the
        // requested queue and the return value counts those created.
        if (req.WorkQueueTasksShouldBeAdded == false  || handledLocations.Contains(req.WorkQueueId))
        {
            var taskCount = 0;
            foreach (var dto in locations)
            {
                var lotId = dto.LotId ?? 0;
                if (lotId > 1)
                {
                    dto.Lot = await _lotService.GetByIdAsync(lotId).ConfigureAwait(false);
                    dto.Lot?.ItemMaster = await _itemMasterService.GetByIdAsync(dto.ItemMasterId).ConfigureAwait(false);
                }

                await _cycleCountTaskService.CreateAsync(req.WorkQueueId, dto, req.CycleCountRequestId, updateCtx, logger: null).ConfigureAwait(false);
                taskCount++;
            }

            return taskCount;
        }
       
        // The grouping request asks for work queue device groups of the requested queue, with
        // members grouped by zone.
        var grpParams = new GrpParams
        {
            MemberBy = MemberBy.Zone,
            FilterBy = new FilterBy
            {
                GroupById = req.WorkQueueId,
                GroupBy = GroupTypes.WorkQueueDevices.Name
            }
        };

        var wqtDevicesRes = _workQueueTaskService.GetGroupedByAreaQuery(grpParams);       
        var devices = new List<Device>();
        // When that grouping returns rows, devices come from the departments linked to the
        // requested queue. Otherwise, active cycle count tablets ordered by Priority are used.
        if (wqtDevicesRes != null && wqtDevicesRes.Count() > 0)
        {
            var deptQuery = _db.Departments.AsNoTracking().Include(d => d.Device).AsQueryable();
            var deptIds = await _tabletDeviceService.GetWorkQueueDepartmentIdsAsync(req.WorkQueueId).ConfigureAwait(false);
            foreach (var deptId in deptIds)
            {
                var deptByIdQuery = deptQuery.Where(d => d.Id == deptId);
                var dept = await deptByIdQuery.FirstOrDefaultAsync().ConfigureAwait(false);
                if (dept == null)
                {
                    // A department id with no matching row stops the whole call before any task is
                    // created in this branch.
                    return Error.NotFound("WorkQueue.Task", $"Could not find the department {deptId} associated with the tablet device.");
                }

                devices.Add(dept.Device!);
            }
        }
        else
        {            
            var devicesRes = GetActiveCycleCountTablets();
            if (devicesRes.IsError)
            {
                return devicesRes.Errors;
            }

            devices = devicesRes.Value.OrderBy(d => d.Priority).ToList();
        }

        var taskTotal = 0;
        // Each location goes to the first device, in list order, whose queue holds fewer tasks for
        // this request than the maximum. For example, with a maximum of 5, a first device at 5 is
        // passed over and a second at 2 receives the task. If every device is full, that location
        // gets no task.
        foreach (var dto in locations)
        {
            var lotId = dto.LotId ?? 0;
            if (lotId > 1)
            {
                dto.Lot = await _lotService.GetByIdAsync(lotId).ConfigureAwait(false);
                dto.Lot?.ItemMaster = await _itemMasterService.GetByIdAsync(dto.ItemMasterId).ConfigureAwait(false);
            }

            foreach (var device in devices)
            {
                var taskCountRes = GetCycleCountTaskCountQuery(req.CycleCountRequestId, device.WorkQueueId);
                if (taskCountRes.IsError)
                {
                    return taskCountRes.Errors;
                }

                var tasksCount = taskCountRes.Value.Count();
                if (tasksCount >= req.MaxCountTasksToCreate)
                {
                    continue;
                }

                await _cycleCountTaskService.CreateAsync(device.WorkQueueId, dto, req.CycleCountRequestId, updateCtx, logger: null).ConfigureAwait(false);
                taskTotal++;
                break;
            }
        }

        // Only tasks created in the device loop are counted.
        return taskTotal;
    }
}
